/*
 * Lets a checkpoint be logged on a TimeMeasure that may be null by forwarding it to LogInternal.
 */
namespace RALROVO.Core.Logging
{
    public static class TimeMeasureExtensions
    {
        public static void Log(this TimeMeasure tm, string checkpoint)
        {
            if (null != tm)
            {
                tm.LogInternal(checkpoint, false);
            }
        }
    }
}
