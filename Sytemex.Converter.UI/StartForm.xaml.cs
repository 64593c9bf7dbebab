using System.Windows;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
	/// <summary>
	/// First screen: adds files by dialog and, once there are any, shows the list.
	/// </summary>
	public partial class StartForm
	{
		public StartForm(MainWindow mainWindow)
		{
			InitializeComponent();
		}

		private void ButtonAddFiles_Click(object sender, RoutedEventArgs e)
		{
			// A new list starts here, so whatever an earlier list left behind is cleared.
			FilesController.AddFilesByDialog(true);

			if (FilesController.Instance.GetCountFiles() > 0)
				AppVM.Instance.ShowFileListToConvert();
		}
	}
}
