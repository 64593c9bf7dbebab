/*
 * Appends log records to a text file, which it opens on the first write and closes on Dispose.
 * WriteLog picks a prefix from the record type and hands the record to WriteMessageToTextFile,
 * which writes the time, procedure name, message and any exception details. Opening writes a start
 * banner and closing writes a closing banner, so each session is framed in the file. Errors while
 * opening or writing go to the console instead of being thrown.
 */
using System;
using System.IO;

namespace Sytemex.Converter.UI.Utils
{
    internal class LogWriterToTextFile : IDisposable
    {
        public LogWriterToTextFile(string strFilePath, bool isWriteDateTime)
        {
            _isWriteDateTime = isWriteDateTime;
            _strFilePath = strFilePath;
        }

        /// <summary>
        /// The three type prefixes are each ten characters wide, so the timestamps line up;
        /// _prefixLog marks a record whose type matched none of them.
        /// </summary>
        private readonly static string _prefixError = "ERROR >>> ";
        private readonly static string _prefixWarning = "warning > ";
        private readonly static string _prefixInfo = "          ";
        private readonly static string _prefixLog = "E R R O R - LOG TYPE ERROR ";

        private StreamWriter _writerTextFile;
        /// <summary>
        /// The first read tries to open the file. The flag is set even if that failed, so later
        /// reads return null without retrying and messages are dropped.
        /// </summary>
        private StreamWriter WriterTextFile
        {
            get
            {
                if (! _isLoadWriterTextFile)
                {
                    OpenWriterTextFile();
                    _isLoadWriterTextFile = true;
                }

                return _writerTextFile;
            }
        }
        private bool _isLoadWriterTextFile;

        private FileStream _textFileStream = null;
        private bool _isWriteDateTime = false;
        private string _strFilePath = "LogSytemexConverter.log";
        private bool _writeProcedureName = true;

        void WriteMessageToTextFile(LoggedRecord log, string prefix)
        {
            if (WriterTextFile == null)
                return;

            if (log != null)
            {
                WriterTextFile.Write(prefix);

                // The milliseconds are zero-padded to three digits by hand: 7 becomes .007, 45
                // becomes .045 and 123 stays .123. Without the flag, only the long time string is
                // written, with no date.
                if (_isWriteDateTime)
                {
                    if (log.DateLog.Millisecond >= 100)
                        WriterTextFile.Write(log.DateLog + "." + log.DateLog.Millisecond);
                    else if (log.DateLog.Millisecond < 10)
                        WriterTextFile.Write(log.DateLog + ".00" + log.DateLog.Millisecond);
                    else
                        WriterTextFile.Write(log.DateLog + ".0" + log.DateLog.Millisecond);
                }
                else
                    WriterTextFile.Write(log.DateLog.ToLongTimeString());

                WriterTextFile.Write(" - ");

                if (_writeProcedureName)
                {
                    WriterTextFile.Write(log.ProcedureName);
                    WriterTextFile.Write(": ");
                }

                WriterTextFile.WriteLine(log.Message);
                
                if(log.Exeption != null)
                {
                    WriterTextFile.WriteLine("Exception: " + log.Exeption.ExepType + " - " + log.Exeption.Message);
                    WriterTextFile.WriteLine("StackTrace: " + log.Exeption.StackTrace);
                    WriterTextFile.WriteLine("InnerExeption: " + log.Exeption.InnerExeption);
                }
                
                // A message that spans several lines gets an empty line after it to set it apart
                // from the next record. A null Message throws here, and WriteLog catches that.
                if (log.Message.IndexOf(System.Environment.NewLine, StringComparison.OrdinalIgnoreCase) > -1)
                    WriterTextFile.WriteLine();
            }
            else
            {
                WriterTextFile.WriteLine("E R R O R  -->> Got log without content");
            }
        }

        void OpenWriterTextFile()
        {
            try
            {
                FileMode mode;

                // An existing log is appended to rather than overwritten, and FileShare.ReadWrite
                // lets other processes open the file while it is held.
                if (! File.Exists(_strFilePath))
                    mode = FileMode.Create;
                else
                    mode = FileMode.Append;

                _textFileStream = File.Open(_strFilePath, mode, FileAccess.Write, FileShare.ReadWrite);
                _writerTextFile = new StreamWriter(_textFileStream);
                // Each write reaches the file at once, even if Close never runs.
                _writerTextFile.AutoFlush = true;

                _writerTextFile.WriteLine();
                _writerTextFile.WriteLine("******************************************************");
                _writerTextFile.WriteLine("          Log start - " + System.DateTime.Now);
                _writerTextFile.WriteLine("******************************************************");
            }
            catch (System.Exception e)
            {
                // On failure _writerTextFile stays null, which WriteMessageToTextFile treats as a
                // signal to skip writing.
                System.Console.WriteLine("Error initializing logging system: " + e.Message);
            }
        }

        void Close()
        {
            // Nothing is written if the file was never opened. A closed StreamWriter reports a
            // null BaseStream, so a second call does nothing.
            if (_writerTextFile != null && _writerTextFile.BaseStream != null)
            {
                _writerTextFile.WriteLine("******************************************************");
                _writerTextFile.WriteLine("          Closing - " + System.DateTime.Now);
                _writerTextFile.WriteLine("******************************************************");
                _writerTextFile.WriteLine();
                _writerTextFile.WriteLine();

                _writerTextFile.Flush();
                _writerTextFile.Close();
                _textFileStream.Close();
            }
        }

        #region Public Methods
        //--------------------------------------------------------------------------------------
        public void WriteLog(LoggedRecord log)
        {
            // Null is rejected before the try block, so it is the only error that reaches the
            // caller.
            if (log == null)
                throw new ArgumentNullException("log");

            try
            {
                String prefix = _prefixLog;
                switch (log.Type)
                {
                    case TypeLogRecord.Error:
                        prefix = _prefixError;
                        break;
                    case TypeLogRecord.Warning:
                        prefix = _prefixWarning;
                        break;
                    case TypeLogRecord.Info:
                        prefix = _prefixInfo;
                        break;
                }

                WriteMessageToTextFile(log, prefix);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Error writing log item: " + e.Message);
            }
        }
        #endregion // Public Methods


        #region IDisposable Methods
        //--------------------------------------------------------------------------------------
        public void Dispose() 
        { 
            Close();
        }
        #endregion // IDisposable Methods
    }
}
