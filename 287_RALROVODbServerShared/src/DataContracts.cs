using System;
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Shared
{
    // The history service's data contracts that IHistoryAccess names and no part declares; only the
    // members their callers use (372 MonitoringStatusCallback, 418 Creds).

    [DataContract]
    public class Credentials
    {
        [DataMember] public string Name;
        [DataMember] public string Password;

        public Credentials(string name, string password)
        {
            Name = name;
            Password = password;
        }
    }

    /// <summary>One key of a variable; IsKey marks the keys that identify it, the rest are extra data.</summary>
    [DataContract]
    public class KeyValuePair
    {
        [DataMember] public bool IsKey;
        [DataMember] public string Key;
        [DataMember] public string Value;

        public KeyValuePair(bool isKey, string key, string value)
        {
            IsKey = isKey;
            Key = key;
            Value = value;
        }
    }

    [DataContract]
    public class ValueRecord
    {
        [DataMember] public DateTime UtcTimeStamp;
        [DataMember] public long? Int64Value;
        [DataMember] public string StringValue;
        [DataMember] public KeyValuePair[] Keys;
        [DataMember] public double Interval;

        public ValueRecord(DateTime utcTimeStamp, long value)
        {
            UtcTimeStamp = utcTimeStamp;
            Int64Value = value;
        }

        public ValueRecord(DateTime utcTimeStamp, string value)
        {
            UtcTimeStamp = utcTimeStamp;
            StringValue = value;
        }
    }

    [DataContract] public class MultipleValueRecord { }
    [DataContract] public class VariableDescription { }
    [DataContract] public class VariableStatistics { }
    [DataContract] public class VariableAggregate { }
}
