using System.Windows;
using System.Windows.Controls;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Shown after a new language was saved; it takes effect at the next start.
    /// </summary>
    public partial class LanguageChangeConfirmationForm : UserControl
    {
        private readonly MainWindow _mainWindow;

        public LanguageChangeConfirmationForm(MainWindow mainWindow)
        {
            this.InitializeComponent();
            _mainWindow = mainWindow;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.CloseLanguageChangeConfirmationForm();
        }
    }
}
