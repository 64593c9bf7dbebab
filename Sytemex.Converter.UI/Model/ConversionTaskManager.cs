using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CAVEditLib;
using Sytemex.Converter.UI.Utils;
using TagLib;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// Per-file conversion strategy used by VideoRenderer: builds the output options of a file,
    /// follows its progress and completion, and tags the converted file.
    /// </summary>
    internal abstract class ConversionTaskManager
    {
        /// <summary>
        /// The last outer and inner managers; a pass that repeats the same unfinished file (or a
        /// join, which spans the batch) keeps its manager and so its state.
        /// </summary>
        private static ConversionTaskManager _lastTaskManager;
        private static ConversionTaskManager _lastItemTaskManager;
        /// <summary>
        /// Files tagged with the collection during the run, written into its playlist at the end.
        /// </summary>
        private static readonly List<string> _collectionFiles = new List<string>();

        protected FileForConvert _file;
        protected bool _isConversionComplete;
        private IPicture[] _sourcePictures;

        #region Selecting the strategy

        internal static ConversionTaskManager GetTaskManager(FileForConvert file)
        {
            return GetTaskManager(file, false);
        }

        /// <summary>
        /// isItemTask asks for the per-file strategy that CTMSplit and CTMFlac wrap, so it never
        /// gives a CTMSplit or CTMFlac itself.
        /// </summary>
        internal static ConversionTaskManager GetTaskManager(FileForConvert file, bool isItemTask)
        {
            if (!isItemTask && VideoRenderer.Instance.IsNeedJoinFiles)
            {
                if (!(_lastTaskManager is CTMSplit))
                    _lastTaskManager = new CTMSplit();
                return _lastTaskManager;
            }

            Type type = !isItemTask && IsFlacFile(file) ? typeof(CTMFlac) : GetTypeByTarget();
            ConversionTaskManager last = isItemTask ? _lastItemTaskManager : _lastTaskManager;
            if (last != null && last.GetType() == type && ReferenceEquals(last._file, file) && !last.IsConversionComplete)
                return last;

            last = (ConversionTaskManager)Activator.CreateInstance(type);
            if (isItemTask)
                _lastItemTaskManager = last;
            else
                _lastTaskManager = last;
            return last;
        }

        private static bool IsFlacFile(FileForConvert file)
        {
            return file != null && file.FileInfo != null &&
                   String.Equals(file.FileInfo.Extension, ".flac", StringComparison.OrdinalIgnoreCase);
        }

        private static Type GetTypeByTarget()
        {
            DeviceItemBase item = DeviceManager.Instance.SelectedDeviceItem;
            string extension = item == null || item.FileExtension == null ? String.Empty : item.FileExtension.ToUpperInvariant();
            switch (extension)
            {
                case ".MP3": return typeof(CTMMp3);
                case ".MP2": return typeof(CTMMp2);
                case ".AAC": return typeof(CTMAac);
                case ".M4A": return typeof(CTMM4a);
                case ".OGG": return typeof(CTMOgg);
                case ".AMR": return typeof(CTMAmr);
                case ".AC3": return typeof(CTMAc3Rm);
                default: return typeof(CTMDefault);
            }
        }

        #endregion

        #region Conversion

        internal virtual bool IsConversionComplete
        {
            get { return _isConversionComplete; }
        }

        internal virtual void SetFileForConvert(FileForConvert file)
        {
            _file = file;
            _isConversionComplete = false;
        }

        internal virtual void SetInputFileName(ICAVConverter converter, string fileName)
        {
            converter.InputOptions.Init();
            converter.InputOptions.FileName = fileName;
        }

        internal virtual void SetOutputOptions(ICAVConverter converter, OutputVideoOptions options)
        {
            options.SetOutputOptions(CreateConversionParameters(_file, converter.AVPrope.FirstVideoStreamInfo));
        }

        /// <summary>
        /// The selected item gives type, codecs, bitrates and frame size; a size the item does not
        /// give is the source's, and the source frame is fitted into it with padding.
        /// </summary>
        protected virtual OutputFileParameters CreateConversionParameters(FileForConvert file, CVideoStreamInfo videoStream)
        {
            DeviceItemBase item = DeviceManager.Instance.SelectedDeviceItem;
            OutputFileParameters param = new OutputFileParameters();
            param.OutputFileType = item.FileExtension;
            param.DeviceName = item.Name;
            param.OutputFolder = VideoRenderer.Instance.OutputDirectory;
            // The row's name, from a title tag or typed in, may hold what a file name cannot.
            param.VideoName = Helpers.CleanInput(file.NameVideo);
            param.VideoBitrate = item.VideoBitrate;
            param.AudioBitrate = item.AudioBitrate;
            param.VideoEncoder = item.VideoCodec;
            param.AudioEncoder = item.AudioCodec;
            param.IsCustom = !String.IsNullOrEmpty(item.VideoCodec) || !String.IsNullOrEmpty(item.AudioCodec);
            param.IsNoAudio = !item.HasSound;
            param.AudioChannels = item.AudioChannels;
            param.AudioSampleRate = item.SampleRate;
            param.FrameRate = item.FrameRate;

            int width = videoStream == null ? 0 : videoStream.Width;
            int height = videoStream == null ? 0 : videoStream.Height;
            bool hasItemSize = item.Width > 0 && item.Height > 0;
            param.FrameSizeRecommended = hasItemSize ? new FrameSize(item.Width, item.Height) : new FrameSize(width, height);
            param.FrameSize = ScalingModule.Scale(param.FrameSizeRecommended.Width, param.FrameSizeRecommended.Height, width, height);
            // A source without a picture keeps its (absent) frame.
            param.ShouldRescale = width > 0 && height > 0;
            return param;
        }

        internal void OnProgressInfo(ICProgressInfo progressInfo)
        {
            if (_file == null) return;
            _file.IsConverting = true;
            SetConvertedPercent(progressInfo);
        }

        protected virtual void SetConvertedPercent(ICProgressInfo progressInfo)
        {
            if (_file.Duration > 0)
                _file.PercentConverted = Math.Min(100.0, (double)progressInfo.CurrentDuration / (double)_file.Duration * 100);
        }

        internal virtual void OnCompleted()
        {
            _isConversionComplete = true;
            _file.IsConverting = false;
            _file.IsConverted = true;
            _file.PercentConverted = 100;
        }

        internal virtual void OnCompletedError(string error)
        {
            // The file is finished, with its error, so the queue moves on.
            _isConversionComplete = true;
            _file.IsConverting = false;
            _file.SetError(error);
        }

        /// <summary>
        /// True ends the batch; a collection's playlist is written and the collection data
        /// cleared for the next run.
        /// </summary>
        internal virtual bool OnAllCompleted()
        {
            if (AudioTagData.IsCreatingCollection() && _collectionFiles.Count > 0)
                WritePlaylist();
            _collectionFiles.Clear();
            AudioTagData.Clear();
            return true;
        }

        internal virtual void ResetState()
        {
            _isConversionComplete = false;
        }

        internal virtual void ResetConverter(ICAVConverter converter)
        {
            converter.InputOptions.Init();
            converter.OutputOptions.Init();
        }

        #endregion

        #region Tags

        internal virtual void SetTags()
        {
            if (_file == null || _file.FileInfo == null || _file.FileInfoResultConvert == null)
                return;
            if (System.IO.File.Exists(_file.FileInfoResultConvert.FullName))
                SetTagsForFile(_file.FileInfo.FullName, _file.FileInfoResultConvert.FullName);
        }

        /// <summary>
        /// Copies the source's tags onto the target when TagLib can read them, then the collection's
        /// fields when one is being created; formats TagLib cannot write are left untagged.
        /// </summary>
        protected void SetTagsForFile(string sourceFileName, string targetFileName)
        {
            try
            {
                using (TagLib.File target = TagLib.File.Create(targetFileName))
                {
                    CopySourceTags(sourceFileName, target.Tag);
                    if (AudioTagData.IsCreatingCollection())
                    {
                        target.Tag.Performers = new[] { AudioTagData.Artist };
                        target.Tag.Album = AudioTagData.Album;
                        if (!String.IsNullOrEmpty(AudioTagData.AlbumPerformer))
                            target.Tag.AlbumArtists = new[] { AudioTagData.AlbumPerformer };
                        if (!String.IsNullOrEmpty(AudioTagData.Genre))
                            target.Tag.Genres = new[] { AudioTagData.Genre };
                        if (!String.IsNullOrEmpty(AudioTagData.Comment))
                            target.Tag.Comment = AudioTagData.Comment;
                        if (!_collectionFiles.Contains(targetFileName))
                            _collectionFiles.Add(targetFileName);
                    }
                    SetPicture(target.Tag);
                    target.Save();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteWarning("ConversionTaskManager.SetTagsForFile()", "Couldn't copy tags to '" + targetFileName + "': " + ex.Message);
            }
        }

        private void CopySourceTags(string sourceFileName, Tag target)
        {
            _sourcePictures = null;
            try
            {
                using (TagLib.File source = TagLib.File.Create(sourceFileName))
                {
                    source.Tag.CopyTo(target, true);
                    _sourcePictures = source.Tag.Pictures;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteWarning("ConversionTaskManager.CopySourceTags()", "Couldn't read tags of '" + sourceFileName + "': " + ex.Message);
            }
        }

        /// <summary>
        /// The collection's cover when one is being created, otherwise the source's pictures.
        /// </summary>
        protected virtual void SetPicture(Tag tag)
        {
            if (AudioTagData.IsCreatingCollection() && System.IO.File.Exists(AudioTagData.PicturePath))
                tag.Pictures = new IPicture[] { new Picture(AudioTagData.PicturePath) };
            else if (_sourcePictures != null && _sourcePictures.Length > 0)
                tag.Pictures = _sourcePictures;
        }

        private static void WritePlaylist()
        {
            try
            {
                // Entries under the output folder (an album's tracks sit in a subfolder) are relative.
                string folder = VideoRenderer.Instance.OutputDirectory;
                string playlist = Path.Combine(folder, Helpers.CleanInput(AudioTagData.Album) + ".m3u");
                System.IO.File.WriteAllLines(playlist, _collectionFiles.Select(x => x.StartsWith(folder, StringComparison.OrdinalIgnoreCase)
                    ? x.Substring(folder.Length).TrimStart('\\', '/') : x).ToArray());
                Logger.Instance.WriteInfo("ConversionTaskManager.WritePlaylist()", "Playlist written: " + playlist);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("ConversionTaskManager.WritePlaylist()", "Couldn't write playlist", ex);
            }
        }

        #endregion
    }
}
