using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.ViewModel
{
    /// <summary>
    /// DataContext of the preview popup of one row: its frames, and playing the file.
    /// </summary>
    public class ImageTypeVideoFormVM : ViewModelBase
    {
        private readonly FileForConvert _file;

        public ImageTypeVideoFormVM(FileForConvert file)
        {
            _file = file;
        }

        public IList<object> Snapshots
        {
            get { return _file.Snapshots; }
        }

        public string NameVideo
        {
            get { return _file.NameVideo; }
        }

        /// <summary>
        /// Opens the file in the system's player.
        /// </summary>
        public void PlayVideo()
        {
            try
            {
                Process.Start(_file.FileInfo.FullName);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("ImageTypeVideoFormVM.PlayVideo()", "Error while starting the player", ex);
            }
        }
    }
}
