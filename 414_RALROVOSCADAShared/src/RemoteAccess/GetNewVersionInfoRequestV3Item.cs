namespace RALROVO.SCADA.Shared.RemoteAccess
{
    using RALROVO.Core2.Rest.RemoteData;

    using System;

    /// <summary>
    /// Item request for remote action getNewVersionInfo.
    /// </summary>
    public class GetNewVersionInfoRequestV3Item : GetNewVersionInfoItemBase
    {
        /// <summary>
        /// Version to be checked. Omit or sets to null to get the most recent version.
        /// </summary>
        public string Version;

        /// <summary>
        /// The chart (its id and the integrity code the client holds) whose chart info is asked
        /// for; the charts item type.
        /// </summary>
        public GetNewVersionInfoChartRef ProjectChartInfo;

        /// <summary>
        /// The chart whose template is asked for; the chartData item type.
        /// </summary>
        public GetNewVersionInfoChartRef ProjectChartItem;

        /// <summary>
        /// The version as ticks; null when it is missing or not a number.
        /// </summary>
        public long? DateVersionAsTicks
        {
            get
            {
                long ticks;
                return long.TryParse(Version, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out ticks) ? ticks : (long?)null;
            }
        }

        /// <summary>
        /// Checks the date to version and returns true if version is less than the date provided (version is older).
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="throwExceptionIfVersionIsNotTicks">if set to <c>true</c> [throw exception if the version is not ticks (null is allowed)].</param>
        /// <returns>True if the version is older than the date provided.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">version is out of range</exception>
        public bool CheckDateToVersionAsTicks(DateTime date, bool throwExceptionIfVersionIsNotTicks = false)
        {
            // A null or empty Version stays 0, so any date counts as newer, which is how "most
            // recent" is asked for.
            long version = 0;
            // Text that does not parse leaves version at 0 and only throws when the flag is set;
            // with the flag unset, unparsable text behaves like a missing version.
            if (!string.IsNullOrEmpty(Version) && !long.TryParse(Version, out version) && throwExceptionIfVersionIsNotTicks)
            {
                throw new ArgumentOutOfRangeException("version is out of range");
            }

            // Version is compared as DateTime ticks; "637000000000000000" is older than any date
            // whose Ticks value is larger.
            return date.Ticks > version;
        }
    }

    /// <summary>
    /// A chart named in a version request item: its id and, for chart info, the integrity code
    /// (the charts version) the client holds.
    /// </summary>
    public class GetNewVersionInfoChartRef
    {
        public Guid ChartId;

        public string IntegrityCode;
    }
}
