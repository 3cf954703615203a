using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace RALROVO.Db.Server.Shared
{
    // The history service's data contracts that IHistoryAccess names and no part declares, written from
    // their callers (289, 385, 405, 418, 280/316, the SCADA history properties and the drivers) and from
    // the wire shape the generated proxies show (101 HistoryReference, 174 TorsaRix): the element names
    // in [DataMember(Name=...)] are those of the proxies.

    [DataContract]
    public class Credentials
    {
        [DataMember] public string Name;
        [DataMember] public string Password;

        /// <summary>No user: what the admin API passes where it names a variable by id.</summary>
        public static Credentials Empty => new Credentials(string.Empty, string.Empty);

        public Credentials() { }

        public Credentials(string name, string password)
        {
            Name = name;
            Password = password;
        }
    }

    /// <summary>One key of a variable; IsId marks the keys that identify it (primary keys), the rest are extra data.
    /// The SCADA history settings and profiles also save their key lists (IRalrovoSerializable).</summary>
    [DataContract]
    [RALROVO.Core.Persistence.Serialization.SerializationGuid("6F0E2A51-3C1B-4B8E-9D27-5A4C8E1F0B63")]
    public class KeyValuePair : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
    {
        /// <summary>The namespace of a saved key's attributes.</summary>
        public const string KeyValuePairXmlNamespace = "http://dev.jalmedor.eu/db/keys";
        /// <summary>The key naming the user who owns a variable's data (SaveData takes it as "_user").</summary>
        public const string DataOwnerKeyName = "_user";
        /// <summary>The server's own variable id, added to every variable it hands out.</summary>
        public const string InnerIdKeyName = "_innerId_";

        [DataMember(Name = "IsKey")] public bool IsId;
        [DataMember] public string Key;
        [DataMember] public string Value;

        public KeyValuePair() { }

        public KeyValuePair(bool isId, string key, string value)
        {
            IsId = isId;
            Key = key;
            Value = value;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}{1}={2}", IsId ? "*" : "", Key, Value);

        public static string ToString(KeyValuePair[] keys) =>
            keys == null ? "<null>" : string.Join(", ", keys.Select(k => k == null ? "<null>" : k.ToString()));

        public static KeyValuePair[] Clone(KeyValuePair[] keys) =>
            keys?.Select(k => k == null ? null : new KeyValuePair(k.IsId, k.Key, k.Value)).ToArray();

        public static KeyValuePair[] Copy(KeyValuePair[] keys) => Clone(keys);

        public static IEnumerable<KeyValuePair> GetPrimaryKeys(KeyValuePair[] keys) =>
            keys == null ? Enumerable.Empty<KeyValuePair>() : keys.Where(k => k != null && k.IsId);

        public static bool IsInnerId(KeyValuePair kvp) => kvp != null && kvp.Key == InnerIdKeyName;

        public string DefaultName => "kvp";

        public Guid TypeId => RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            IsId = reader.ReadValueAsAttribute(KeyValuePairXmlNamespace, "isKey", false);
            Key = reader.ReadValueAsAttribute<string>(KeyValuePairXmlNamespace, "key", null);
            Value = reader.ReadValueAsAttribute<string>(KeyValuePairXmlNamespace, "value", null);
        }

        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            writer.WriteValueAsAttribute(KeyValuePairXmlNamespace, "isKey", IsId);
            writer.WriteValueAsAttribute(KeyValuePairXmlNamespace, "key", Key);
            writer.WriteValueAsAttribute(KeyValuePairXmlNamespace, "value", Value);
        }

        static bool IsReserved(string key) => key == InnerIdKeyName;

        /// <summary>Keys are valid when the set is there, none is null or nameless, and (when asked) none is a key the server reserves;
        /// an empty set names no condition (all variables).</summary>
        public static bool CheckKeys(KeyValuePair[] keys, bool reservedKeysAreInvalid)
        {
            if (keys == null)
                return false;
            foreach (var k in keys)
            {
                if (k == null || string.IsNullOrEmpty(k.Key) || k.Value == null)
                    return false;
                if (reservedKeysAreInvalid && IsReserved(k.Key))
                    return false;
            }
            return true;
        }

        /// <summary>A key list with no condition: nothing at all, or only empty key sets.</summary>
        public static bool NoneCondition(List<KeyValuePair[]> conditions) =>
            conditions == null || conditions.All(c => c == null || c.Length == 0);

        public static bool EmptyCondition(List<KeyValuePair[]> conditions) => NoneCondition(conditions);

        /// <summary>The index of the key named <paramref name="key"/> and its value; -1 when absent.</summary>
        public static int FindIndex(KeyValuePair[] keys, string key, out string value)
        {
            value = null;
            if (keys == null)
                return -1;
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] != null && keys[i].Key == key)
                {
                    value = keys[i].Value;
                    return i;
                }
            }
            return -1;
        }

        public static KeyValuePair[] RemoveAt(KeyValuePair[] keys, int index)
        {
            var keyList = new List<KeyValuePair>(keys);
            keyList.RemoveAt(index);
            return keyList.ToArray();
        }

        /// <summary>Keeps the first of several keys with the same name; <paramref name="removed"/> tells whether any went.</summary>
        public static KeyValuePair[] RemoveDuplicateKeys(KeyValuePair[] keys, out bool removed)
        {
            removed = false;
            if (keys == null)
                return null;
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var result = new List<KeyValuePair>(keys.Length);
            foreach (var k in keys)
            {
                if (k != null && !seen.Add(k.Key))
                {
                    removed = true;
                    continue;
                }
                result.Add(k);
            }
            return removed ? result.ToArray() : keys;
        }

        /// <summary>True when some of the keys are extra data (not identifying keys).</summary>
        public static bool IsNonPrimaryKey(KeyValuePair[] keys) => keys != null && keys.Any(k => k != null && !k.IsId && !IsReserved(k.Key));

        /// <summary>Sets the extra-data keys of <paramref name="keys"/> from <paramref name="update"/>; true when anything changed.</summary>
        public static bool UpdateNonPrimaryKeyValues(ref KeyValuePair[] keys, KeyValuePair[] update)
        {
            bool changed = false;
            var keyList = new List<KeyValuePair>(keys ?? new KeyValuePair[0]);
            foreach (var u in update)
            {
                if (u == null || u.IsId || IsReserved(u.Key))
                    continue;
                var existing = keyList.FirstOrDefault(k => k != null && k.Key == u.Key);
                if (existing == null)
                {
                    keyList.Add(new KeyValuePair(false, u.Key, u.Value));
                    changed = true;
                }
                else if (existing.IsId == false && existing.Value != u.Value)
                {
                    existing.Value = u.Value;
                    changed = true;
                }
            }
            keys = keyList.ToArray();
            return changed;
        }

        /// <summary>"key:value;" over the identifying keys, sorted by key.</summary>
        public static string GetSimpleCacheKey(KeyValuePair[] keys)
        {
            var sb = new StringBuilder();
            foreach (var k in GetPrimaryKeys(keys).OrderBy(k => k.Key, StringComparer.Ordinal))
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1};", k.Key, k.Value);
            return sb.ToString();
        }

        /// <summary>Two key sets are equal when they hold the same keys and values, in the same order unless
        /// <paramref name="ignoreOrder"/>; <paramref name="compareIsId"/> also compares which are identifying keys.</summary>
        public static bool Equals(KeyValuePair[] a, KeyValuePair[] b, bool ignoreOrder, bool compareIsId)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null || a.Length != b.Length)
                return false;
            if (ignoreOrder)
            {
                a = a.OrderBy(k => k?.Key, StringComparer.Ordinal).ToArray();
                b = b.OrderBy(k => k?.Key, StringComparer.Ordinal).ToArray();
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] == null || b[i] == null)
                {
                    if (a[i] != b[i]) return false;
                    continue;
                }
                if (a[i].Key != b[i].Key || a[i].Value != b[i].Value || (compareIsId && a[i].IsId != b[i].IsId))
                    return false;
            }
            return true;
        }
    }

    /// <summary>Orders key/value pairs by their key.</summary>
    public class KeyValuePairKeyComparer : IComparer<KeyValuePair>
    {
        public static readonly KeyValuePairKeyComparer Default = new KeyValuePairKeyComparer();
        public int Compare(KeyValuePair x, KeyValuePair y) => string.CompareOrdinal(x?.Key, y?.Key);
    }

    /// <summary>Compares pairs by key and value only.</summary>
    public class IgnoreIsIdComparer : IEqualityComparer<KeyValuePair>
    {
        public bool Equals(KeyValuePair x, KeyValuePair y) =>
            ReferenceEquals(x, y) || (x != null && y != null && x.Key == y.Key && x.Value == y.Value);
        public int GetHashCode(KeyValuePair obj) => ((obj.Key ?? "").GetHashCode() * 397) ^ (obj.Value ?? "").GetHashCode();
    }

    /// <summary>One value to save, with the keys of its variable.</summary>
    [DataContract]
    public class ValueRecord
    {
        /// <summary>Stamps outside (MinDateTime, MaxDateTime) are refused.</summary>
        public static readonly DateTime MinDateTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static readonly DateTime MaxDateTime = new DateTime(9000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [DataMember] public byte[] BlobValue;
        [DataMember] public bool BooleanValue;
        [DataMember] public DateTime DateTimeValue;
        [DataMember] public double DoubleValue;
        [DataMember] public bool ForceSave;
        [DataMember] public DateTime GoodThrough;
        [DataMember] public HistoryValueType HistoryValueType;
        [DataMember] public long Int64Value;
        /// <summary>Seconds between samples.</summary>
        [DataMember] public double Interval;
        [DataMember] public KeyValuePair[] Keys;
        [DataMember] public string StringValue;
        [DataMember] public DateTime UtcTimeStamp;

        /// <summary>The cache key CreateCacheKey made last.</summary>
        public string ComputedCacheKey { get; private set; }

        public ValueRecord() { }

        ValueRecord(DateTime utcTimeStamp, HistoryValueType type)
        {
            UtcTimeStamp = utcTimeStamp;
            GoodThrough = utcTimeStamp;
            HistoryValueType = type;
        }

        public ValueRecord(DateTime utcTimeStamp, long value) : this(utcTimeStamp, HistoryValueType.Int64) { Int64Value = value; }
        public ValueRecord(DateTime utcTimeStamp, double value) : this(utcTimeStamp, HistoryValueType.Double) { DoubleValue = value; }
        public ValueRecord(DateTime utcTimeStamp, bool value) : this(utcTimeStamp, HistoryValueType.Boolean) { BooleanValue = value; }
        public ValueRecord(DateTime utcTimeStamp, string value) : this(utcTimeStamp, HistoryValueType.String) { StringValue = value; }
        public ValueRecord(DateTime utcTimeStamp, DateTime value) : this(utcTimeStamp, HistoryValueType.ISODateTime) { DateTimeValue = value; }
        public ValueRecord(DateTime utcTimeStamp, byte[] value) : this(utcTimeStamp, HistoryValueType.Blob) { BlobValue = value; }

        /// <summary>A record of the value an item holds.</summary>
        public ValueRecord(ValueItem item) : this(item.UtcTimeStamp, item.HistoryValueType)
        {
            GoodThrough = item.GoodThrough;
            Interval = item.Interval;
            BlobValue = item.BlobValue;
            BooleanValue = item.BooleanValue ?? false;
            DateTimeValue = item.DateTimeValue ?? default(DateTime);
            DoubleValue = item.DoubleValue ?? 0;
            Int64Value = item.Int64Value ?? 0;
            StringValue = item.StringValue;
        }

        /// <summary>The value as an object of its HistoryValueType.</summary>
        public object Value
        {
            get
            {
                switch (HistoryValueType)
                {
                    case HistoryValueType.Blob: return BlobValue;
                    case HistoryValueType.String: return StringValue;
                    case HistoryValueType.Int64: return Int64Value;
                    case HistoryValueType.ISODateTime: return DateTimeValue;
                    case HistoryValueType.Boolean: return BooleanValue;
                    default: return DoubleValue;
                }
            }
        }

        /// <summary>The key that finds a variable: the user (or "") then the identifying keys as "key:value;", sorted.</summary>
        public static string GetCacheKey(string user, KeyValuePair[] keys, out string cacheKey)
        {
            cacheKey = (user ?? string.Empty) + "|" + KeyValuePair.GetSimpleCacheKey(keys);
            return cacheKey;
        }

        public void CreateCacheKey(string user, out string cacheKey)
        {
            ComputedCacheKey = GetCacheKey(user, Keys, out cacheKey);
        }
    }

    /// <summary>One stored value as the server hands it out ("I" on the wire).</summary>
    [DataContract(Name = "I")]
    public class ValueItem
    {
        [DataMember(Name = "BinV")] public byte[] BlobValue;
        [DataMember(Name = "Bv")] public bool? BooleanValue;
        [DataMember(Name = "Dtv")] public DateTime? DateTimeValue;
        [DataMember(Name = "Dv")] public double? DoubleValue;
        [DataMember(Name = "Gt")] public DateTime GoodThrough;
        [DataMember(Name = "Hvt")] public HistoryValueType HistoryValueType;
        [DataMember(Name = "Iv")] public long? Int64Value;
        /// <summary>Seconds between samples.</summary>
        [DataMember(Name = "Ivl")] public double Interval;
        [DataMember(Name = "Sv")] public string StringValue;
        [DataMember(Name = "Ts")] public DateTime UtcTimeStamp;

        public ValueItem() { }

        public ValueItem(DateTime utcTimeStamp, DateTime goodThrough, double interval)
        {
            UtcTimeStamp = utcTimeStamp;
            GoodThrough = goodThrough;
            Interval = interval;
            HistoryValueType = HistoryValueType.NotDefined;
        }

        public ValueItem(DateTime utcTimeStamp, DateTime goodThrough, double interval, double value) : this(utcTimeStamp, goodThrough, interval)
        { HistoryValueType = HistoryValueType.Double; DoubleValue = value; }
        public ValueItem(DateTime utcTimeStamp, DateTime goodThrough, double interval, long value) : this(utcTimeStamp, goodThrough, interval)
        { HistoryValueType = HistoryValueType.Int64; Int64Value = value; }
        public ValueItem(DateTime utcTimeStamp, DateTime goodThrough, double interval, bool value) : this(utcTimeStamp, goodThrough, interval)
        { HistoryValueType = HistoryValueType.Boolean; BooleanValue = value; }
        public ValueItem(DateTime utcTimeStamp, DateTime goodThrough, double interval, string value) : this(utcTimeStamp, goodThrough, interval)
        { HistoryValueType = HistoryValueType.String; StringValue = value; }
        public ValueItem(DateTime utcTimeStamp, DateTime goodThrough, double interval, DateTime value) : this(utcTimeStamp, goodThrough, interval)
        { HistoryValueType = HistoryValueType.ISODateTime; DateTimeValue = value; }
        public ValueItem(DateTime utcTimeStamp, DateTime goodThrough, double interval, byte[] value) : this(utcTimeStamp, goodThrough, interval)
        { HistoryValueType = HistoryValueType.Blob; BlobValue = value; }

        /// <summary>The value as an object of its HistoryValueType.</summary>
        public object Value
        {
            get
            {
                switch (HistoryValueType)
                {
                    case HistoryValueType.Blob: return BlobValue;
                    case HistoryValueType.String: return StringValue;
                    case HistoryValueType.Int64: return Int64Value;
                    case HistoryValueType.ISODateTime: return DateTimeValue;
                    case HistoryValueType.Boolean: return BooleanValue;
                    default: return DoubleValue;
                }
            }
        }
    }

    /// <summary>The values of one variable ("Mvr" on the wire).</summary>
    [DataContract(Name = "Mvr")]
    public class MultipleValueRecord
    {
        [DataMember] public KeyValuePair[] Keys;
        [DataMember(Name = "Vals")] public List<ValueItem> Values = new List<ValueItem>();

        public MultipleValueRecord() { }
        public MultipleValueRecord(KeyValuePair[] keys) { Keys = keys; }
    }

    [DataContract]
    public class VariableDescription
    {
        [DataMember] public KeyValuePair[] Keys;

        public VariableDescription() { }
        public VariableDescription(KeyValuePair[] keys) { Keys = keys; }
    }

    /// <summary>What the storage knows of one variable: how many values and the time they span.</summary>
    [DataContract]
    public class VariableStatistics
    {
        [DataMember] public KeyValuePair[] Keys;
        [DataMember] public long ValueCount;
        /// <summary>Starts at DateTime.MaxValue so the first stored stamp lowers it.</summary>
        [DataMember] public DateTime MinTime = DateTime.MaxValue;
        /// <summary>Starts at DateTime.MinValue so the first stored stamp raises it.</summary>
        [DataMember] public DateTime MaxTime = DateTime.MinValue;

        public VariableStatistics() { }
        public VariableStatistics(KeyValuePair[] keys) { Keys = keys; }
    }

    /// <summary>One aggregate value: how it came about (Origin), its stamp if it has one, and the value.</summary>
    [DataContract]
    public class TimePoint
    {
        [DataMember(Name = "O")] public char Origin;
        [DataMember(Name = "S")] public DateTime? Stamp;
        [DataMember(Name = "V")] public double Value;

        public TimePoint() { }

        public TimePoint(char origin, DateTime? stamp, double value)
        {
            Origin = origin;
            Stamp = stamp;
            Value = value;
        }
    }

    /// <summary>The aggregates of one time range.</summary>
    [DataContract]
    public class Interval
    {
        [DataMember(Name = "B")] public DateTime Begin;
        [DataMember(Name = "E")] public DateTime End;
        [DataMember(Name = "F")] public int Flag;
        [DataMember(Name = "Q")] public double DataQuality;
        [DataMember] public TimePoint Min;
        [DataMember] public TimePoint Max;
        [DataMember] public TimePoint First;
        [DataMember] public TimePoint Last;
        [DataMember(Name = "Med")] public TimePoint Median;
        [DataMember] public TimePoint Integral;
        [DataMember] public TimePoint WeightedAvg;
    }

    /// <summary>The aggregated intervals of one variable ("VAg" on the wire).</summary>
    [DataContract(Name = "VAg")]
    public class VariableAggregate
    {
        [DataMember] public KeyValuePair[] Keys;
        [DataMember] public Interval[] Data;
    }

    /// <summary>An ISO 8601 duration (PnYnMnDTnHnMnS, or PnW): years and months stay calendar units.</summary>
    public struct Duration
    {
        public int Years;
        public int Months;
        public int Days;
        public TimeSpan Time;

        public bool IsZero => Years == 0 && Months == 0 && Days == 0 && Time == TimeSpan.Zero;
    }

    public static class DurationHelper
    {
        static readonly Regex IsoDuration = new Regex(
            @"^P(?:(?<w>\d+)W|(?:(?<y>\d+)Y)?(?:(?<mo>\d+)M)?(?:(?<d>\d+)D)?(?:T(?:(?<h>\d+)H)?(?:(?<mi>\d+)M)?(?:(?<s>\d+(?:[.,]\d+)?)S)?)?)$",
            RegexOptions.CultureInvariant);

        /// <summary>Parses an ISO 8601 duration; a malformed or empty one throws FormatException.</summary>
        public static Duration CreateFrom(string iso)
        {
            var m = iso == null ? null : IsoDuration.Match(iso.Trim());
            if (m == null || !m.Success || iso.Trim() == "P" || iso.Trim().EndsWith("T"))
                throw new FormatException("Invalid ISO 8601 duration: " + iso);
            int Int(string g) => m.Groups[g].Success ? int.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture) : 0;
            var d = new Duration
            {
                Years = Int("y"),
                Months = Int("mo"),
                Days = Int("d") + 7 * Int("w"),
                Time = new TimeSpan(Int("h"), Int("mi"), 0)
                     + TimeSpan.FromSeconds(m.Groups["s"].Success ? double.Parse(m.Groups["s"].Value.Replace(',', '.'), CultureInfo.InvariantCulture) : 0)
            };
            if (d.IsZero)
                throw new FormatException("Zero ISO 8601 duration: " + iso);
            return d;
        }

        public static DateTime Add(DateTime stamp, Duration duration) =>
            stamp.AddYears(duration.Years).AddMonths(duration.Months).AddDays(duration.Days).Add(duration.Time);
    }
}
