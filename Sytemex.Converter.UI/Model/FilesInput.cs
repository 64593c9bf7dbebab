using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// Turns paths into probed FileForConvert rows and reports the progress through OnProcessedFile:
    /// Started, then Current for each file, then Finished, all before AddFiles returns.
    /// </summary>
    public static class FilesInput
    {
        private static bool _isInterrupted;

        public static event EventHandler<AddingFilesEventArgs> OnProcessedFile;

        /// <summary>
        /// Shows the open-file dialog of the current mode; a cancelled dialog adds nothing and
        /// raises no event.
        /// </summary>
        public static void AddFilesByDialog()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = Config.IsAudio ? Helpers.GetAudioFilesFormatsFilter() : Helpers.GetVideoFilesFormatsFilter();
            if (dialog.ShowDialog() != true)
                return;

            AddFiles(dialog.FileNames);
        }

        public static void AddFiles(string[] fileNames)
        {
            _isInterrupted = false;
            // Touching the controller creates it, and with it its subscription, so the rows reach the list.
            int countBefore = FilesController.Instance.GetCountFiles();
            List<FileForConvert> files = new List<FileForConvert>();
            Raise(new StartedAddingFilesEventArgs(fileNames.Length));
            try
            {
                foreach (string fileName in fileNames)
                {
                    FileForConvert file = new FileForConvert(new FileInfo(fileName));
                    // Listeners may stop the run while they handle this event.
                    Raise(new AddingCurrentFileEventArgs(file));
                    if (_isInterrupted)
                        break;

                    VideoRenderer.Instance.ReadFileDataInputOption(file);
                    // A file the probe could not read gets no format and is left out of the list.
                    if (file.FormatVideo != null)
                        files.Add(file);
                }
            }
            finally
            {
                Logger.Instance.WriteInfo("FilesInput.AddFiles()", "Files processed: " + files.Count + " (list had " + countBefore + ")" + (_isInterrupted ? ", interrupted" : ""));
                Raise(new FinishedAddingFilesEventArgs(files, _isInterrupted));
            }
        }

        /// <summary>
        /// Stops the running AddFiles before its next file; the run then adds nothing.
        /// </summary>
        public static void Interrupt()
        {
            _isInterrupted = true;
        }

        private static void Raise(AddingFilesEventArgs e)
        {
            if (OnProcessedFile != null)
                OnProcessedFile(null, e);
        }
    }
}
