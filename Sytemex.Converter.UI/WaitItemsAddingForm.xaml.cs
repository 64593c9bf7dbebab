/*
 * A wait control that creates its own view model after InitializeComponent and uses it as the data
 * context, with no other logic.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sytemex.Converter.UI.Utils;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Interaction logic for WaitItemsAddingForm.xaml
    /// </summary>
    public partial class WaitItemsAddingForm : UserControl
    {
        private VMWaitItemsAddingForm _viewModel;

        public WaitItemsAddingForm()
        {
            InitializeComponent();
            _viewModel = new VMWaitItemsAddingForm();
            DataContext = _viewModel;
        }


    }
}
