/*
 * Holds one log entry: its time, procedure name, message and record type, plus an optional
 * exception wrapped in a LoggedExeption.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace Sytemex.Converter.UI.Utils
{
    public class LoggedRecord
    {
        public DateTime DateLog { get; set; }
        public string ProcedureName { get; set; }
        public string Message { get; set; }
        public TypeLogRecord Type { get; set; }
        public LoggedExeption Exeption { get; set; }

        /// <summary>
        /// Null leaves Exeption unchanged, so an existing value is never cleared.
        /// </summary>
        public void SetLoggedExeption(Exception ex)
        {
            if(ex != null)
                this.Exeption = new LoggedExeption(ex);
        }

        public LoggedRecord(TypeLogRecord typeLog, DateTime dateLog, string procedureName, string text)
        {
            this.DateLog = dateLog;
            this.Message = text;
            this.Type = typeLog;
            this.ProcedureName = procedureName;
        }

        /// <summary>
        /// Chains to the four-argument constructor first, then wraps the exception only when one is
        /// given; without one, Exeption stays null.
        /// </summary>
        public LoggedRecord(TypeLogRecord typeLog, DateTime dateLog, string procedureName, string text, Exception exception)
            : this (typeLog, dateLog, procedureName, text )
        {
            if(exception != null)
                this.SetLoggedExeption(exception);
        }
    }
}
