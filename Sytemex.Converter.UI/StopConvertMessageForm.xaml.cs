/*
 * Code-behind for a prompt shown during conversion. The next button resumes conversion and the
 * stop button exits it, both through the view model given to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
  /// <summary>
  /// Interaction logic for StopConvertMessageForm.xaml
  /// </summary>
  public partial class StopConvertMessageForm : UserControl
  {
    private ConvertFormVM _convertFormVM;

    /// <summary>
    /// With this constructor no view model is set, so both buttons do nothing.
    /// </summary>
    public StopConvertMessageForm()
    {
      InitializeComponent();
    }

    public StopConvertMessageForm(ConvertFormVM convertFormVM)
    {
      InitializeComponent();
      _convertFormVM = convertFormVM;
    }

    private void btnNext_Click(object sender, RoutedEventArgs e)
    {
      if (_convertFormVM != null)
        _convertFormVM.ContinueConvert();
    }

    private void btnStop_Click(object sender, RoutedEventArgs e)
    {
      if (_convertFormVM != null)
        _convertFormVM.ExitFromConvert();
    }
  }
}
