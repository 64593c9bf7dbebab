/*
 * Converts queued files one at a time through the single converter from CAVWrapper. AddTask stores
 * files under keys 0, 1, 2 and so on, but only the current file is registered with the converter:
 * the first when it is added, and each later one after the one before it finishes. The converter's
 * terminate callback hands the result to the current file's ConversionTaskManager, which either
 * has the same file run again or lets the queue move on. When the counter reaches the queue size,
 * the manager decides whether the run ends or FilesController starts another. Probe reads load a
 * file, read it and close it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using CAVEditLib;
using Sytemex.Converter.ConversionCore;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.Model
{
    public sealed class VideoRenderer : IDisposable
    {
        private static VideoRenderer _object;
        /// <summary>
        /// Created on first access, so CAVWrapper initialization in the constructor happens on the
        /// first use of Instance.
        /// </summary>
        public static VideoRenderer Instance
        {
            get
            {
                if (_object == null) _object = new VideoRenderer();
                return _object;
            }
        }

        private ICAVConverter _converter;
        /// <summary>
        /// Counts files finished in the current run and is also the key of the file converting now;
        /// with three files it is 0, 1, 2 while they convert and 3 once all are done.
        /// </summary>
        private Int32 _tasksFinished = 0;
        /// <summary>
        /// Set when a run starts and cleared by the terminate callback or ClearTask, so
        /// StartConvert cannot launch a second run meanwhile.
        /// </summary>
        private Boolean _isConvertingFiles = false;
        /// <summary>
        /// Each key is the queue size at the time of adding, so keys run from 0 to n-1 in the order
        /// files were added and line up with _tasksFinished.
        /// </summary>
        private Dictionary<Int32, FileForConvert> _dicFiles = new Dictionary<Int32, FileForConvert>();
        /// <summary>
        /// Manager of the file now being converted, replaced by InitConversionTask for each file;
        /// the callbacks and FinishConversion use it.
        /// </summary>
        private ConversionTaskManager _taskManager;
        private OutputVideoOptions _optionForm = null;

        private VideoRenderer()
        {
            CAVWrapper.Initialize();
            _converter = CAVWrapper.Converter;

            _optionForm = new OutputVideoOptions();
            _optionForm.SetConverter(_converter);

            // Without a converter no callbacks are attached, and the methods that check _converter
            // return early.
            if (_converter != null)
            {
                CAVWrapper.OnProgressInfo += OnProgressInfo;
                CAVWrapper.OnTerminateInfo += OnTerminateInfo;
            }
        }

        /// <summary>
        /// Static and shared by the whole run; ClearTask resets it to null.
        /// </summary>
        static internal FrameSize RecomendedFrameSize { get; set; }
        public String OutputDirectory { get; set; }
        public Boolean IsNeedJoinFiles { get; set; }

        public void AddTask(FileForConvert file)
        {
            // Only the first queued file is registered with the converter here; the rest wait
            // until StartNextConversion reaches their key.
            _dicFiles.Add(_dicFiles.Count, file);
            if (_dicFiles.Count == 1) InitConversionTask(file);
        }

        /// <summary>
        /// Fills in the file's metadata and snapshots from a probe load without queuing the file.
        /// Snapshot failures are caught on their own, so metadata already read is kept, and once
        /// the load succeeds the probe is closed in the finally block.
        /// </summary>
        public void ReadFileDataInputOption(FileForConvert file)
        {
            if (file == null || file.FileInfo == null) return;

            Logger.Instance.WriteInfo("ReadFileDataInputOption()", "Reading data from file \"" + file.FileInfo.FullName + "\"");

            if (_converter == null) return;

            if (!_converter.AVPrope.LoadFile(file.FileInfo.FullName, ""))
            {
                Logger.Instance.WriteError("ViderRender.ReadFileDataInputOption()",
                                           "Error loading file: " + file.FileInfo.FullName +
                                           Environment.NewLine + "***File load error: " +
                                           _converter.AVPrope.LastErrMsg);
            }
            else
            {
                try
                {
                    // Resets the option form's input options before the new file's values are
                    // read.
                    _optionForm.InitInputOptions();
                    ReadInputFileData(file);
                    try
                    {
                        Logger.Instance.WriteInfo("ReadFileDataInputOption()", "Reading snapshots from file \"" + file.FileInfo.Name + "\"");
                        VideoImagesExtractor.SetFileImages(_converter, file);
                    }
                    catch (Exception err)
                    {
                        Logger.Instance.WriteError("ViderRender.ReadFileDataInputOption()", "Error getting images from file", err);
                    }
                }
                catch (Exception err)
                {
                    Logger.Instance.WriteError("ViderRender.ReadFileDataInputOption()",
                                               "Error while initializing file for conversion and adding it to conversion list", err);
                }
                finally
                {
                    _converter.AVPrope.CloseFile();
                }
                Logger.Instance.WriteInfo("ReadFileDataInputOption()", "Finished reading file data\"" + file.FileInfo.Name + "\"");
            }
        }


        internal void ClearTask()
        {
            if (_converter == null) return;
            try
            {
                RecomendedFrameSize = null;
                // The converter is stopped before its tasks are cleared, and the counter and flag
                // are reset so the next run starts again from key 0.
                _converter.Stop(true);
                _converter.ClearTasks();
                _dicFiles.Clear();
                _tasksFinished = 0;
                _isConvertingFiles = false;
                Logger.Instance.WriteInfo("ViderRender.ClearTask()", "Conversion list cleared");
            }
            catch (Exception err)
            {
                Logger.Instance.WriteError("ViderRender.RemoveFileToConvert()", "Error clearing conversion list", err);
            }
        }

        internal void StartConvert()
        {
            if (_converter == null) return;
            if (_dicFiles.Count == 0) return;
            if (_isConvertingFiles) return;
            // Nothing starts when every queued file has failed, for example 2 failed out of 2;
            // with 1 failed out of 2 the run goes ahead.
            if (_dicFiles.Values.Count(x => x.IsErrorConverted) == _dicFiles.Values.Count()) return;

            CAVWrapper.StartConvert();
            _isConvertingFiles = true;
            Logger.Instance.WriteInfo("ViderRender.StartConvert()", "Conversion process started");
        }

        internal void ConvertStop()
        {
            Logger.Instance.WriteInfo("VideoRenderer.ConvertStop()", "Stopping converter");
            CAVWrapper.StopConvert(); 
            // When files are joined, only the first entry in the collection carries the split
            // indicator: stop and pause hide it, and resume shows it again.
            if(IsNeedJoinFiles) FilesController.Instance.FileForConvertCollection[0].SplitVisibility = Visibility.Hidden;
            // Task manager state is reset before ClearTask empties the queue, while _taskManager
            // still refers to the current file's manager; there is none when no file was loaded.
            if (_taskManager != null)
            {
                _taskManager.ResetState();
                _taskManager.ResetConverter(_converter);
            }
            ClearTask();
        }

        internal void RestoreFiles()
        {
            // Rebuilds the visible collection from every queued file, including files already
            // converted or failed.
            FilesController.Instance.ClearCollection();
            foreach (var fileInfo in _dicFiles.Values) FilesController.Instance.FileForConvertCollection.Add(fileInfo);
        }

        internal void ConvertPause()
        {
            _converter.Pause();
            if(IsNeedJoinFiles) FilesController.Instance.FileForConvertCollection[0].SplitVisibility = Visibility.Hidden;
        }

        internal void ConvertContinue()
        {
            _converter.Resume();
            if (IsNeedJoinFiles) FilesController.Instance.FileForConvertCollection[0].SplitVisibility = Visibility.Visible;
        }



        private void AddTask(ICInputOptions inputOptions, ICOutputOptions outputOptions,
                             FileForConvert fileForConvert)
        {
            Int32 index = 0;

            if (_converter == null || inputOptions == null || outputOptions == null) return;

            // The output name is normalized to Unicode form C, every literal "N/A" is removed from
            // the whole path, and a non-empty extension is lowered, so "Clip N/A.MP4" becomes
            // "Clip .mp4".
            outputOptions.FileName = outputOptions.FileName.Normalize();
            outputOptions.FileName = outputOptions.FileName.Replace("N/A", "");
            String extension = Path.GetExtension(outputOptions.FileName);
            if (!String.IsNullOrEmpty(extension))
                outputOptions.FileName = Path.ChangeExtension(outputOptions.FileName, extension.ToLowerInvariant());

            // A negative index means the converter rejected the task; the file gets the
            // converter's error text and keeps the result path it already had.
            index = _converter.AddTask(inputOptions.FileName, outputOptions.FileName);
            if (index < 0)
            {
                Logger.Instance.WriteError("VideoRender.AddFile()", "*** Add Task Failed: " + _converter.LastErrMsg);
                fileForConvert.SetError(_converter.LastErrMsg);
            }
            else
            {
                fileForConvert.FileInfoResultConvert = new FileInfo(outputOptions.FileName);
                Logger.Instance.WriteInfo("VideoRender.AddFile()", "*** File has been added to the convert list ");
            }
        }

        private void ReadInputFileData(FileForConvert fileForConvert)
        {
            fileForConvert.Duration = _converter.AVPrope.FileStreamInfo.Duration;

            fileForConvert.FormatVideo = _converter.AVPrope.FormatName.ToUpperInvariant();
            // "N/A" marks a file with no audio stream; otherwise the first three letters of the
            // codec name are taken in upper case, so "vorbis" gives "VOR", and a name shorter than
            // three letters throws into the caller's catch.
            if (_converter.AVPrope.FirstAudioStreamIndex < 0)
                fileForConvert.FormatAudio = "N/A";
            else
                fileForConvert.FormatAudio = _converter.AVPrope.FirstAudioStreamInfo.CodecName.Substring(0, 3).
                    ToUpperInvariant();

            fileForConvert.VideoOriginalHeight = _converter.AVPrope.FirstVideoStreamInfo.Height;
            fileForConvert.VideoOriginalWidth = _converter.AVPrope.FirstVideoStreamInfo.Width;

            // A file counts as having subtitles when the probe found any subtitle stream.
            fileForConvert.IsContentSubtitle = _converter.AVPrope.FirstSubtitleStreamIndex >= 0;
        }

        /// <summary>
        /// Loads the file in the probe, lets its ConversionTaskManager set input and output options
        /// on the converter, then registers one converter task. The result path is first taken from
        /// the converter's output name and may be replaced in AddTask; the probe is closed whether
        /// or not setup throws.
        /// </summary>
        private void InitConversionTask(FileForConvert file)
        {
            Logger.Instance.WriteInfo("AddTask", "Adding conversion task for file: \"" + file.FileInfo.FullName + "\"");
            if (_converter == null) return;

            if (file.FileInfo == null)
            {
                Logger.Instance.WriteError("VideoRender.AddTask()", "Trying to add file with incorrect FileInfo");
                return;
            }

            if (!_converter.AVPrope.LoadFile(file.FileInfo.FullName, ""))
            {
                Logger.Instance.WriteError("VideoRender.AddTask()",
                                           "Error while reading file: " + file.FileInfo.FullName + Environment.NewLine +
                                           "***File load error: " + _converter.AVPrope.LastErrMsg);
            }
            else
            {
                try
                {
                    _taskManager = ConversionTaskManager.GetTaskManager(file);
                    _taskManager.SetFileForConvert(file);
                    _taskManager.SetInputFileName(_converter, _converter.AVPrope.FileName);
                    _taskManager.SetOutputOptions(_converter, _optionForm);
                    _converter.OutputOptions.SubtitleFile = file.SubtitleFile;
                    file.FileInfoResultConvert = String.IsNullOrEmpty(_converter.OutputOptions.FileName) ? null : new FileInfo(_converter.OutputOptions.FileName);

                    AddTask(_converter.InputOptions, _converter.OutputOptions, file);
                }
                catch (Exception err)
                {
                    Logger.Instance.WriteError("ViderRender.AddFileToConvert()",
                                               "Error while initializing conversion task", err);
                }
                finally
                {
                    _converter.AVPrope.CloseFile();
                }
                Logger.Instance.WriteInfo("AddTask", "Task added.");
            }
        }

        private void DoNextConversion()
        {
            // Counts the finished file; equality with the queue size means the last file is done,
            // otherwise the finished task is cleared from the converter before the next file is
            // registered.
            _tasksFinished++;
            if (_tasksFinished == _dicFiles.Count)
                FinishConversion();
            else
            {
                _converter.ClearTasks();
                StartNextConversion();
            }
        }

        private void FinishConversion()
        {
            CAVWrapper.StopTimer();
            Logger.Instance.WriteInfo("ViderRender.OnConvertCompleted()", "Conversion successful.");
            // False means the manager wants another run, so the queue is started again through
            // FilesController, in join mode when files are being joined.
            if (_taskManager.OnAllCompleted())
            {
                _taskManager.ResetState();
                _taskManager.ResetConverter(_converter);
                FilesController.Instance.ConvertCompleted();
                IsNeedJoinFiles = false;
            }
            else
            {
                if (IsNeedJoinFiles) FilesController.Instance.StartConvert(true);
                else FilesController.Instance.StartConvert();
            }
        }

        /// <summary>
        /// Runs the same file again: _tasksFinished is unchanged, so StartNextConversion loads the
        /// current key once more.
        /// </summary>
        private void RestartConversion()
        {
            _converter.ClearTasks();
            StartNextConversion();
        }

        private void OnConvertCompleted()
        {
            // The counter moves on only after the manager reports the file complete; otherwise the
            // same file is converted again.
            if (_taskManager.IsConversionComplete)
            {
                _taskManager.SetTags();
                DoNextConversion();
            }
            else RestartConversion();
        }

        private void StartNextConversion()
        {
            // Guards against a key past the end of the queue; StartConvert then declines if a run
            // is still flagged.
            if (_tasksFinished < _dicFiles.Count)
            {
                InitConversionTask(_dicFiles[_tasksFinished]);
                StartConvert();
            }
        }

        private void OnProgressInfo(ICProgressInfo progressInfo)
        {
            _taskManager.OnProgressInfo(progressInfo);
        }

        private void OnTerminateInfo(ICTerminateInfo terminateInfo)
        {
            // A negative task index is ignored. The index is only checked for presence in the
            // queue; the file used is the current one at _tasksFinished, since tasks are cleared
            // before each next file is registered.
            Int32 taskIx = terminateInfo.TaskIndex;
            Boolean isException = terminateInfo.Exception;

            if (taskIx < 0) return;
            if (!_dicFiles.ContainsKey(taskIx))
            {
                Logger.Instance.WriteError("OnProgressInfo()", "Couldn't find conversion task on index basis");
                return;
            }

            FileForConvert fileForConvert = _dicFiles[_tasksFinished];
            // A file already marked converted is not handled twice, so a repeated callback neither
            // reports nor moves the queue on.
            if (fileForConvert.IsConverted) return;

            // Cleared before the next step runs, because StartConvert, reached from there for the
            // next file, would otherwise return at once.
            _isConvertingFiles = false;

            if (isException) _taskManager.OnCompletedError(terminateInfo.ExceptionMsg);
            else _taskManager.OnCompleted();

            OnConvertCompleted();
        }

        public void Dispose()
        {
            // Frees the resources CAVWrapper holds for the converter.
            CAVWrapper.FreeResources();
        }
    }
}
