/*
 * Holds a time interval given by a Type string plus two flags that pin either end to the current
 * moment. GetFrom and GetTo turn it into concrete bounds from the UTC clock for the types
 * "ActualYear" and "LastYear". For any other type, an end that is not pinned stays at
 * DateTime.MinValue. It serializes as attributes and writes each flag only when true, which
 * matches the read side defaulting missing flags to false.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("24805315-B4A8-4CEA-B387-060A7605C08B")]
    public struct IntervalSettingsValue : IRalrovoSerializable
    {
        public string Type;
        public bool UntilNow;
        public bool FromNow;

        public IntervalSettingsValue(string type, bool untilNow, bool fromNow)
        {
            Type = type;
            UntilNow = untilNow;
            FromNow = fromNow;
        }

        /// <summary>
        /// Assigns each field of the string/bool struct; this gives the same result as plain struct
        /// assignment.
        /// </summary>
        public IntervalSettingsValue Clone()
        {
            IntervalSettingsValue copy;
            copy.Type = this.Type;
            copy.UntilNow = this.UntilNow;
            copy.FromNow = this.FromNow;
            return copy;
        }

        public DateTime GetFrom()
        {
            DateTime result = DateTime.MinValue;
            // FromNow takes precedence over Type, so the start becomes the current UTC time
            // whatever the type.
            if (FromNow)
                result = DateTime.UtcNow;
            else
                switch (Type)
                {
                    case "ActualYear":
                        // For current year N, this is midnight on January 1 of N. The DateTime is
                        // constructed without a Kind, so it is Unspecified, not Utc.
                        result = new DateTime(DateTime.UtcNow.Year, 1, 1);
                        break;
                    case "LastYear":
                        result = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
                        break;
                    default:
                        break;
                }
            return result;
        }

        public DateTime GetTo()
        {
            DateTime result = DateTime.MinValue;
            if (UntilNow)
                result = DateTime.UtcNow;
            else
                switch (Type)
                {
                    case "ActualYear":
                        // Midnight on January 1 of the next year minus one millisecond, so the end
                        // is the last millisecond of the current year, inclusive.
                        result = new DateTime(DateTime.UtcNow.Year + 1, 1, 1).AddMilliseconds(-1);
                        break;
                    case "LastYear":
                        // The last millisecond of the previous year, pairing with the LastYear
                        // start in GetFrom.
                        result = new DateTime(DateTime.UtcNow.Year, 1, 1).AddMilliseconds(-1);
                        break;
                    default:
                        break;
                }
            return result;
        }

        public string DefaultName
        {
            get { return "IntervalSettingsValue"; }
        }

        public void ReadFrom(IReader reader)
        {
            // Missing attributes read as an empty type and false flags.
            this.Type = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "interval", "");
            this.UntilNow = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "untilNow", false);
            this.FromNow = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "fromNow", false);
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(typeof(IntervalSettingsValue)); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "interval", this.Type);
            // Flags are written only when true; ReadFrom's false default restores an omitted flag.
            if (UntilNow)
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "untilNow", UntilNow);
            if (FromNow)
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "fromNow", FromNow);
        }
    }
}
