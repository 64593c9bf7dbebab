/*
 * Holds the state of one queued file for the list view, and announces each change through
 * OnPropertyChanged so bindings follow it. A real row is built from a FileInfo and then filled in
 * by the probe and the converter. The padding row from the parameterless constructor has no file,
 * so it shows no duration or size. Text properties such as DurationText, SizeText,
 * IsErrorConverted and IsEnabledChangeVideoName are computed on each read, and the setters of the
 * fields they depend on raise their names as well. The error state is kept in one field, which
 * only SetError and CleanError change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using Sytemex.Converter.UI.Utils;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// One row of the file list: a queued file with its probe results, conversion state and output,
    /// or a blank padding row (new FileForConvert()).
    /// </summary>
    public class FileForConvert : ViewModelBase
    {
        /// <summary>
        /// Set only by the parameterless constructor; true marks the padding row, which has no
        /// FileInfo.
        /// </summary>
        private readonly bool _isEmpty;
        private FileInfo _fileInfo;
        private FileInfo _fileInfoResultConvert;
        private string _nameVideo;
        private long _duration;
        private string _formatAudio;
        private string _formatVideo;
        private int _videoOriginalHeight;
        private int _videoOriginalWidth;
        private double _percentConverted;
        private bool _isConverted;
        private bool _isConverting;
        private bool _isConvertProcessStarted;
        private bool _isContentClearButton;
        private bool _isContentSubtitle;
        private string _subtitleFile;
        private string _errorMessage;
        // Kept as object so that the row loads without the WPF assemblies; null means Hidden.
        private object _splitVisibility;
        private object _snapshot;
        /// <summary>
        /// Starts as an empty list so that a fresh row binds to no frames instead of null; the
        /// setter may still replace it with any list.
        /// </summary>
        private IList<object> _snapshots = new List<object>();

        public FileForConvert()
        {
            _isEmpty = true;
        }

        /// <summary>
        /// The name starts as the file's title tag, or the file name without extension.
        /// </summary>
        public FileForConvert(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
            // When the lookup gives null or empty, the file name is used instead; e.g. a file
            // named trip.mp4 with no title gives "trip".
            _nameVideo = Helpers.GetVideoNameByFile(fileInfo.FullName);
            if (string.IsNullOrEmpty(_nameVideo))
                _nameVideo = Path.GetFileNameWithoutExtension(fileInfo.Name);
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
        }

        public bool IsNotEmpty
        {
            get { return !_isEmpty; }
        }

        public FileInfo FileInfo
        {
            get { return _fileInfo; }
            // SizeText is computed from this field, so its change is raised too.
            set { Set(ref _fileInfo, value, "FileInfo"); OnPropertyChanged("SizeText"); }
        }

        public FileInfo FileInfoResultConvert
        {
            get { return _fileInfoResultConvert; }
            set { Set(ref _fileInfoResultConvert, value, "FileInfoResultConvert"); }
        }

        public string NameVideo
        {
            get { return _nameVideo; }
            set { Set(ref _nameVideo, value, "NameVideo"); }
        }

        /// <summary>
        /// In microseconds.
        /// </summary>
        public long Duration
        {
            get { return _duration; }
            // DurationText formats this value, so it is announced along with it.
            set { Set(ref _duration, value, "Duration"); OnPropertyChanged("DurationText"); }
        }

        public string DurationText
        {
            // The padding row keeps Duration at zero but shows blank text rather than a formatted
            // zero.
            get { return _isEmpty ? string.Empty : Helpers.DurationToStr(_duration); }
        }

        public string SizeText
        {
            get
            {
                // A file that was deleted or moved after it was queued gives blank text instead of
                // an exception.
                if (_fileInfo == null || !File.Exists(_fileInfo.FullName))
                    return string.Empty;
                // Reads the length from disk again on each call, so the size matches the file as
                // it is now; 3,145,728 bytes / 1,048,576 gives "3.0 MB", with a dot in any user
                // culture.
                return string.Format(CultureInfo.InvariantCulture, "{0:0.0} MB", new FileInfo(_fileInfo.FullName).Length / 1048576.0);
            }
        }

        public string FormatAudio
        {
            get { return _formatAudio; }
            set { Set(ref _formatAudio, value, "FormatAudio"); }
        }

        public string FormatVideo
        {
            get { return _formatVideo; }
            set { Set(ref _formatVideo, value, "FormatVideo"); }
        }

        public int VideoOriginalHeight
        {
            get { return _videoOriginalHeight; }
            set { Set(ref _videoOriginalHeight, value, "VideoOriginalHeight"); }
        }

        public int VideoOriginalWidth
        {
            get { return _videoOriginalWidth; }
            set { Set(ref _videoOriginalWidth, value, "VideoOriginalWidth"); }
        }

        public double PercentConverted
        {
            get { return _percentConverted; }
            set { Set(ref _percentConverted, value, "PercentConverted"); }
        }

        public bool IsConverted
        {
            get { return _isConverted; }
            set { Set(ref _isConverted, value, "IsConverted"); }
        }

        public bool IsConverting
        {
            get { return _isConverting; }
            set { Set(ref _isConverting, value, "IsConverting"); }
        }

        public bool IsConvertProcessStarted
        {
            get { return _isConvertProcessStarted; }
            // IsEnabledChangeVideoName reads this field, so it is re-announced after every change.
            set { Set(ref _isConvertProcessStarted, value, "IsConvertProcessStarted"); RefreshEnabledChahgeVideoName(); }
        }

        /// <summary>
        /// Set on the trailing blank row, which then shows the button that clears the list.
        /// </summary>
        public bool IsContentClearButton
        {
            get { return _isContentClearButton; }
            set { Set(ref _isContentClearButton, value, "IsContentClearButton"); }
        }

        public bool IsContentSubtitle
        {
            get { return _isContentSubtitle; }
            set { Set(ref _isContentSubtitle, value, "IsContentSubtitle"); }
        }

        /// <summary>
        /// A subtitle file picked for this row; the conversion burns it into the video.
        /// </summary>
        public string SubtitleFile
        {
            get { return _subtitleFile; }
            set { Set(ref _subtitleFile, value, "SubtitleFile"); }
        }

        public bool IsErrorConverted
        {
            // An error with an empty message still counts, since SetError never stores null.
            get { return _errorMessage != null; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public Visibility SplitVisibility
        {
            // Unboxes the stored value; a row whose SplitVisibility was never set reads as Hidden.
            get { return _splitVisibility == null ? Visibility.Hidden : (Visibility)_splitVisibility; }
            set { Set(ref _splitVisibility, value, "SplitVisibility"); }
        }

        /// <summary>
        /// The row's picture (an ImageSource), and the frames of the preview popup.
        /// </summary>
        public object Snapshot
        {
            get { return _snapshot; }
            set { Set(ref _snapshot, value, "Snapshot"); }
        }

        public IList<object> Snapshots
        {
            get { return _snapshots; }
            set { Set(ref _snapshots, value, "Snapshots"); }
        }

        /// <summary>
        /// The name can be edited unless files are dragged over the list or the row is converting.
        /// </summary>
        public bool IsEnabledChangeVideoName
        {
            // FilesController.IsDragFilesEnabled is static and raises nothing here; whoever
            // changes it must call RefreshEnabledChahgeVideoName on the rows so that bindings read
            // this again.
            get { return !FilesController.IsDragFilesEnabled && !_isConvertProcessStarted; }
        }

        public void SetError(string error)
        {
            // Null becomes an empty string so that IsErrorConverted turns true even without a
            // message.
            _errorMessage = error ?? string.Empty;
            OnPropertyChanged("ErrorMessage");
            OnPropertyChanged("IsErrorConverted");
        }

        public void CleanError()
        {
            // Null is the only value that clears IsErrorConverted.
            _errorMessage = null;
            OnPropertyChanged("ErrorMessage");
            OnPropertyChanged("IsErrorConverted");
        }

        public void RefreshEnabledChahgeVideoName()
        {
            OnPropertyChanged("IsEnabledChangeVideoName");
        }

        /// <summary>
        /// Always assigns and raises, with no equality check, so setting the same value still
        /// notifies listeners.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
