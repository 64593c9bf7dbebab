using System;
using System.Collections.Generic;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// Carries the files of a finished add operation; an interrupted one is not to be added.
    /// </summary>
    public class FinishedAddingFilesEventArgs : AddingFilesEventArgs
    {
        private IEnumerable<FileForConvert> _files;
        private bool _isInterrupted;

        public IEnumerable<FileForConvert> Files
        {
            get { return _files; }
        }

        public bool IsInterrupted
        {
            get { return _isInterrupted; }
        }

        public FinishedAddingFilesEventArgs(IEnumerable<FileForConvert> files, bool isInterrupted)
        {
            _files = files;
            _isInterrupted = isInterrupted;
        }
    }
}
