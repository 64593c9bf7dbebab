/*
 * View model of the collection form: edits the shared AudioTagData (artist, album, performer, genre,
 * comment, cover picture, playlist flag) that the conversion tags the outputs with.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.ViewModel
{
    /// <summary>
    /// Every property reads and writes the static AudioTagData directly and only raises
    /// PropertyChanged. All instances therefore share one set of values, and changes made elsewhere
    /// appear only after a refresh such as Showing.
    /// </summary>
    internal class VMCollectionDataForm : ViewModelBase
    {
        /// <summary>
        /// Lower-case extensions. The dialog filter is built from them as "*.jpg;*.jpeg;…", and the
        /// drop check lowers the file's extension before comparing.
        /// </summary>
        private static readonly string[] _pictureExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

        #region Properties

        public string Artist
        {
            get { return AudioTagData.Artist; }
            set { AudioTagData.Artist = value; OnPropertyChanged("Artist"); }
        }

        public string Album
        {
            get { return AudioTagData.Album; }
            set { AudioTagData.Album = value; OnPropertyChanged("Album"); }
        }

        public string AlbumPerformer
        {
            get { return AudioTagData.AlbumPerformer; }
            set { AudioTagData.AlbumPerformer = value; OnPropertyChanged("AlbumPerformer"); }
        }

        public string Genre
        {
            get { return AudioTagData.Genre; }
            set { AudioTagData.Genre = value; OnPropertyChanged("Genre"); }
        }

        public string Comment
        {
            get { return AudioTagData.Comment; }
            set { AudioTagData.Comment = value; OnPropertyChanged("Comment"); }
        }

        public bool IsCreatePlaylist
        {
            get { return AudioTagData.IsCreatePlaylist; }
            set { AudioTagData.IsCreatePlaylist = value; OnPropertyChanged("IsCreatePlaylist"); }
        }

        public ImageSource Picture
        {
            // A new image is built from the file on every read, so raising "Picture" reloads the
            // cover; a null or empty path gives null, which shows no cover.
            get { return string.IsNullOrEmpty(AudioTagData.PicturePath) ? null : Helpers.CreateImageFromPath(AudioTagData.PicturePath); }
        }

        #endregion

        #region Commands

        public ICommand CoverClickCommand
        {
            get { return Commands.GetOrCreateCommand(() => CoverClickCommand, CoverClick); }
        }

        public ICommand CoverDropCommand
        {
            get { return Commands.GetOrCreateCommand<ICommand>(() => CoverDropCommand, CoverDrop); }
        }

        public ICommand NextCommand
        {
            get { return Commands.GetOrCreateCommand(() => NextCommand, Next); }
        }

        public ICommand BackCommand
        {
            get { return Commands.GetOrCreateCommand(() => BackCommand, Back); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// An empty property name tells WPF bindings that all properties changed, so every field is
        /// read again.
        /// </summary>
        internal void Showing()
        {
            // The data may have been cleared by a finished run since the form was last shown.
            OnPropertyChanged(string.Empty);
        }

        internal void Hiding()
        {
            // Logs whether the entered data counts as a collection, as AudioTagData decides.
            Logger.Instance.WriteInfo("VMCollectionDataForm.Hiding()", "Creating collection: " + AudioTagData.IsCreatingCollection());
        }

        private void CoverClick()
        {
            var dialog = new OpenFileDialog
                             {
                                 Filter = "Images|" + string.Join(";", _pictureExtensions.Select(x => "*" + x)),
                                 Multiselect = false
                             };
            if (dialog.ShowDialog() == true)
                SetPicture(dialog.FileName);
        }

        private void CoverDrop(object parameter)
        {
            string file = Helpers.GetSignleFilenameByDragEvent(parameter as DragEventArgs);
            // The extension is compared in lower case: "Cover.JPG" gives ".jpg" and is accepted,
            // while a ".tiff" file is ignored without any message.
            if (_pictureExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                SetPicture(file);
        }

        private void SetPicture(string path)
        {
            // Only the path is stored; the file is read each time Picture is read.
            AudioTagData.PicturePath = path;
            OnPropertyChanged("Picture");
        }

        /// <summary>
        /// Next keeps the entered data, while Back clears it.
        /// </summary>
        private static void Next()
        {
            AppVM.Instance.HideCollectionDataForm();
        }

        private void Back()
        {
            // The data is cleared before the refresh, so the empty fields are already bound if the
            // form is shown again.
            AudioTagData.Clear();
            OnPropertyChanged(string.Empty);
            AppVM.Instance.HideCollectionDataForm();
        }

        #endregion
    }
}
