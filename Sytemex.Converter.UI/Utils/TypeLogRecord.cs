/*
 * Severity of a log record: information, warning or error.
 */
namespace Sytemex.Converter.UI.Utils
{
    public enum TypeLogRecord
    {
        Info,
        Warning,
        Error
    }
}
