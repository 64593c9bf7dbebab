/*
 * Groups the given paths by parent folder and, for each group, asks the shell to open that folder
 * with its entries selected, using item ID lists. When the shell call cannot be made or fails, it
 * starts explorer.exe with /select instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Sytemex.Converter.UI.Dialogs
{
    /// <summary>
    /// Opens Explorer on the folders of the given files or folders with those entries selected.
    /// </summary>
    internal static class ShowSelectedInExplorer
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr ILCreateFromPath(string path);

        [DllImport("shell32.dll")]
        private static extern void ILFree(IntPtr pidl);

        [DllImport("shell32.dll")]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl, IntPtr[] apidl, uint dwFlags);

        /// <summary>
        /// Trailing backslashes are trimmed, so a folder given as C:\a\b\ groups under C:\a as an
        /// entry rather than as a folder of its own; Distinct drops repeats only when the full
        /// paths match exactly.
        /// </summary>
        internal static void FilesOrFolders(IEnumerable<string> paths)
        {
            // One Explorer window per parent folder.
            foreach (var group in paths.Select(x => Path.GetFullPath(x.TrimEnd('\\'))).Distinct()
                                       .GroupBy(x => Path.GetDirectoryName(x)))
            {
                IntPtr folder = ILCreateFromPath(group.Key);
                IntPtr[] items = group.Select(ILCreateFromPath).Where(x => x != IntPtr.Zero).ToArray();
                try
                {
                    // No folder ID list, or a non-zero HRESULT, leads to the fallback, which
                    // selects only the group's first path.
                    if (folder == IntPtr.Zero || SHOpenFolderAndSelectItems(folder, (uint)items.Length, items, 0) != 0)
                        Process.Start("explorer.exe", "/select,\"" + group.First() + "\"");
                }
                finally
                {
                    // Every ID list created above is freed, also after the fallback or an
                    // exception.
                    foreach (IntPtr item in items) ILFree(item);
                    if (folder != IntPtr.Zero) ILFree(folder);
                }
            }
        }
    }
}
