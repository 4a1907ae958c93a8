/*
 * Defines logging levels as powers of two, each using a separate bit.
 */
namespace Mivavia.Logging
{
    public enum LoggingLevel : ushort
    {
        Error = 1,
        Warning = 2,
        Info = 4,
        Debug1 = 8,
        Debug2 = 16,
        Debug3 = 32
    }
}
