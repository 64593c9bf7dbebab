/*
 * A popup control that previews one queued file and plays it on request. SetFileForConvert wraps
 * the file in an ImageTypeVideoFormVM and makes it the DataContext, and the play button then asks
 * that view model to play the video. Errors from loading the XAML or from binding are written to
 * Logger and not rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Sytemex.Converter.UI.Utils;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Interaction logic for TapeImagesVideoForm.xaml
    /// </summary>
    public partial class TapeImagesVideoForm : UserControl
    {
        public static readonly int ShadowSize = 16;

        /// <summary>
        /// Stays null unless given to the constructor or SetFileForConvert. ToString dereferences it;
        /// the click handler plays through the DataContext, which a hosting popup may set instead.
        /// </summary>
        private ImageTypeVideoFormVM _viewModel;

        public TapeImagesVideoForm()
        {
            Logger.Instance.WriteInfo("TapeImagesVideoForm.ctor()", "Beginning popup form initialization");
            InitializeComponent();
            Logger.Instance.WriteInfo("TapeImagesVideoForm.ctor()", "Finished popup form initialization");
        }

        public TapeImagesVideoForm(ImageTypeVideoFormVM vm)
        {
            // Any exception from InitializeComponent is logged and swallowed, so this constructor
            // never throws.
            try
            {
                Logger.Instance.WriteInfo("TapeImagesVideoForm.ctor()", "Beginning popup form initialization");
                
                InitializeComponent();
                _viewModel = vm;
                DataContext = vm;

                Logger.Instance.WriteInfo("TapeImagesVideoForm.ctor()", "Finished popup form initialization");
            }
            catch (Exception e)
            {
                Logger.Instance.WriteError("TapeImagesVideoForm.ctor()", "Error while initializing popup form", e);
            }
        }

        void BtnPlayVideo_Click(object sender, RoutedEventArgs e)
        {
            ((ImageTypeVideoFormVM)DataContext).PlayVideo();
        }

        internal void SetFileForConvert(FileForConvert fileForConvert)
        {
            try
            {
                // Each call builds a new view model and replaces the previous one. Assigning
                // DataContext afterwards rebinds the XAML to the new file.
                _viewModel = new ImageTypeVideoFormVM(fileForConvert);

                Logger.Instance.WriteInfo("TapeImagesVideoForm.ctor()", "Binding viewModel");
                this.DataContext = _viewModel;
                Logger.Instance.WriteInfo("TapeImagesVideoForm.ctor()", "Finished setting file for showing previews ");
            }
            catch (Exception e)
            {
                Logger.Instance.WriteError("TapeImagesVideoForm.ctor()", "Error while initializing popup form", e);
            }
        }

        public Popup PopupForm { set; get; }

        public override string ToString()
        {
            return _viewModel.ToString();
        }
    }
}
