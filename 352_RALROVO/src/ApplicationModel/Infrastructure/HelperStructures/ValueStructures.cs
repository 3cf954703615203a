using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace RALROVO.ApplicationModel.Infrastructure.HelperStructures
{
    // The editable value holders of the IDE's property grids and nullable value editors
    // (419's Nullable*ValueEditControl, its ST type descriptors, task parameter views), written from
    // those callers. Each is edited through its text (StringValue, or EditProperty) and holds the
    // parsed value (Ticks, TimeSpan, DateTime, ValueProperty), null while the text does not parse.
    // Ticks are .NET ticks (100 ns), as the date callers' default DateTime.Now.Ticks gives them;
    // the texts are IEC 61131-3 literals (T#, TOD#, D#, DT#; the long forms LT#, LTOD#, LD#, LDT#).

    /// <summary>A value held as ticks and edited as its literal text.</summary>
    public abstract class TicksValue : ICloneable, INotifyPropertyChanged
    {
        private long? m_Ticks;
        private string m_StringValue;

        protected TicksValue() { }

        protected TicksValue(long ticks, bool isLong)
        {
            IsLong = isLong;
            Ticks = ticks;
        }

        protected TicksValue(string value, bool isLong)
        {
            IsLong = isLong;
            StringValue = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The long (L-prefixed) form of the type.</summary>
        public bool IsLong { get; private set; }

        public long? Ticks
        {
            get { return m_Ticks; }
            set
            {
                m_Ticks = value;
                m_StringValue = value == null ? null : Format(value.Value);
                OnPropertyChanged(nameof(Ticks));
                OnPropertyChanged(nameof(StringValue));
            }
        }

        /// <summary>Setting the text parses it; text that does not parse leaves Ticks null.</summary>
        public string StringValue
        {
            get { return m_StringValue; }
            set
            {
                m_StringValue = value;
                long ticks;
                m_Ticks = value != null && TryParse(StripPrefix(value.Trim()), out ticks) ? ticks : (long?)null;
                OnPropertyChanged(nameof(StringValue));
                OnPropertyChanged(nameof(Ticks));
            }
        }

        /// <summary>The literal prefixes of the type, long form first (e.g. "LTOD", "LTIME_OF_DAY").</summary>
        protected abstract string[] Prefixes { get; }

        protected abstract string FormatBody(long ticks);

        protected abstract bool TryParse(string body, out long ticks);

        private string Format(long ticks)
        {
            return (IsLong ? "L" : "") + Prefixes[0] + "#" + FormatBody(ticks);
        }

        private string StripPrefix(string text)
        {
            var hash = text.IndexOf('#');
            if (hash < 0) return text;
            var prefix = text.Substring(0, hash).ToUpperInvariant();
            if (prefix.StartsWith("L") && Array.IndexOf(Prefixes, prefix.Substring(1)) >= 0) return text.Substring(hash + 1);
            return Array.IndexOf(Prefixes, prefix) >= 0 ? text.Substring(hash + 1) : text;
        }

        public object Clone()
        {
            var copy = (TicksValue)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        protected void OnPropertyChanged(string name)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return StringValue;
        }
    }

    /// <summary>TIME / LTIME: a duration, e.g. T#1d2h3m4s5ms.</summary>
    public class TimeValue : TicksValue
    {
        private static readonly Regex s_Part = new Regex(@"\G_?(\d+(?:\.\d+)?)(ms|us|ns|d|h|m|s)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public TimeValue() { }
        public TimeValue(long ticks, bool isLong) : base(ticks, isLong) { }
        public TimeValue(string value, bool isLong) : base(value, isLong) { }

        protected override string[] Prefixes { get { return new[] { "T", "TIME" }; } }

        protected override string FormatBody(long ticks)
        {
            var sb = new StringBuilder();
            if (ticks < 0) { sb.Append('-'); ticks = -ticks; }
            var t = TimeSpan.FromTicks(ticks);
            if (t.Days > 0) sb.Append(t.Days).Append("d");
            if (t.Hours > 0) sb.Append(t.Hours).Append("h");
            if (t.Minutes > 0) sb.Append(t.Minutes).Append("m");
            if (t.Seconds > 0) sb.Append(t.Seconds).Append("s");
            if (t.Milliseconds > 0) sb.Append(t.Milliseconds).Append("ms");
            var sub = ticks % TimeSpan.TicksPerMillisecond;
            if (sub > 0) sb.Append(sub / 10).Append("us");
            if (sb.Length == 0 || sb.ToString() == "-") sb.Append("0s");
            return sb.ToString();
        }

        protected override bool TryParse(string body, out long ticks)
        {
            ticks = 0;
            var negative = body.StartsWith("-");
            if (negative) body = body.Substring(1);
            if (body.Length == 0) return false;
            var index = 0;
            double total = 0;
            for (var m = s_Part.Match(body); m.Success && m.Index == index; m = m.NextMatch())
            {
                var n = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                switch (m.Groups[2].Value.ToLowerInvariant())
                {
                    case "d": total += n * TimeSpan.TicksPerDay; break;
                    case "h": total += n * TimeSpan.TicksPerHour; break;
                    case "m": total += n * TimeSpan.TicksPerMinute; break;
                    case "s": total += n * TimeSpan.TicksPerSecond; break;
                    case "ms": total += n * TimeSpan.TicksPerMillisecond; break;
                    case "us": total += n * 10; break;
                    case "ns": total += n / 100; break;
                }
                index += m.Length;
            }
            if (index != body.Length) return false;
            ticks = (long)Math.Round(negative ? -total : total);
            return true;
        }
    }

    /// <summary>TIME_OF_DAY / LTIME_OF_DAY: e.g. TOD#12:30:15.5.</summary>
    public class TimeOfDayValue : TicksValue
    {
        public TimeOfDayValue() { }
        public TimeOfDayValue(long ticks, bool isLong) : base(ticks, isLong) { }
        public TimeOfDayValue(string value, bool isLong) : base(value, isLong) { }

        protected override string[] Prefixes { get { return new[] { "TOD", "TIME_OF_DAY" }; } }

        protected override string FormatBody(long ticks)
        {
            return new DateTime(TimeSpan.FromTicks(ticks).Ticks % TimeSpan.TicksPerDay).ToString("HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture).TrimEnd('.');
        }

        protected override bool TryParse(string body, out long ticks)
        {
            DateTime dt;
            var ok = DateTime.TryParseExact(body, new[] { "H:m:s.FFFFFFF", "H:m:s", "H:m" }, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out dt);
            ticks = ok ? dt.TimeOfDay.Ticks : 0;
            return ok;
        }
    }

    /// <summary>DATE / LDATE: e.g. D#2024-05-31.</summary>
    public class DateValue : TicksValue
    {
        public DateValue() { }
        public DateValue(long ticks, bool isLong) : base(ticks, isLong) { }
        public DateValue(string value, bool isLong) : base(value, isLong) { }

        protected override string[] Prefixes { get { return new[] { "D", "DATE" }; } }

        protected override string FormatBody(long ticks)
        {
            return new DateTime(ticks).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        protected override bool TryParse(string body, out long ticks)
        {
            DateTime dt;
            var ok = DateTime.TryParseExact(body, "yyyy-M-d", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
            ticks = ok ? dt.Ticks : 0;
            return ok;
        }
    }

    /// <summary>DATE_AND_TIME / LDATE_AND_TIME: e.g. DT#2024-05-31-12:30:15.</summary>
    public class DateAndTimeValue : TicksValue
    {
        public DateAndTimeValue() { }
        public DateAndTimeValue(long ticks, bool isLong) : base(ticks, isLong) { }
        public DateAndTimeValue(string value, bool isLong) : base(value, isLong) { }

        protected override string[] Prefixes { get { return new[] { "DT", "DATE_AND_TIME" }; } }

        protected override string FormatBody(long ticks)
        {
            return new DateTime(ticks).ToString("yyyy-MM-dd-HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture).TrimEnd('.');
        }

        protected override bool TryParse(string body, out long ticks)
        {
            DateTime dt;
            var ok = DateTime.TryParseExact(body, new[] { "yyyy-M-d-H:m:s.FFFFFFF", "yyyy-M-d-H:m:s", "yyyy-M-d-H:m" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
            ticks = ok ? dt.Ticks : 0;
            return ok;
        }
    }

    /// <summary>A TimeSpan edited as its text (d.hh:mm:ss.fffffff).</summary>
    public class TimeSpanValue : ICloneable, INotifyPropertyChanged
    {
        private TimeSpan? m_TimeSpan;
        private string m_StringValue;

        public TimeSpanValue() { }

        public TimeSpanValue(TimeSpan value)
        {
            TimeSpan = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TimeSpan? TimeSpan
        {
            get { return m_TimeSpan; }
            set
            {
                m_TimeSpan = value;
                m_StringValue = value == null ? null : value.Value.ToString("c", CultureInfo.InvariantCulture);
                OnPropertyChanged(nameof(TimeSpan));
                OnPropertyChanged(nameof(StringValue));
            }
        }

        /// <summary>Setting the text parses it; text that does not parse leaves TimeSpan null.</summary>
        public string StringValue
        {
            get { return m_StringValue; }
            set
            {
                m_StringValue = value;
                System.TimeSpan ts;
                m_TimeSpan = value != null && System.TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out ts) ? ts : (TimeSpan?)null;
                OnPropertyChanged(nameof(StringValue));
                OnPropertyChanged(nameof(TimeSpan));
            }
        }

        /// <summary>A property's error as the history profiles dialog (156) reads it: text that is no time span.</summary>
        public string this[string propertyName] => propertyName == nameof(StringValue) && m_TimeSpan == null ? "Invalid time span" : null;

        public object Clone()
        {
            var copy = (TimeSpanValue)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        private void OnPropertyChanged(string name)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return StringValue;
        }
    }

    /// <summary>A DateTime edited as its text (invariant culture).</summary>
    public class DateTimeValue : ICloneable, INotifyPropertyChanged
    {
        private DateTime? m_DateTime;
        private string m_StringValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTimeValue() { }

        /// <summary>(375's daylight editor): a holder of the time (none for null).</summary>
        public DateTimeValue(DateTime? dateTime) { DateTime = dateTime; }

        public DateTime? DateTime
        {
            get { return m_DateTime; }
            set
            {
                m_DateTime = value;
                m_StringValue = value == null ? null : value.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                OnPropertyChanged(nameof(DateTime));
                OnPropertyChanged(nameof(StringValue));
            }
        }

        /// <summary>Setting the text parses it; text that does not parse leaves DateTime null.</summary>
        public string StringValue
        {
            get { return m_StringValue; }
            set
            {
                m_StringValue = value;
                System.DateTime dt;
                m_DateTime = value != null && System.DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ? dt : (DateTime?)null;
                OnPropertyChanged(nameof(StringValue));
                OnPropertyChanged(nameof(DateTime));
            }
        }

        public object Clone()
        {
            var copy = (DateTimeValue)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        private void OnPropertyChanged(string name)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return StringValue;
        }
    }

    /// <summary>
    /// An IP address edited as its text (EditProperty); ValueProperty is the accepted address as its text (null
    /// while the text is no address; an empty text where allowEmpty). The callers (375's network and
    /// routing editors, 255's BACnet address) build it from the stored text and store ValueProperty back as text.
    /// </summary>
    public class IPAddressValue : ICloneable, INotifyPropertyChanged
    {
        private string m_Value;
        private string m_Edit;
        private readonly bool m_AllowEmpty;

        public event PropertyChangedEventHandler PropertyChanged;

        public IPAddressValue() { }

        public IPAddressValue(string value, bool allowEmpty = false)
        {
            m_AllowEmpty = allowEmpty;
            EditProperty = value;
        }

        /// <summary>Whether the text is an IP address (an empty text only where allowEmpty).</summary>
        public static bool TryParseIPAddress(string text, bool allowEmpty, out IPAddress address)
        {
            address = null;
            if (string.IsNullOrWhiteSpace(text))
                return allowEmpty;
            return IPAddress.TryParse(text.Trim(), out address);
        }

        public string ValueProperty
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                m_Edit = value;
                OnPropertyChanged(nameof(ValueProperty));
                OnPropertyChanged(nameof(EditProperty));
            }
        }

        /// <summary>Setting the text parses it; text that does not parse leaves ValueProperty null.</summary>
        public string EditProperty
        {
            get { return m_Edit; }
            set
            {
                m_Edit = value;
                IPAddress address;
                m_Value = TryParseIPAddress(value, m_AllowEmpty, out address) ? (address == null ? string.Empty : address.ToString()) : null;
                OnPropertyChanged(nameof(EditProperty));
                OnPropertyChanged(nameof(ValueProperty));
            }
        }

        public object Clone()
        {
            var copy = (IPAddressValue)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        private void OnPropertyChanged(string name)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return EditProperty;
        }
    }
}
