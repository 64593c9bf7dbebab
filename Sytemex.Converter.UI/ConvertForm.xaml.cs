/*
 * Hosts the conversion view: creates one ConvertFormVM, sets it as the data context, gives the
 * same instance to the stop and success message panels, and forwards StartConvert to it.
 */
using System.Windows.Controls;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
	/// <summary>
	/// Interaction logic for ConvertForm.xaml
	/// </summary>
	public partial class ConvertForm : UserControl
	{
		private readonly ConvertFormVM _viewModel;

		public ConvertForm()
		{
			InitializeComponent();
			_viewModel = new ConvertFormVM();
			DataContext = _viewModel;
			StopPanel.Child = new StopConvertMessageForm(_viewModel);
			SuccessPanel.Child = new ConvertSuccessfullMessageForm(_viewModel);
		}

		public void StartConvert()
		{
			_viewModel.StartConvert();
		}
	}
}
