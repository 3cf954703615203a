/*
 * Defines the controller's date and time settings: a UTC offset, a time zone id, a table of yearly
 * daylight-saving periods, an NTP server address and an NTP polling period, each as a serialized,
 * import/export property of DateTimeParameters. The lambdas passed to the definitions derive
 * values from the machine's local time zone, and the daylight table is built from one
 * DaylightOffsets per year. DaylightOffsets finds the local zone's adjustment rule covering its
 * year, turns the rule's start and end transitions into UTC instants, and stores the daylight
 * delta in hours. A separate static class attaches display names, grid order and hints to these
 * properties.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

#pragma warning disable 1591

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class DateTimeParameters : Parameters
    {
        /// <summary>
        /// Number of consecutive years covered by the generated daylight table.
        /// </summary>
        public const int DAYLIGHT_OFFSETS_COUNT = 20;
        #region Class properies

        /// <summary>
        /// The lambda yields the local zone's standard offset in fractional hours, ignoring
        /// daylight saving; for example, a +05:30 zone gives 5.5. It falls back to 0 when
        /// TimeZoneInfo.Local is null.
        /// </summary>
        [ItemDefinition, Definition(typeof(DateTimeParameters))]
        public static readonly PropertyDefinitionBase<Double> UtcOffsetProperty = PropertyDefinitions.DefineSimple(
            "Controller.Configuration.DatetTime.UTCOffset",
            0.0d,
            x => TimeZoneInfo.Local?.BaseUtcOffset.TotalHours ?? 0,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
            );

        /// <summary>
        /// The lambda maps the local Windows time zone to an id through TimeZoneHub. The stated
        /// default is null.
        /// </summary>
        [ItemDefinition, Definition(typeof(DateTimeParameters))]
        public static readonly PropertyDefinitionBase<String> TimeZoneProperty = PropertyDefinitions.DefineSimple(
            "Controller.Configuration.DateTime.TimeZone",
            default(String),
            x => RALROVO.Core.Time.TimeZoneHub.GetTimeZoneIdByWindowsZone(System.TimeZoneInfo.Local),
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );

        /// <summary>
        /// The lambda builds DAYLIGHT_OFFSETS_COUNT entries for the years now.Year + i - 2, with i
        /// from 1 to 20. In year Y the table therefore spans Y-1 through Y+18, one entry per year
        /// in ascending order.
        /// </summary>
        [ItemDefinition, Definition(typeof(DateTimeParameters))]
        public static readonly PropertyDefinitionBase<DaylightOffsets[]> DaylightOffsetsProperty = PropertyDefinitions.DefineSimple(
            "Controller.Configuration.DateTime.DaylightOffsets",
            default(DaylightOffsets[]),
            x => Enumerable.Range(1, DAYLIGHT_OFFSETS_COUNT).Select(i => new DaylightOffsets(
                DateTime.Now.Year + i - 2
            )).ToArray(),
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );

        [ItemDefinition, Definition(typeof(DateTimeParameters))]
        public static readonly PropertyDefinitionBase<String> NtpHostUrl = PropertyDefinitions.DefineSimple(
            "Controller.Configuration.DateTime.NtpHostUrl",
            "ntp://tik.cesnet.cz:123",
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );

        /// <summary>
        /// Polling interval for NTP requests; five minutes unless changed.
        /// </summary>
        [ItemDefinition, Definition(typeof(DateTimeParameters))]
        public static readonly PropertyDefinitionBase<TimeSpan> NtpRequestPeriod = PropertyDefinitions.DefineSimple(
            "Controller.Configuration.DateTime.NtpRequestPeriod",
            TimeSpan.FromMinutes(5),
            null,
            PropertyFlags.DocumentNeutral | PropertyFlags.ImportExport | PropertyFlags.Serialize
        );
        #endregion
    }

    /// <summary>
    /// This class contains the definition of properties related to <see cref="DateTimeParameters.TimeZoneProperty"/> and  <see cref="DateTimeParameters.DaylightOffsetsProperty"/>
    /// </summary>
    internal static class DateTimePropertiesMetadata
    {
        #region Property Metatada definition
        /// <summary>
        /// Kept out of the property grid even though it has a display name and an order. The order
        /// values 10 to 50 fix the grid sequence of the other entries.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TimeZoneMeta = MetadataDefinition.Create(
            DateTimeParameters.TimeZoneProperty,
            MetadataProperties.DisplayName, GT._("Time zone"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.HideInPropertyGrid, true
        );
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DaylightOffsetsMeta = MetadataDefinition.Create(
            DateTimeParameters.DaylightOffsetsProperty,
            MetadataProperties.DisplayName, GT._("Daylight Offsets"),
            MetadataProperties.PropertyGridOrder, 20
        );
        /// <summary>
        /// The label carries the unit, hours, which matches the TotalHours used to derive the
        /// value.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_UTCOffsetMeta = MetadataDefinition.Create(
            DateTimeParameters.UtcOffsetProperty,
            MetadataProperties.DisplayName, GT._("UTC Offset [h]"),
            MetadataProperties.PropertyGridOrder, 30
        );
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ntpUrlMeta = MetadataDefinition.Create(
            DateTimeParameters.NtpHostUrl,
            MetadataProperties.DisplayName, GT._("NTP Server URL"),
            MetadataProperties.PropertyGridOrder, 40,
            MetadataProperties.Hint, GT._("Write NTP server address in format ntp://host:port")
        );
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition ntpRequestPeriodMeta = MetadataDefinition.Create(
            DateTimeParameters.NtpRequestPeriod,
            MetadataProperties.DisplayName, GT._("NTP Request Period"),
            MetadataProperties.PropertyGridOrder, 50
        );
        #endregion
    }

    /// <summary>
    /// One daylight-saving period: its start and end as UTC instants and the shift in hours applied
    /// during it. It is persisted as three attributes.
    /// </summary>
    public sealed class DaylightOffsets : Parameters
    {
        private DateTime m_Start;
        private DateTime m_End;
        private double m_Offset;

        public DateTime Start
        {
            get { return m_Start; }
            // Each setter passes its own property name to DoPropertyChange together with the
            // backing field.
            set { this.DoPropertyChange(ref m_Start, "Start", value); }
        }
        public DateTime End
        {
            get { return m_End; }
            set { this.DoPropertyChange(ref m_End, "End", value); }
        }

        public double Offset
        {
            get { return m_Offset; }
            set { this.DoPropertyChange(ref m_Offset, "Offset", value); }
        }

        protected override void ReadFrom(IReader reader)
        {
            // Fields are assigned directly rather than through the setters. A missing start or end
            // falls back to the current UTC time and a missing offset to 0. The namespace and
            // attribute names must match those used in WriteTo.
            m_Start = reader.ReadValueAsAttribute<DateTime>("http://schemas.vendor.example/shark-ide-2", "start", DateTime.UtcNow);
            m_End = reader.ReadValueAsAttribute<DateTime>("http://schemas.vendor.example/shark-ide-2", "end", DateTime.UtcNow);
            m_Offset = reader.ReadValueAsAttribute<double>("http://schemas.vendor.example/shark-ide-2", "offset", 0.0);
        }

        protected override void WriteTo(IWriter writer)
        {
            // Writes the same three attributes that ReadFrom reads back, in the same namespace.
            writer.WriteValueAsAttribute("http://schemas.vendor.example/shark-ide-2", "start", m_Start);
            writer.WriteValueAsAttribute("http://schemas.vendor.example/shark-ide-2", "end", m_End);
            writer.WriteValueAsAttribute("http://schemas.vendor.example/shark-ide-2", "offset", m_Offset);
        }
        /// <summary>
        /// Returns the first rule whose start year is at or before year and whose end year is at or
        /// after it, or null if none matches. Only years are compared, so array order decides which
        /// rule wins when two touch the same year. The array must not be null, because the foreach
        /// would throw.
        /// </summary>
        public static TimeZoneInfo.AdjustmentRule GetAdjustment(TimeZoneInfo.AdjustmentRule[] adjustments, Int32 year)
        {
            foreach(var adjustment in adjustments)
            {
                if((adjustment.DateStart.Year <= year) && (adjustment.DateEnd.Year >= year))
                    return adjustment;
            }
            return null;
        }

        /// <summary>
        /// Resolves a floating rule such as 'n-th weekday of a month' to a day in year.
        /// firstPosition is the earliest day on which the n-th occurrence can fall, e.g. week 2
        /// gives day 8.
        /// </summary>
        private static DateTime ConvertRelativeDateToFixed(TimeZoneInfo.TransitionTime transition, Int32 year)
        {
            var calendar = new System.Globalization.GregorianCalendar();
            int firstPosition = (transition.Week * 7) - 6;
            int firstDay = (int)calendar.GetDayOfWeek(new DateTime(year, transition.Month, 1));
            int destinationDay = (int)transition.DayOfWeek, totalDay;

            // The distance from the 1st to the first target weekday is destinationDay - firstDay,
            // wrapped by 7 when the target comes earlier in the week. Example: week 2, Sunday (0),
            // in a month starting on Wednesday (3) gives firstPosition 8 and totalDay 8 + (7 - 3 +
            // 0) = 12.
            if (firstDay <= destinationDay)
            {
                totalDay = firstPosition + (destinationDay - firstDay);
            }
            else
            {
                totalDay = firstPosition + (7 - firstDay + destinationDay);
            }

            // Week 5 can overshoot the month; stepping back 7 days gives the last such weekday.
            // Example: week 5 Sunday in a 30-day month starting on Friday (5) gives 29 + 2 = 31,
            // which is over 30, so the result is 24.
            if (totalDay > calendar.GetDaysInMonth(year, transition.Month))
            {
                totalDay -= 7;
            }

            // Seconds of the transition time are dropped.
            return new DateTime(year, transition.Month, totalDay, transition.TimeOfDay.Hour, transition.TimeOfDay.Minute, 0);
        }

        /// <summary>
        /// Builds the transition's wall-clock time for year, either from the fixed month and day or
        /// through ConvertRelativeDateToFixed, and then converts that time to UTC.
        /// </summary>
        public static DateTime ConvertTransitionToDateTime(TimeZoneInfo.TransitionTime transition, Int32 year)
        {
            var result = transition.IsFixedDateRule
                ? (new DateTime(year, transition.Month, transition.Day, transition.TimeOfDay.Hour, transition.TimeOfDay.Minute, 0))
                : (ConvertRelativeDateToFixed(transition, year));
            // The constructed DateTime has Kind Unspecified, which ToUniversalTime treats as local
            // time. The machine's local zone therefore decides the resulting UTC instant.
            result = result.ToUniversalTime();
            return result;
        }
        #region constructors
        // deserialization constructor
        public DaylightOffsets()
        {
            // Placeholder values: start now in UTC, end two hours later, and no offset. They
            // remain in place whenever no daylight rule applies.
            m_Start = DateTime.UtcNow;
            m_End = DateTime.UtcNow.AddHours(2);
            m_Offset = 0.0;
        }
        public DaylightOffsets(Int32 year) : this()
        {
            // Replaces the placeholders only when the local zone observes daylight saving and has
            // a rule covering year. Otherwise the entry stays a zero-offset placeholder.
            var localTZ = TimeZoneInfo.Local;
            if (localTZ?.SupportsDaylightSavingTime == true)
            {
                var adjustments = localTZ.GetAdjustmentRules();
                if(adjustments != null)
                {
                    var adjustment = GetAdjustment(adjustments, year);
                    if (adjustment != null)
                    {
                        m_Start = ConvertTransitionToDateTime(adjustment.DaylightTransitionStart, year);
                        // The end instant is moved back by the daylight delta, and the offset
                        // stores that delta in hours; for example, a one-hour delta becomes 1.0.
                        m_End = ConvertTransitionToDateTime(adjustment.DaylightTransitionEnd, year) - adjustment.DaylightDelta;
                        m_Offset = adjustment.DaylightDelta.TotalHours;
                    }
                }
            }
        }
        #endregion
    }
}
