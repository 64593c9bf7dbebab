/*
 * Shows the subtitle choice for one file row, with the view bound to a SubtitleFormVM built from
 * that row and the list form.
 */
using System;
using System.Windows.Controls;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Interaction logic for SubtitleForm.xaml
    /// </summary>
    public partial class SubtitleForm : UserControl
    {
        public SubtitleForm(FileForConvert fileForConvert, FileListForm listForm)
        {
            InitializeComponent();
            DataContext = new SubtitleFormVM(fileForConvert, listForm);
        }
    }
}
