using System.Windows;
using System.Windows.Controls;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
	/// <summary>
	/// Interaction logic for SetConvertParametersForm.xaml: the target (device or format item),
	/// its quality and settings, joining, the collection in audio mode, and Start.
	/// </summary>
	public partial class SetConvertParametersForm : UserControl
	{
		public SetConvertParametersForm(WorkForm workForm)
		{
			InitializeComponent();
			DataContext = new ConvertParametersWorkFormVM();
		}

		/// <summary>
		/// Called each time the step is shown: joining is for video files, the collection for
		/// audio files.
		/// </summary>
		public void Shown()
		{
			btnSplitFiles.IsChecked = VideoRenderer.Instance.IsNeedJoinFiles;
			btnSplitFiles.Visibility = Config.IsAudio ? Visibility.Collapsed : Visibility.Visible;
			btnCreateCollection.Visibility = Config.IsAudio ? Visibility.Visible : Visibility.Collapsed;
		}

		private void BtnSplitFiles_Changed(object sender, RoutedEventArgs e)
		{
			VideoRenderer.Instance.IsNeedJoinFiles = btnSplitFiles.IsChecked == true;
		}

		private void BtnStart_Click(object sender, RoutedEventArgs e)
		{
			VideoRenderer.Instance.IsNeedJoinFiles = btnSplitFiles.IsChecked == true && !Config.IsAudio;
			AppVM.Instance.SetConvertForm();
		}
	}
}
