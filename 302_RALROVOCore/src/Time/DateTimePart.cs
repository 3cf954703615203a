/*
 * Lists date and time units from years down to milliseconds, numbered 0 to 6.
 */
namespace RALROVO.Core.Time;

public enum DateTimePart
{
    Years,
    Months,
    Days,
    Hours,
    Minutes,
    Seconds,
    Milliseconds
}
