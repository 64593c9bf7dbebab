/*
 * Derives from AxHost only to reach its protected static converters between System.Drawing images
 * and COM IPictureDisp objects; the private constructor prevents instances.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sytemex.Converter.UI
{
    class PictureDispHost : AxHost
    {
        private PictureDispHost(): base(string.Empty)
        {
        }

        public static object GetIPictureDispFromPicture(Image image)
        {
            return AxHost.GetIPictureDispFromPicture(image);
        }

        public static Image GetPictureFromIPicture(object picture)
        {
            return AxHost.GetPictureFromIPicture(picture);
        }
    }
}
