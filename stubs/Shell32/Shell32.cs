// Small stand-in for the Windows Shell automation library (Shell32 interop): folder listing and
// the title detail (column 21) of a file, read with ffprobe.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Shell32
{
    public class ShellClass
    {
        public Folder NameSpace(object folder)
        {
            // Any path yields a Folder here, whereas the Windows shell returns null for a folder
            // it cannot open.
            return new Folder(Convert.ToString(folder));
        }
    }

    public class Folder
    {
        private const int TitleColumn = 21;
        private readonly string _path;

        internal Folder(string path)
        {
            _path = path;
        }

        public FolderItems Items()
        {
            return new FolderItems(Directory.GetFileSystemEntries(_path));
        }

        /// <summary>Only the title column is known; the others give an empty text.</summary>
        public string GetDetailsOf(object item, int column)
        {
            FolderItem2 folderItem = item as FolderItem2;
            // A null item yields empty text here, whereas the Windows shell returns that column's
            // header name.
            if (folderItem == null || column != TitleColumn)
                return string.Empty;

            ProcessStartInfo info = new ProcessStartInfo("ffprobe",
                "-v error -show_entries format_tags=title -of default=noprint_wrappers=1:nokey=1 \"" + folderItem.Path + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.CreateNoWindow = true;
            using (Process process = Process.Start(info))
            {
                string title = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return title.Trim();
            }
        }
    }

    public class FolderItems : IEnumerable
    {
        private readonly List<FolderItem2> _items = new List<FolderItem2>();

        internal FolderItems(IEnumerable<string> paths)
        {
            foreach (string path in paths)
                _items.Add(new FolderItem2(path));
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class FolderItem2
    {
        internal FolderItem2(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
