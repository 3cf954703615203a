/*
 * Names the five crontab fields, from minute to day of week.
 */
using System;

namespace NCrontab {
    #region CrontabFieldKind Enum

    [Serializable]
    public enum CrontabFieldKind
    {
        Minute,
        Hour,
        Day,
        Month,
        DayOfWeek
    }
    #endregion
}
