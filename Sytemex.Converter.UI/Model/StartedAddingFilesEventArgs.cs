/*
 * Event data for the start of a file-adding operation; it carries the number of files as a Count
 * that is set once in the constructor.
 */
using System;

namespace Sytemex.Converter.UI.Model
{
    public class StartedAddingFilesEventArgs : AddingFilesEventArgs
    {
        private int _count;
        public int Count
        {
            get { return _count; }
        }

        public StartedAddingFilesEventArgs(int count)
        {
            this._count = count;
        }
    }
}
