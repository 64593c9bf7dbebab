using System;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// Common base of the events FilesInput raises while it adds files.
    /// </summary>
    public class AddingFilesEventArgs : EventArgs
    {
    }
}
