/*
 * Code-behind for the options panel. Its controls bind to one OptionsFormVM, and the save button
 * saves through that view model and then asks the owning MainWindow to close the panel. Link
 * commands go to a static helper on the view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Interaction logic for OptionsForm.xaml
    /// </summary>
    public partial class OptionsForm : UserControl
    {
        #region Properties

        private MainWindow _mainWindow;
        private OptionsFormVM _viewModel = new OptionsFormVM();

        #endregion // Properties

        #region Constructors

        public OptionsForm()
            : base()
        {
            this.InitializeComponent();

            this.DataContext = _viewModel;
        }

        /// <summary>
        /// Only this constructor lets saving close the panel; with the parameterless one
        /// _mainWindow stays null and the panel stays open after saving.
        /// </summary>
        public OptionsForm(MainWindow mainWindow)
            : this()
        {
            _mainWindow = mainWindow;
        }

        #endregion // Constructors

        #region EventHandler

        //--------------------------------------------------------------------------------------
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            if (_mainWindow != null)
                _mainWindow.CloseOptionForm();
        }

        //--------------------------------------------------------------------------------------
        private void LinkToSite_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A command parameter that is not a Uri arrives as null; marking the event handled
            // stops it from routing further.
            OptionsFormVM.LinkToSiteExecuted(e.Parameter as Uri);

            e.Handled = true;
        }

        #endregion EventHandler
    }                           
}
