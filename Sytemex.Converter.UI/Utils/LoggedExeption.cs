/*
 * Captures an exception's full type name, message and stack trace as strings in the constructor.
 * Only the direct inner exception is kept, as its type and message on one line; deeper inner
 * exceptions are dropped.
 */
using System;

namespace Sytemex.Converter.UI.Utils
{
    /// <summary>
    /// Snapshot of an exception as the log writer prints it.
    /// </summary>
    public class LoggedExeption
    {
        public string ExepType { get; private set; }
        public string Message { get; private set; }
        public string StackTrace { get; private set; }
        public string InnerExeption { get; private set; }

        public LoggedExeption(Exception ex)
        {
            this.ExepType = ex.GetType().FullName;
            this.Message = ex.Message;
            this.StackTrace = ex.StackTrace;
            // With no inner exception this is an empty string, not null.
            this.InnerExeption = ex.InnerException != null
                ? ex.InnerException.GetType().FullName + " - " + ex.InnerException.Message
                : string.Empty;
        }
    }
}
