/*
 * Provides one process-wide logger that appends records to a single text file. The instance is
 * built through a nested holder class, apart from Logger's own static initialization. Its folder
 * comes from AppVM, or from the temp folder if that lookup throws. Each Write overload builds a
 * LoggedRecord stamped with local time and hands it to the writer under one lock. Dispose takes
 * the same lock, so it waits for any write that is running.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Sytemex.Converter.ConversionCore;
using Sytemex.Converter.UI.ViewModel;

namespace Sytemex.Converter.UI.Utils
{
    /// <summary>
    /// Application log: every record goes through one LogWriterToTextFile into the log folder.
    /// </summary>
    public sealed class Logger : ILogger, IDisposable
    {
        private const string LogFileName = "LogSytemexConverter.log";

        /// <summary>
        /// Serializes every write and the final Dispose on the one shared writer.
        /// </summary>
        private readonly object _lock = new object();
        private readonly LogWriterToTextFile _writer;

        /// <summary>
        /// Holds the instance apart, so building a logger on another folder does not touch AppVM.
        /// </summary>
        private static class InstanceHolder
        {
            internal static readonly Logger Instance = new Logger(GetLogFolder());
        }

        /// <summary>
        /// The temp folder takes the log when the log folder cannot be had.
        /// </summary>
        private static string GetLogFolder()
        {
            try
            {
                return GetAppLogFolder();
            }
            catch (Exception)
            {
                return Path.GetTempPath();
            }
        }

        /// <summary>
        /// Kept out of line so that a failure to load or initialize AppVM is raised at this call,
        /// inside GetLogFolder's try, rather than while GetLogFolder itself is being compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetAppLogFolder()
        {
            return AppVM.GetFolderForSaveLog();
        }

        private Logger(string logFolder)
        {
            // The folder ends with a separator, so plain concatenation gives the path.
            _writer = new LogWriterToTextFile(logFolder + LogFileName, true);
        }

        public static Logger Instance
        {
            get { return InstanceHolder.Instance; }
        }

        private void Write(TypeLogRecord type, string procedureName, string text, Exception exception)
        {
            lock (_lock)
            {
                // DateTime.Now is read inside the lock, so the timestamps in the file follow the
                // order in which records are written.
                _writer.WriteLog(new LoggedRecord(type, DateTime.Now, procedureName, text, exception));
            }
        }

        public void WriteInfo(string text)
        {
            Write(TypeLogRecord.Info, string.Empty, text, null);
        }

        /// <summary>
        /// Parameters are formatted with the invariant culture, so numbers look the same on every
        /// machine; a placeholder such as {2} with only two parameters throws FormatException here,
        /// before the lock is taken.
        /// </summary>
        public void WriteInfo(string text, params object[] parameters)
        {
            Write(TypeLogRecord.Info, string.Empty, string.Format(CultureInfo.InvariantCulture, text, parameters), null);
        }

        public void WriteInfo(string procedureName, string text)
        {
            Write(TypeLogRecord.Info, procedureName, text, null);
        }

        public void WriteInfo(string procedureName, string text, params object[] parameters)
        {
            Write(TypeLogRecord.Info, procedureName, string.Format(CultureInfo.InvariantCulture, text, parameters), null);
        }

        public void WriteWarning(string procedureName, string text)
        {
            Write(TypeLogRecord.Warning, procedureName, text, null);
        }

        public void WriteError(string procedureName, string text)
        {
            Write(TypeLogRecord.Error, procedureName, text, null);
        }

        public void WriteError(string procedureName, string text, Exception exception)
        {
            Write(TypeLogRecord.Error, procedureName, text, exception);
        }

        /// <summary>
        /// Taking the lock makes Dispose wait until a write running on another thread has finished.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _writer.Dispose();
            }
        }
    }
}
