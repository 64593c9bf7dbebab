using System.Windows;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Asks whether to download the new version now; Later (the cancel button) closes it with false.
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            this.InitializeComponent();
        }

        public string Version
        {
            get { return runVersion.Text; }
            set { runVersion.Text = value; }
        }

        private void btnUpdateNow_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
