using System;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using Sytemex.Converter.UI.Model;

namespace Sytemex.Converter.UI.ViewModel
{
    /// <summary>
    /// Subtitle popup of one row: picks the subtitle file that the conversion burns into the video.
    /// </summary>
    public class SubtitleFormVM : ViewModelBase
    {
        private readonly FileForConvert _file;
        private readonly FileListForm _listForm;

        public SubtitleFormVM(FileForConvert file, FileListForm listForm)
        {
            _file = file;
            _listForm = listForm;
        }

        public string SubtitleFileName
        {
            get { return _file.SubtitleFile == null ? string.Empty : Path.GetFileName(_file.SubtitleFile); }
        }

        public ICommand SelectFileCommand
        {
            get { return Commands.GetOrCreateCommand(() => SelectFileCommand, SelectFile); }
        }

        private void SelectFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Subtitles|*.srt;*.ass;*.ssa;*.vtt;*.sub";
            if (dialog.ShowDialog() != true)
                return;

            _file.SubtitleFile = dialog.FileName;
            _file.IsContentSubtitle = true;
            OnPropertyChanged("SubtitleFileName");
            // The dialog took the focus and so closed the popup; it is shown again with the file.
            _listForm.ShowSubtitlePopup();
        }
    }
}
