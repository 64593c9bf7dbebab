using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using CAVEditLib;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// Takes the pictures of a probed file while the converter's probe has it loaded: frames spread
    /// over the duration for the preview popup, the first of them for the row. Audio rows get the
    /// file's icon.
    /// </summary>
    public static class VideoImagesExtractor
    {
        private const int SnapshotCount = 5;

        public static void SetFileImages(ICAVConverter converter, FileForConvert file)
        {
            if (Config.IsAudio)
            {
                file.Snapshot = Helpers.CreateFileImage(file.FileInfo.FullName);
                return;
            }

            List<object> images = new List<object>();
            for (int i = 1; i <= SnapshotCount; i++)
            {
                // Frames at 1/6 .. 5/6 of the duration, so none is a black first or last frame.
                object picture = converter.AVPrope.TakeSnapshot(file.Duration * i / (SnapshotCount + 1));
                if (picture != null)
                    images.Add(CreateImage(picture));
            }
            file.Snapshots = images;
            file.Snapshot = images.Count > 0 ? images[0] : null;
        }

        private static BitmapImage CreateImage(object picture)
        {
            MemoryStream stream = new MemoryStream();
            using (System.Drawing.Image image = PictureDispHost.GetPictureFromIPicture(picture))
                image.Save(stream, ImageFormat.Png);
            stream.Position = 0;

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}
