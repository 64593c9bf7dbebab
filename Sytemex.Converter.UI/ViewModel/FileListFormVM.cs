using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Sytemex.Converter.UI.Model;

namespace Sytemex.Converter.UI.ViewModel
{
    /// <summary>
    /// Shared DataContext of the file list form: the queued rows and the row commands.
    /// </summary>
    public class FileListFormVM : ViewModelBase
    {
        private static FileListFormVM _instance;

        public static FileListFormVM Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new FileListFormVM();
                return _instance;
            }
        }

        public ObservableCollection<FileForConvert> Files
        {
            get { return FilesController.Instance.FileForConvertCollection; }
        }

        /// <summary>
        /// Subtitles are offered only in video mode.
        /// </summary>
        public bool IsVideoMode
        {
            get { return !Config.IsAudio; }
        }

        public ICommand RemoveFileCommand
        {
            get { return Commands.GetOrCreateCommand<ICommand>(() => RemoveFileCommand, RemoveFile); }
        }

        private void RemoveFile(object file)
        {
            FilesController.Instance.RemoveFile(file as FileForConvert);
        }
    }
}
