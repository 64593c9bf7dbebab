/*
 * An alert control that owns its own view model and passes on to it the list of files and the
 * notice that the alert is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Interaction logic for FileNotSupportedAlertForm.xaml
    /// </summary>
    public partial class FileNotSupportedAlertForm : UserControl
    {
        private VMFileNotSupportedAlert _viewModel;

        #region CTR

        public FileNotSupportedAlertForm()
        {
            InitializeComponent();
            // Each alert gets its own view model, created after InitializeComponent and then set
            // as the data context.
            _viewModel = new VMFileNotSupportedAlert();
            DataContext = _viewModel;
        }

        #endregion

        #region Help

        internal void SetFiles(string[] files)
        {
            // The files pass through unchanged; the view model decides what is shown.
            _viewModel.SetFiles(files);
        }

        internal void Shown()
        {
            _viewModel.Shown();
        }


        #endregion
    }
}
