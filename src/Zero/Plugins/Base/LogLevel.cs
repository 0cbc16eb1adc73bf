/*
 * Each level is its own bit, so levels can be combined with the | operator.
 */
namespace Zero.Plugins.Base
{
    [System.Flags]
    public enum LogLevel
    {
        INFO = 1 << 0,
        WARNING = 1 << 1,
        ERROR = 1 << 2,
        GM = 1 << 3,
        ERRPRC = 1 << 4,
        CODE_PROFILE = 1 << 5,
    }
}
