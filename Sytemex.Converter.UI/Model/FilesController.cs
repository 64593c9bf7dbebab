/*
 * Keeps the single shared list of queued files that the list box binds to, and pads it with blank
 * FileForConvert rows so that the list fills its visible height. Files enter the list when
 * FilesInput reports that adding has finished. Every add, insert, remove, clear and reset then
 * ends in NormalizeFileList. Conversion commands set flags on the queued files and pass the work
 * on to VideoRenderer. _isConvertedMode is set by StartConvert and cleared by ConvertStop and
 * ResetConvert, and it decides whether the trailing blank row shows a clear button. Joining and
 * completion are reported to listeners through OnJoined and EndConverted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sytemex.Converter.UI.Dialogs;
using System.Windows.Forms;
using Sytemex.Converter.UI.Utils;
using System.IO;

namespace Sytemex.Converter.UI.Model
{
    /// <summary>
    /// Класс берет список файлов из FilesInput и нормализует его.
    /// И после нормализации добавляет эти файлы в свойство ObservableCollection<FileForConvert> FileForConvertCollection;
    /// К которому привязан листбокс.
    /// </summary>
    public class FilesController
    {
        /// <summary>
        /// Raised only by ConvertCompleted, always with ConvertedEventArgs(true).
        /// </summary>
        public event EventHandler<EventArgs> EndConverted;

        /// <summary>
        /// The number of rows the visible area holds. It is recomputed as _fileListWorkAreaHight /
        /// _oneFileHeght with integer division, so the defaults give 460 / 70 = 6.
        /// </summary>
        private static int _normalizedCountFiles = 6;
        private static int _oneFileHeght = 70;
        private static int _fileListWorkAreaHight = 460;
        private static bool _isDragFilesEnabled = false;
        /// <summary>
        /// True from StartConvert until ConvertStop or ResetConvert. While it is set, the trailing
        /// blank row gets no clear button.
        /// </summary>
        private bool _isConvertedMode = false;
        private static FilesController _object = null;
        /// <summary>
        /// Raised by Joined with a null EventArgs, before CreateSplitFile rebuilds the list.
        /// </summary>
        public event EventHandler OnJoined;

        /// <summary>
        /// Created lazily on first access. The constructor subscribes to FilesInput, so
        /// finished-adding events are handled only once something has touched Instance.
        /// </summary>
        public static FilesController Instance
        {
            get
            {
                if (_object == null)
                    _object = new FilesController();

                return _object;
            }
        }

        /// <summary>
        /// Holds real files and blank padding rows together. IsEmpty tells the two kinds apart.
        /// </summary>
        private ObservableCollection<FileForConvert> _fileForConvertCollection = new ObservableCollection<FileForConvert>();
        protected FilesController() 
        {
            FilesInput.OnProcessedFile += FilesInput_OnProcessedFile;
        }

        /// <summary>
        /// Only the finished event changes the list, and the started and per-file events are
        /// ignored. An interrupted run returns before any of its files are added.
        /// </summary>
        void FilesInput_OnProcessedFile(object sender, AddingFilesEventArgs e)
        {
            if (e is StartedAddingFilesEventArgs)
            {
            }
            else if (e is AddingCurrentFileEventArgs)
            {
            }
            else if (e is FinishedAddingFilesEventArgs)
            {
                FinishedAddingFilesEventArgs finished = e as FinishedAddingFilesEventArgs;
                if (finished.IsInterrupted)
                    return;

                foreach (FileForConvert file in finished.Files)
                {
                    // New files are appended after the old padding rows. NormalizeFileList then
                    // strips every blank, so the real files end up contiguous in front of the new
                    // padding.
                    _fileForConvertCollection.Add(file);
                }
                NormalizeFileList();
              
            }
        }

        public ObservableCollection<FileForConvert> FileForConvertCollection
        {
            get
            {
                return _fileForConvertCollection;
            }
        }

        public static int NormalizedCountFiles
        { get { return _normalizedCountFiles; } }

        public static int HightFileListWorkArea
        {
            get
            {
                return _fileListWorkAreaHight;
            }
            set
            {
                if (_fileListWorkAreaHight == value)
                    return;

                _fileListWorkAreaHight = value;
                // Integer division gives the new row count, for example 500 / 70 = 7, while 480 /
                // 70 still gives 6 and triggers no renormalization. Heights under 70 give 0, which
                // leaves only the final blank row.
                int newValue = _fileListWorkAreaHight / _oneFileHeght;

                if (newValue != _normalizedCountFiles)
                {
                    _normalizedCountFiles = newValue;
                    Instance.NormalizeFileList();
                }
            }
        }

        public static bool IsDragFilesEnabled
        {
            get
            {
                return _isDragFilesEnabled;
            }
            set
            {
                if (_isDragFilesEnabled == value)
                    return;

                _isDragFilesEnabled = value;
                // Any change asks every real file to refresh whether its video name can be edited.
                Instance.RefreshAllEnabledVideoName();
            }
        }

        /// <summary>
        /// Drops all blank rows, adds blanks until the list has _normalizedCountFiles - 1 rows,
        /// then always appends one more blank row. With 6 rows and 2 real files this gives 2 + 3 +
        /// 1 = 6 rows. With 8 real files it gives 8 + 1 = 9 rows.
        /// </summary>
        private void NormalizeFileList()
        {
            DateTime startTime = DateTime.Now;

            // True whenever at least one blank row exists, because only blank rows make the real
            // count smaller than the total.
            if (GetCountFiles() < _fileForConvertCollection.Count)
            {
                // Blank rows are collected first, because removing items from an
                // ObservableCollection while enumerating it throws InvalidOperationException.
                List<FileForConvert> emptyFiles = new List<FileForConvert>();

                foreach (FileForConvert file in _fileForConvertCollection)
                {
                    if (file.IsEmpty)
                    {
                        emptyFiles.Add(file);
                    }
                }

                foreach (FileForConvert file in emptyFiles)
                {
                    _fileForConvertCollection.Remove(file);
                }

            }

            if (_fileForConvertCollection.Count < (_normalizedCountFiles - 1))
            {
                while (_fileForConvertCollection.Count < (_normalizedCountFiles - 1))
                {
                    _fileForConvertCollection.Add(new FileForConvert());
                }
            }
            // This final blank row is appended even when no padding was added. It carries the
            // clear button only outside conversion mode.
            var lastRow = new FileForConvert();
            if (!_isConvertedMode)
                lastRow.IsContentClearButton = true;
            _fileForConvertCollection.Add(lastRow);

      
            var elapsed = DateTime.Now.Subtract(startTime);
            Logger.Instance.WriteInfo("FilesController.NormalizeFileList()", "Normalization finished in " + elapsed.Milliseconds + " ms.");
        }

        /// <summary>
        /// Counts real files only. StartConvert does nothing when the result is 0.
        /// </summary>
        public int GetCountFiles()
        {
            int result = 0;

            foreach (FileForConvert file in _fileForConvertCollection)
                if (!file.IsEmpty)
                    result++;

            return result;
        }

        /// <summary>
        /// Leaves only fresh padding rows, so the list is never shown without rows.
        /// </summary>
        public void ClearCollection()
        {
            _fileForConvertCollection.Clear();
            NormalizeFileList();
        }

        public void Refresh()
        {
            NormalizeFileList();
        }

        /// <summary>
        /// With removeOpenedFile set, the list is cleared before the dialog opens and renderer
        /// tasks are cleared afterwards. The list itself is filled by FilesInput_OnProcessedFile.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        internal static void AddFilesByDialog(bool removeOpenedFile)
        {
            try
            {
                if (removeOpenedFile)
                    Instance.ClearCollection();

                FilesInput.AddFilesByDialog();

                //тут удаляем предыдущие задания, которые сформировались при ресайзе видеопотока для 
                //отображения
                if (removeOpenedFile)
                    VideoRenderer.Instance.ClearTask();
                
            }
            catch (Exception e)
            {
                Logger.Instance.WriteError("AddFilesByDialog()", "Error while forming file list: ", e);
            }       
        }

        internal static void AddFiles(bool removeOpenedFile, string[] fileNames)
        {
            try
            {
                if (removeOpenedFile)
                    Instance.ClearCollection();
                // CreateSplitFile reads row 0 straight after this call returns and expects the
                // newly added file to be there.
                FilesInput.AddFiles(fileNames);

                //тут удаляем предыдущие задания, которые сформировались при ресайзе видеопотока для 
                //отображения
                if (removeOpenedFile)
                    VideoRenderer.Instance.ClearTask();
            }
            catch (Exception e)
            {
                Logger.Instance.WriteError("AddFiles()", "Error while forming file list: ", e);
            }
        }

        /// <summary>
        /// исполнение глобальной задачи - запуск конвертирования выбранных файлов
        /// </summary>
        internal void StartConvert(bool skipSplitFileAdd)
        {
            Logger.Instance.WriteInfo("FilesController.StartConvert()", "Starting file conversion");

            //если файлов нет 
            if (GetCountFiles() == 0)
                return;
            // The mode is set after the empty check, so it is on only when there are files to
            // convert.
            _isConvertedMode = true;

            //могли остаться таски после реайза, их чистим
            VideoRenderer.Instance.ClearTask();

            if (DeviceManager.Instance.IsSelectedDeviceYoutube) //если мы делаем конвертацию в ютуб, дополнительные файлы нафиг не нужны
                VideoRenderer.Instance.IsNeedJoinFiles = false;
      
            //Мы отсылаем заявку на конвертацию только тех файлов которые не были сконвертированы до этого и к которым не закрепилась ошибка.
            foreach (FileForConvert file in FileForConvertCollection)
            {
                // Converted, failed and blank rows are skipped, so starting again resubmits only
                // the rest. A file without FileInfo is marked as started but gets no renderer
                // task.
                if (!file.IsConverted && !file.IsEmpty && !file.IsErrorConverted)
                {
                    file.IsConvertProcessStarted = true;
                    if (!_fileForConvertCollection.Contains(file))
                        _fileForConvertCollection.Add(file);

                    if (file.FileInfo != null)
                         VideoRenderer.Instance.AddTask(file);
                }
            }

            // When the renderer joins files and skipSplitFileAdd is false, the durations of all
            // rows are added up and the list is replaced by one joined entry that carries the
            // total.
            if (VideoRenderer.Instance.IsNeedJoinFiles & !skipSplitFileAdd)
            {
               
                long duration = _fileForConvertCollection.Sum(x => x.Duration);
                CreateSplitFile(duration);
            }
            // Normalizing before the renderer starts removes the clear button from the trailing
            // row for the whole run.
            NormalizeFileList();
            VideoRenderer.Instance.StartConvert();

            Logger.Instance.WriteInfo("FilesController.StartConvert()", "File conversion started");
        }

        internal void StartConvert()
        {
            StartConvert(false);
        }

        /// <summary>
        /// Remembers row 0, clears the list and re-adds that file's path, then copies the audio and
        /// video formats and the name onto the new row 0. That row also gets the total duration, a
        /// visible split marker and its converting flags. Row 0 must be a real file with FileInfo,
        /// because its FullName is read.
        /// </summary>
        private static FileForConvert CreateSplitFile(long duration)
        {
            Instance.Joined();
            FileForConvert source = Instance.FileForConvertCollection[0];
            Instance.ClearCollection();
            AddFiles(false, new string[] { source.FileInfo.FullName });
            FileForConvert result = Instance.FileForConvertCollection[0];
            result.FormatAudio = source.FormatAudio;
            result.FormatVideo = source.FormatVideo;
            result.NameVideo = source.NameVideo;
            result.Duration = duration;
            result.SplitVisibility = Visibility.Visible;
            result.IsConvertProcessStarted = true;
            result.IsConverting = true;
            return result;
        }

        /// <summary>
        /// A null file is ignored. A file that is not in the list still triggers normalization.
        /// </summary>
        internal void RemoveFile(FileForConvert file)
        {
            if (file == null)
                return;

            if (_fileForConvertCollection.Contains(file))
                _fileForConvertCollection.Remove(file);

            NormalizeFileList();
        }

        internal void InsertFile(FileForConvert file, FileForConvert beforeItem)
        {
            // A null or blank target appends the file after the padding. Normalization then strips
            // the blanks, so the file ends up right after the real files. Otherwise the file goes
            // just before beforeItem.
            if (beforeItem == null || !beforeItem.IsNotEmpty)
                _fileForConvertCollection.Add(file);
            else
                _fileForConvertCollection.Insert(_fileForConvertCollection.IndexOf(beforeItem), file);
            NormalizeFileList();
        }

        internal void ConvertStop()
        {
            Logger.Instance.WriteInfo("FilesController.ConvertStop()", "Stopping file conversion");
            _isConvertedMode = false;
            VideoRenderer.Instance.ConvertStop();

            // The renderer is stopped first. Then unfinished files lose their progress and flags,
            // and converted files keep IsConverted and only lose the started flag.
            CleanNotConvertedFiles();
            SetNoConversionMode();
            NormalizeFileList();
        }

        private void SetNoConversionMode()
        {
            foreach (FileForConvert file in FileForConvertCollection)
                if (!file.IsEmpty)
					file.IsConvertProcessStarted = false;
        }

        private void CleanNotConvertedFiles()
        {
            foreach (FileForConvert file in FileForConvertCollection)
                if (!file.IsEmpty && !file.IsConverted)
                {
                    file.IsConverting = false;
					file.IsConvertProcessStarted = false;
					file.PercentConverted = 0;
                }
        }
              
        /// <summary>
        /// Pause and continue only forward to VideoRenderer and leave the list and the mode
        /// unchanged.
        /// </summary>
        internal void ConvertPause()
        {
            VideoRenderer.Instance.ConvertPause();
        }

        internal void ConvertContinue()
        {
            VideoRenderer.Instance.ConvertContinue();
        }

        /// <summary>
        /// Unlike ConvertStop, this also clears IsConverted and errors, so every real file becomes
        /// eligible for StartConvert again. VideoRenderer is not called.
        /// </summary>
        internal void ResetConvert()
        { 
            _isConvertedMode = false;
            foreach (FileForConvert file in _fileForConvertCollection.Where(x => x.IsNotEmpty))
            {
                file.IsConverted = false;
                file.IsConverting = false;
				file.IsConvertProcessStarted = false;
                file.CleanError();
            }
            Refresh();
        }

        internal void Joined()
        {
            if (OnJoined != null)
                OnJoined(this, null);
        }

        internal void ConvertCompleted()
        {
            if (EndConverted != null)
                EndConverted(this,new ConvertedEventArgs(true));
        }

        /// <summary>
        /// Passes the output paths of real files that have a result, so files that are not yet
        /// converted are left out.
        /// </summary>
        internal void OpenResultFolder()
        {
            ShowSelectedInExplorer.FilesOrFolders(
                    _fileForConvertCollection.Where(x => x.IsNotEmpty && x.FileInfoResultConvert != null).Select(x => x.FileInfoResultConvert.FullName)
                );
        }

        internal void RefreshAllEnabledVideoName()
        {
            foreach (FileForConvert file in _fileForConvertCollection)
            {
                if (!file.IsEmpty)
                {
                    file.RefreshEnabledChahgeVideoName();
                }
            }
        }

        /// <summary>
        /// Converterstatus
        /// </summary>
        public bool IsConverting
        {
            // True only while some row is marked as started and at least one real file is not yet
            // converted. Once every real file is converted, it reports false even if started flags
            // remain.
            get 
            {
                if ((_fileForConvertCollection != null)
                    && (_fileForConvertCollection.Count > 0)
                    && (_fileForConvertCollection.Any(x => x.IsConvertProcessStarted))
                    && (_fileForConvertCollection.Any(x => !x.IsEmpty && !x.IsConverted)))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
