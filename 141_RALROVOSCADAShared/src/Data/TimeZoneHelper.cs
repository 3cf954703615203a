using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Helper for reading and writing time zone in XML
    /// </summary>
    public struct TimeZoneHelper
    {

        /// <summary>
        /// The id and the zone are set together. A null id always goes with a null zone.
        /// </summary>
        private string m_TimeZoneId;
        private TimeZoneInfo m_TimeZoneInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public TimeZoneHelper(string timeZoneId)
        {
            // Resetting "this" first lets the property setter run on a struct before all its
            // fields are assigned. A null id leaves both fields null.
            this = new TimeZoneHelper();
            if (timeZoneId != null)
            {
                this.TimeZoneId = timeZoneId;
            }
        }

        /// <summary>
        /// Gets or sets TZ id
        /// </summary>
        public string TimeZoneId
        {
            get
            {
                return this.m_TimeZoneId;
            }
            set
            {
                if (value != null)
                {
                    // If the zone is not found, the helper is cleared and no exception is thrown.
                    // The conversions then pass times through unchanged except for their Kind.
                    try
                    {
                        this.m_TimeZoneInfo = TimeZoneHub.FindZone(value);
                        this.m_TimeZoneId = value; // set only, when no error
                    }
                    catch
                    {
                        this.m_TimeZoneId = null;
                        this.m_TimeZoneInfo = null;
                    }
                }
                else
                {
                    this.m_TimeZoneId = null;
                    this.m_TimeZoneInfo = null;
                }
            }
        }


        /// <summary>
        /// Converts utcTime to local time if possible, otherwise returns utcTime with modified kind set to unspecified.
        /// </summary>
        public DateTime GetLocalTimeFromUtcTime(DateTime utcTime)
        {
            if (this.m_TimeZoneInfo == null)
            {
                // With no zone, the clock value is kept as it is and only marked as Unspecified.
                return DateTime.SpecifyKind(utcTime, DateTimeKind.Unspecified);
            }

            if (utcTime.Kind != DateTimeKind.Utc)
            {
                // The value is relabelled as UTC, not converted. ConvertTimeFromUtc throws on a
                // time whose Kind is Local.
                utcTime = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            }

            return TimeZoneInfo.ConvertTimeFromUtc(utcTime, this.m_TimeZoneInfo);
        }


        /// <summary>
        /// Converts localTime to UTC if possible, otherwise returns localTime with modified kind set to UTC.
        /// </summary>
        public DateTime GetUtcTimeFromLocalTime(DateTime localTime)
        {
            if (this.m_TimeZoneInfo == null)
            {
                return DateTime.SpecifyKind(localTime, DateTimeKind.Utc);
            }

            if (localTime.Kind != DateTimeKind.Unspecified)
            {
                // The value is relabelled as Unspecified, not converted. ConvertTimeToUtc throws
                // when a Local or Utc time does not match the given zone.
                localTime = DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified);
            }

            return TimeZoneInfo.ConvertTimeToUtc(localTime, this.m_TimeZoneInfo);
        }


        /// <summary>
        /// Reads TimeZoneHelper from XML
        /// </summary>
        public static TimeZoneHelper ReadFrom(IReader reader, string defaultTimeZone)
        {
            return ReadFrom("http://schemas.example/scada/datapoints", reader, defaultTimeZone);
        }


        /// <summary>
        /// Reads TimeZoneHelper from XML
        /// </summary>
        public static TimeZoneHelper ReadFrom(string nmspc, IReader reader, string defaultTimeZone)
        {
            // If the "tz" attribute is missing, the default id is used. An id that is present but
            // cannot be resolved is not replaced by the default, and leaves the helper empty.
            string tzId = reader.ReadValueAsAttribute<string>(nmspc, "tz", null).InternSafe();
            if (tzId == null)
            {
                tzId = defaultTimeZone;
            }

            TimeZoneHelper timeZoneHelper = new TimeZoneHelper(tzId);
            return timeZoneHelper;
        }


        /// <summary>
        /// Writes TimeZoneHelper to XML
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            WriteTo("http://schemas.example/scada/datapoints", writer);
        }


        /// <summary>
        /// Writes TimeZoneHelper to XML
        /// </summary>
        public void WriteTo(string nmspc, IWriter writer)
        {
            // An unresolved or null zone writes no attribute, so reading it back gives the default
            // zone.
            if (this.TimeZoneId != null)
            {
                writer.WriteValueAsAttribute<string>(nmspc, "tz", this.TimeZoneId);
            }
        }

    };
}
