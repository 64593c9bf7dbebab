using System;
using System.Windows.Input;
using Sytemex.Converter.UI.Model;

namespace Sytemex.Converter.UI.ViewModel
{
    /// <summary>
    /// Wait overlay while FilesInput adds files: shown on Started, kept live on each file, removed on
    /// Finished. Stop interrupts the run.
    /// </summary>
    public class VMWaitItemsAddingForm : ViewModelBase
    {
        private int _count;
        private int _current;
        private string _currentFile;

        public VMWaitItemsAddingForm()
        {
            FilesInput.OnProcessedFile += FilesInput_OnProcessedFile;
        }

        public int Count
        {
            get { return _count; }
        }

        public int Current
        {
            get { return _current; }
        }

        public string CurrentFile
        {
            get { return _currentFile; }
        }

        public ICommand StopCommand
        {
            get { return Commands.GetOrCreateCommand(() => StopCommand, FilesInput.Interrupt); }
        }

        private void FilesInput_OnProcessedFile(object sender, AddingFilesEventArgs e)
        {
            if (e is StartedAddingFilesEventArgs)
            {
                _count = ((StartedAddingFilesEventArgs)e).Count;
                SetCurrent(0, string.Empty);
                OnPropertyChanged("Count");
                AppVM.Instance.SetWaitForm();
                AppVM.DoEvents();
            }
            else if (e is AddingCurrentFileEventArgs)
            {
                SetCurrent(_current + 1, ((AddingCurrentFileEventArgs)e).File.FileInfo.Name);
                // Lets the form draw and the Stop button be pressed before the file is probed.
                AppVM.DoEvents();
            }
            else if (e is FinishedAddingFilesEventArgs)
            {
                AppVM.Instance.RemoveWaitForm();
            }
        }

        private void SetCurrent(int current, string file)
        {
            _current = current;
            _currentFile = file;
            OnPropertyChanged("Current");
            OnPropertyChanged("CurrentFile");
        }
    }
}
