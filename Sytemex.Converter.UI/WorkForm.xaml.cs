/*
 * Code-behind for a two-step panel in which a file list and a conversion-parameters form take
 * turns in FilePanel; each form is created once and then reused. _isShowFileListForm records which
 * form is shown. From the parameters step, the add-files button returns to the list; on the list,
 * it opens the file dialog. The next-step button moves forward, and BackAddMoreText switches
 * between the add-more and back labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sytemex.Converter.UI.Model;

namespace Sytemex.Converter.UI
{
	/// <summary>
	///   Interaction logic for WorkForm.xaml
	/// </summary>
	public partial class WorkForm
	{
		#region Fields (4)

		private readonly MainWindow _mainWindow;
		private FileListForm _fileListForm;
		private SetConvertParametersForm _setConverterParametersForm;
		private bool _isShowFileListForm;

		#endregion Fields

		#region Constructors (1)

		public WorkForm(MainWindow mainWindow)
		{
			InitializeComponent();

			_mainWindow = mainWindow;

			ShowFileListForm();
		}

		#endregion Constructors

		#region Internal methods (2)

		internal void ShowStartForm()
		{
			_mainWindow.SetStartForm();
		}

		internal void Reset()
		{
			ShowFileListForm();
			BackAddMoreText.Text = Properties.Resources.ButtonAddFilesMore;
		}

		#endregion Internal methods

		#region Private methods (5)

		private void ShowConverterParametersForm()
		{
			FilePanel.Children.Clear();

			if (_setConverterParametersForm == null)
				_setConverterParametersForm = new SetConvertParametersForm(this);
			FilePanel.Children.Add(_setConverterParametersForm);

			_isShowFileListForm = false;
			// ShowFileListForm, or adding files while the list is shown, enables this button
			// again.
			btnNextStep.IsEnabled = false;

			_setConverterParametersForm.Shown();
		}

		private void ShowFileListForm()
		{
			FilePanel.Children.Clear();

			if (_fileListForm == null)
				_fileListForm = new FileListForm();
			_fileListForm.Margin = new Thickness(0);
			FilePanel.Children.Add(_fileListForm);

			_isShowFileListForm = true;
			btnNextStep.IsEnabled = true;

			_fileListForm.Focus();
		}

		private void ButtonAddFile_Click(object sender, RoutedEventArgs e)
		{
			if (!_isShowFileListForm)
			{
				ShowFileListForm();
				BackAddMoreText.Text = Properties.Resources.ButtonAddFilesMore;
				return;
			}

			FilesController.AddFilesByDialog(false);
			
			// Next is enabled only when the collection holds files after the dialog closes, and
			// this handler never disables it.
			if(FilesController.Instance.FileForConvertCollection.Count > 0)
				btnNextStep.IsEnabled = true;
		}

		private void ButtonNextStep_Click(object sender, RoutedEventArgs e)
		{
			BackAddMoreText.Text = Properties.Resources.Back;
			ShowConverterParametersForm();
		}

		internal void RefreshFocus()
		{
			if (FilePanel.Children.Count == 0)
				return;

			int count = FilePanel.Children.Count;
			// Only the last child is checked, and focus moves only when that child is the file
			// list, not the parameters form.
			var fileListForm = FilePanel.Children[count - 1] as FileListForm;
			if (fileListForm != null)
				fileListForm.Focus();
		}

		#endregion Private methods
	}
}
