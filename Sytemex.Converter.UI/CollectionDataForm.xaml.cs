/*
 * A user control whose every instance binds to one shared static view model, so all instances show
 * and edit the same collection data. Each instance listens for the app-wide show and hide events,
 * and each event plays an animation on the control before passing on to the view model. Clicks and
 * drops on the cover go to view-model commands, and the close button goes back through the app's
 * hide event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sytemex.Converter.UI.ViewModel;
using Sytemex.Converter.ConversionCore;

namespace Sytemex.Converter.UI
{
    /// <summary>
    /// Interaction logic for collectiondataform.xaml
    /// </summary>
    public partial class CollectionDataForm : UserControl
    {
        /// <summary>
        /// Static, so every instance of the form binds to the same view model and its state
        /// outlives any single form.
        /// </summary>
        private static VMCollectionDataForm _viewModel = new VMCollectionDataForm();

        #region CTR

        public CollectionDataForm()
        {
            // Set before InitializeComponent, so the bindings created there find the shared view
            // model at once.
            DataContext = _viewModel;
            // Each instance reacts to show and hide until it leaves the window, when it lets go of
            // the shared events so a discarded form is not kept alive.
            AppVM.Instance.HidingCollectionDataForm += AppVM_HidingCollectionDataForm;
            AppVM.Instance.ShowingCollectionDataForm += AppVM_ShowingCollectionDataForm;
            Unloaded += (sender, args) =>
            {
                AppVM.Instance.HidingCollectionDataForm -= AppVM_HidingCollectionDataForm;
                AppVM.Instance.ShowingCollectionDataForm -= AppVM_ShowingCollectionDataForm;
            };
            InitializeComponent();
        }

        #endregion

        #region Event Handler

        private void Cover_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.CoverClickCommand.Execute(null);
        }

        private void Cover_Drop(object sender, DragEventArgs e)
        {
            // The raw drag arguments go in as the command parameter, so the view model reads the
            // dropped data itself.
            _viewModel.CoverDropCommand.Execute(e);
        }

        private void CreateCollectionClose_Click(object sender, MouseButtonEventArgs e)
        {
            // The form does not hide itself; the app raises its hiding event, which reaches Hiding
            // on every subscribed instance.
            AppVM.Instance.HideCollectionDataForm();
        }

        private void AppVM_HidingCollectionDataForm(object sender, EventArgs e)
        {
            Hiding();
        }

        private void AppVM_ShowingCollectionDataForm(object sender, EventArgs e)
        {
            Showing();
        }

        #endregion

        public void Showing()
        {
            // Showing plays the animation named for hiding the buttons, and Hiding plays the one
            // named for showing them.
            Utils.Helpers.ShowAnimation("aniHideButtons", null, this);
            _viewModel.Showing();
        }

        public void Hiding()
        {
            Utils.Helpers.ShowAnimation("aniShowButtons", null, this);
            _viewModel.Hiding();
        }
    }
}
