/*
 * Declares the logging sink CAVWrapper writes to: info overloads with optional procedure name and
 * format parameters, plus warnings and errors.
 */
using System;

namespace Sytemex.Converter.ConversionCore
{
    public interface ILogger
    {
        void WriteInfo(string text);

        void WriteInfo(string text, params object[] parameters);

        void WriteInfo(string procedureName, string text);

        void WriteInfo(string procedureName, string text, params object[] parameters);

        void WriteWarning(string procedureName, string text);

        void WriteError(string procedureName, string text);

        void WriteError(string procedureName, string text, Exception exception);
    }
}
