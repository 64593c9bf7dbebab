using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Sytemex.Converter.UI.ViewModel
{
    /// <summary>
    /// Lists the dropped files that the mode does not take. Closing the alert lets the list add the
    /// accepted ones.
    /// </summary>
    public class VMFileNotSupportedAlert : ViewModelBase
    {
        private string[] _files = new string[0];

        public string[] Files
        {
            get { return _files; }
        }

        public ICommand CloseCommand
        {
            get { return Commands.GetOrCreateCommand(() => CloseCommand, Close); }
        }

        public void SetFiles(string[] files)
        {
            _files = (files ?? new string[0]).Select(Path.GetFileName).ToArray();
            OnPropertyChanged("Files");
        }

        /// <summary>
        /// With nothing to list the alert closes once the drop that showed it has been handled.
        /// </summary>
        public void Shown()
        {
            if (_files.Length == 0)
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(Close));
        }

        private void Close()
        {
            AppVM.Instance.CloseFileAlertForm();
        }
    }
}
