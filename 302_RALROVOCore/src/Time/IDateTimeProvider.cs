using System;

namespace RALROVO.Core.Time
{
    /// <summary>
    /// This interface abstract the access to DateTimeUtc getter.
    /// Why?
    /// The RALROVO Core library is used in projects with different providers for DateTimeUtc.
    ///  - in one project the actual time is obtained through an NTP server.
    ///  - in another project the actual time is obtained through an optical unit.
    ///  - also to DateTimeUtc provider is added the virtual time for testing purposses.
    /// </summary>
    public interface IDateTimeProvider
    {
        /// <summary>
        /// The actual UTC time.
        /// </summary>
        DateTime UtcNow { get; }
    }
}
