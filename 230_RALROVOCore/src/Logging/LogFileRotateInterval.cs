/*
 * Lists the periods at which a log file can be rotated, including none.
 */
namespace RALROVO.Core.Logging
{
    public enum LogFileRotateInterval
    {
        none, minute, hour, day, week, month, year
    }


}
