/*
 * Forwards this user control's two button clicks to the conversion view model given to its
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
	/// <summary>
	/// Interaction logic for ConvertSuccessfullMessageForm.xaml
	/// </summary>
	public partial class ConvertSuccessfullMessageForm : UserControl
	{
		private readonly ConvertFormVM _convertFormVM;

		/// <summary>
		/// Leaves _convertFormVM unset, so both click handlers need an instance built with the
		/// other constructor.
		/// </summary>
		public ConvertSuccessfullMessageForm()
		{
			this.InitializeComponent();
		}

		public ConvertSuccessfullMessageForm(ConvertFormVM convertFormVM)
		{
			this.InitializeComponent();
			_convertFormVM = convertFormVM;
		}

		private void BtnOpenFolder_Click(object sender, RoutedEventArgs e)
		{
			_convertFormVM.SuccessfullClick();
		}

		private void btnBackToList_Click(object sender, RoutedEventArgs e)
		{
			_convertFormVM.BackToListClick();
		}
	}
}
