/*
 * Converts every listed file in two phases. In the first phase, each file gets its own task
 * manager, but its output goes to the JoinFiles folder as a numbered MPEG part with MP3 audio and
 * automatic bitrates, and progress builds up on the first list item. When that phase ends,
 * OnAllCompleted joins the parts byte by byte into split.mpg, replaces the list with that single
 * file and returns false. In the second phase, the per-file task manager drives options,
 * completion and errors, and progress runs from 50 to 100. ResetState, a second-phase error and
 * second-phase completion all empty the folder and go back to the first phase.
 */
#region Using directives

using System;
using System.Globalization;
using System.IO;
using CAVEditLib;
using Sytemex.Converter.UI.Utils;

#endregion

namespace Sytemex.Converter.UI.Model
{
    internal class CTMSplit : CTMDefault
    {
        /// <summary>
        /// True while parts are being produced. OnAllCompleted switches it off and Reset switches
        /// it back on.
        /// </summary>
        protected bool _isConvertingFirstPass = true;
        protected ConversionTaskManager _itemTaskManager;
        /// <summary>
        /// Counts completions in the current phase. In the first phase it numbers the part files,
        /// and a value of zero marks the start of a run.
        /// </summary>
        protected int _filesConverted = 0;
        /// <summary>
        /// Progress the first list item had reached when the previous part finished. Each new
        /// part's progress is added on top of it.
        /// </summary>
        protected double _savedPercent;

        internal override void SetFileForConvert (FileForConvert file)
        {
            // The base class's pass tracking is bypassed here. The item task manager receives the
            // file and takes over in the second phase.
            _file = file;
            // Only the first file of the first phase empties the folder, so leftover parts from an
            // earlier run are not joined in.
            if (_isConvertingFirstPass && _filesConverted == 0)
                ClearDirForJoin();
            _itemTaskManager = GetTaskManager (file, true);
            _itemTaskManager.SetFileForConvert (file);
            if (!ReferenceEquals (_oldFile, file)) _oldFile = file;
        }

        internal override bool IsConversionComplete
        {
            // During the first phase each part counts as complete at once. In the second phase the
            // item task manager decides.
            get { return _isConvertingFirstPass || _itemTaskManager.IsConversionComplete; }
        }

        internal override void OnCompleted ()
        {
            _filesConverted++;
            if (_isConvertingFirstPass)
            {
                // Taken from the first list item, because that is where first-phase progress is
                // shown.
                _savedPercent = FilesController.Instance.FileForConvertCollection[0].PercentConverted;
            }
            else
                _itemTaskManager.OnCompleted ();
        }

        internal override void OnCompletedError (string error)
        {
            if (_isConvertingFirstPass)
            {
                // A failed part ends the whole run: the error is put on the current file,
                // VideoRenderer.RestoreFiles is called and conversion stops.
                _file.SetError (error);
                VideoRenderer.Instance.RestoreFiles ();
                FilesController.Instance.ConvertStop();
            }
            else
            {
                _itemTaskManager.OnCompletedError (error);
                ResetState ();
            }
        }

        internal override void SetOutputOptions (ICAVConverter converter, OutputVideoOptions options)
        {
            // Built in both phases because the first file's recommended frame size is stored on
            // VideoRenderer and reused for every later file, and each frame size is scaled against
            // it.
            OutputFileParameters param = CreateConversionParameters (_file, converter.AVPrope.FirstVideoStreamInfo);
            if (VideoRenderer.RecomendedFrameSize == null)
                VideoRenderer.RecomendedFrameSize = param.FrameSizeRecommended;
            else
                param.FrameSizeRecommended = VideoRenderer.RecomendedFrameSize;
            param.FrameSize = ScalingModule.Scale (param.FrameSizeRecommended.Width,
                                                   param.FrameSizeRecommended.Height,
                                                   param.FrameSize.Width, param.FrameSize.Height);

            // In the second phase the item task manager sets the options for the joined file
            // itself.
            if (!_isConvertingFirstPass)
                _itemTaskManager.SetOutputOptions (converter, options);
            else
            {
                param.IsCustom = true;
                param.IsUseMp4Extension = false;
                param.OutputFolder = GetDirForJoin ();
                // Part names follow the conversion count (file_0000.mpg, file_0001.mpg, ...), so the
                // parts are concatenated in conversion order when sorted by name.
                param.SimpleFileName = GetSimpleFileName (_filesConverted);
                param.OutputFileType = ".dvd";
                param.AudioEncoder = "MP3";
                param.VideoEncoder = "";
                param.AudioBitrate = OutputFileParameters.AUDIO_BITRATE_AUTO;
                param.VideoBitrate = OutputFileParameters.VIDEO_BITRATE_AUTO;
                options.SetOutputOptions (param);
            }
            // Runs in both phases after the options are applied, and only fills a sample rate left
            // at 0 or -1.
            AdjustSampleRate (converter.OutputOptions, converter.AVPrope.FirstAudioStreamInfo);
        }

        internal override bool OnAllCompleted ()
        {
            if (_isConvertingFirstPass)
            {
                // Switched before the join so the joined file is handled by the second-phase
                // branches, with its count starting again from zero.
                _isConvertingFirstPass = false;
                _filesConverted = 0;
                FileInfo splitFile = PrepareSplitFile ();
                if (splitFile != null && MergeVideoFiles (splitFile))
                {
                    // On success the parts are deleted, the list is replaced by the single joined
                    // file and the renderer's task is cleared.
                    ClearAllFileButSplitFile (splitFile);
                    CreateSplitFile (splitFile);
                    VideoRenderer.Instance.ClearTask ();
                    return false;
                }
                else
                {
                    FilesController.Instance.FileForConvertCollection[0].SetError ("Couldn't convert to selected format");
                    FilesController.Instance.FileForConvertCollection[0].SplitVisibility =
                        System.Windows.Visibility.Hidden;
                    // No parts were found, or they couldn't be joined, so the join ends here with an
                    // error on the first list item.
                    return true;
                }
            }
            else
            {
                _file.SplitVisibility = System.Windows.Visibility.Hidden;

                // The list item now points at the converted output instead of split.mpg.
                _file.FileInfo = _file.FileInfoResultConvert;
                ResetState ();
                ClearDirForJoin ();
                return true;
            }
        }

        internal override void ResetState ()
        {
            Reset ();
        }

        private void Reset ()
        {
            _file = null;
            _savedPercent = 0.0;
            _isConvertingFirstPass = true;
            _filesConverted = 0;
            _itemTaskManager = null;
            ClearDirForJoin ();
        }

        /// <summary>
        /// Example: in the first phase, with 20 saved, 30 of 60 seconds done gives 50, so the item
        /// shows 20 + 25 = 45. In the second phase, 40 percent shows as 50 + 20 = 70.
        /// </summary>
        protected override void SetConvertedPercent (ICProgressInfo progressInfo)
        {
            // First-phase progress is measured against the first list item's duration, not against
            // the part being converted.
            FileForConvert file = _isConvertingFirstPass ? FilesController.Instance.FileForConvertCollection[0] : _file;
            //convert percent 
            double percent = (double) progressInfo.CurrentDuration/(double) file.Duration*100;
            if (_isConvertingFirstPass)
                file.PercentConverted = _savedPercent + percent / 2;
            else
                file.PercentConverted = 50 + percent / 2;
        }

        private static void AdjustSampleRate (COutputOptions options, CAudioStreamInfo audioInfo)
        {
            // Both 0 and -1 mean no rate was chosen. The source rate is then used, replaced by
            // Helpers.GetCorrectSampleRate's value when that differs.
            if (options.AudioSampleRate == 0 || options.AudioSampleRate == -1)
            {
                int sampleRate = audioInfo.SampleRate;
                if (sampleRate != Helpers.GetCorrectSampleRate(sampleRate))
                    sampleRate = Helpers.GetCorrectSampleRate(sampleRate);
                options.AudioSampleRate = sampleRate;
            }
        }

        /// <summary>
        /// Deletes each file separately. A file that can't be deleted is logged and left in place,
        /// and the loop goes on.
        /// </summary>
        private static void ClearDirForJoin ()
        {
            string dir = GetDirForJoin ();
            DirectoryInfo directoryInfo = new DirectoryInfo (dir);
            foreach (FileInfo file in directoryInfo.GetFiles ())
            {
                try
                {
                    File.Delete (file.FullName);
                }
                catch (Exception exc)
                {
                    Logger.Instance.WriteError ("ClearAllFileButSplitFile()", "Couldn't delete file '" + file.FullName +
                                                                           "'", exc);
                }
            }
        }

        protected static string GetDirForJoin ()
        {
            try
            {
                // The folder sits under the user's local application data and is created on first
                // use.
                DirectoryInfo dirInfo =
                    new DirectoryInfo (
                        Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData),
                                      "JoinFiles"));
                if (!dirInfo.Exists)
                    dirInfo.Create ();
                return dirInfo.FullName;
            }
            catch (Exception exx)
            {
                Logger.Instance.WriteError ("VideoRender.GetDirForJoin()", "Error: ", exx);
                // If the folder can't be built or created, the error is logged and the current
                // directory is returned instead.
                return Environment.CurrentDirectory;
            }
        }

        protected static string GetSimpleFileName (int fileNumber)
        {
            // For example, 7 gives file_0007.mpg. Invariant culture keeps the digits the same in
            // every locale.
            return String.Format (CultureInfo.InvariantCulture, "file_{0:D4}.mpg", fileNumber);
        }

        private static FileForConvert CreateSplitFile (FileInfo file)
        {
            // The first item is read before the list is cleared so that its formats, name and
            // duration can be copied onto the new item.
            FilesController.Instance.Joined ();
            FileForConvert dvdFile = FilesController.Instance.FileForConvertCollection[0];
            FilesController.Instance.ClearCollection ();
            FilesController.AddFiles (true, new String[] {file.FullName});
            // After AddFiles, the joined file is read back as the first and only list item.
            FileForConvert splitFile = FilesController.Instance.FileForConvertCollection[0];
            splitFile.FormatAudio = dvdFile.FormatAudio;
            splitFile.FormatVideo = dvdFile.FormatVideo;
            splitFile.NameVideo = dvdFile.NameVideo;
            splitFile.Duration = dvdFile.Duration;
            splitFile.SplitVisibility = System.Windows.Visibility.Visible;
            // Starts at 50 because second-phase progress is shown as 50 plus half of the file's
            // own percent.
            splitFile.PercentConverted = 50;
            return splitFile;
        }

        /// <summary>
        /// Returns null when the folder holds no files. Otherwise it deletes any split.mpg left
        /// from before and returns that path without creating the file.
        /// </summary>
        protected virtual FileInfo PrepareSplitFile ()
        {
            string dirPath = GetDirForJoin();

            Logger.Instance.WriteInfo ("PrepareSplitFile", "Split files folder: {0}", dirPath);

            DirectoryInfo dirInfo = new DirectoryInfo (dirPath);
            FileInfo[] files = dirInfo.GetFiles ();
            string fileList = "";
            foreach (FileInfo file in files)
            {
                fileList += file.FullName + Environment.NewLine;
            }
            Logger.Instance.WriteInfo ("PrepareSplitFile", "Files in split folder: {0}", Environment.NewLine + fileList);
            if (files == null || files.Length == 0)
                return null;
            FileInfo splitFile = new FileInfo (dirPath + @"\split.mpg");
            if (splitFile.Exists)
                File.Delete (splitFile.FullName);
            Logger.Instance.WriteInfo ("PrepareSplitFile", "Spli file {0}, exists ? {1}",  splitFile.FullName, splitFile.Exists);
            return splitFile;
        }

        /// <summary>
        /// False when the parts couldn't be joined, so a partial split.mpg is not converted.
        /// </summary>
        private static bool MergeVideoFiles(FileInfo splitFile)
        {
            if (splitFile == null)
            {
                Logger.Instance.WriteError ("MergeVideoFiles", "Split file is null.");
                return false;
            }

            DirectoryInfo dirInfo = splitFile.Directory;
                                    
            FileInfo[] fileList = dirInfo.GetFiles();
            // Ordinal comparison keeps the zero-padded numbers in exact digit order, whatever the
            // culture.
            Array.Sort(fileList, (x, y) => String.CompareOrdinal(x.Name, y.Name));
            try
            {
                // FileMode.Create makes a new file or truncates an existing one, so bytes from an
                // earlier join can't remain.
                using (FileStream output = new FileStream(splitFile.FullName, FileMode.Create, FileAccess.Write))
                {
                    foreach (FileInfo file in fileList)
                    {
                        if (file.FullName != splitFile.FullName)
                        {
                            using (FileStream input = file.OpenRead())
                                input.CopyTo(output);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.WriteError("MergeVideoFiles", "Couldn't merge files into '" + splitFile.FullName + "'", exc);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Leaves only split.mpg in the folder. A failed delete is logged, and the loop goes on.
        /// </summary>
        private static void ClearAllFileButSplitFile(FileInfo splitFile)
        {
            if (splitFile == null)
                return;

            DirectoryInfo dirInfo = splitFile.Directory;
            
            foreach (FileInfo file in dirInfo.GetFiles())
            {
                if (file.FullName != splitFile.FullName)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception exc)
                    {
                        Logger.Instance.WriteError("ClearAllFileButSplitFile()", "Couldn't delete file '" + file.FullName + "'", exc);
                    }
                }
            }
        }
    }
}
