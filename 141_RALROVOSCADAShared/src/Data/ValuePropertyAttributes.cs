using System;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Attributes of value property - they should be read/written as one atomic (structure).
    /// </summary>
    public struct ValuePropertyAttributes
    {
        /// <summary>
        /// Time stamp (UTC). Minimum time stamp (see MinimalTimeStamp) must be used for initial point that has really unknown value.
        /// </summary>
        private DateTime m_TimeStamp;
        public DateTime TimeStamp
        {
            get { return m_TimeStamp; }
        }

        private ValuePropertyQuality m_Quality;
        public ValuePropertyQuality Quality
        {
            get { return m_Quality; }
        }

        /// <summary>
        /// Reads the clock on every call, so two calls give different timestamps.
        /// </summary>
        public static ValuePropertyAttributes NowAndGood
        {
            get { return new ValuePropertyAttributes(DateTime.UtcNow, ValuePropertyQuality.Good); }
        }
        
        /// <summary>
        /// The Unix epoch in UTC marks a value that has never been known.
        /// </summary>
        public static readonly DateTime MinimalTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A bad quality at the epoch timestamp is the state to use for points that have no real
        /// value yet.
        /// </summary>
        public static readonly ValuePropertyAttributes InitialAttributes = new ValuePropertyAttributes(MinimalTimeStamp, ValuePropertyQuality.Bad);

        public ValuePropertyAttributes(DateTime timeStamp, ValuePropertyQuality quality)
        {
            this.m_TimeStamp = timeStamp;
            this.m_Quality = quality;
        }

        /// <summary>
        /// Copies each field only when it differs, and returns true if either the timestamp or the
        /// quality changed.
        /// </summary>
        public bool SetAndIndicateChange(ValuePropertyAttributes newValue)
        {
            bool hasChanged = false;

            if (m_TimeStamp != newValue.m_TimeStamp)
            {
                hasChanged = true;
                this.m_TimeStamp = newValue.TimeStamp;
            }

            if (m_Quality != newValue.m_Quality)
            {
                hasChanged = true;
                this.m_Quality = newValue.m_Quality;
            }

            return hasChanged;
        }

        /// <summary>
        /// The newer properties' form: both fields are taken as above; with
        /// <paramref name="timeStampIsChange"/> false a new time stamp alone does not count as a change
        /// (the property's value or quality must differ).
        /// </summary>
        public bool SetAndIndicateChange(ValuePropertyAttributes newValue, bool timeStampIsChange)
        {
            bool qualityChanged = m_Quality != newValue.m_Quality;
            bool changed = SetAndIndicateChange(newValue);
            return timeStampIsChange ? changed : qualityChanged;
        }

        public static bool operator ==(ValuePropertyAttributes x, ValuePropertyAttributes y)
        {
            // DateTime equality compares only ticks, so two timestamps with different Kind but the
            // same ticks count as equal.
            return (x.Quality == y.Quality && x.TimeStamp == y.TimeStamp);
        }

        public static bool operator !=(ValuePropertyAttributes x, ValuePropertyAttributes y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(ValuePropertyAttributes))
            {
                return false;
            }

            return (this == (ValuePropertyAttributes)obj);
        }


        public override int GetHashCode()
        {
            return this.m_TimeStamp.GetHashCode() + this.m_Quality.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("[{0}] {1}", this.m_TimeStamp, this.m_Quality);
        }
    }
}
