/*
 * Holds settings for periodic file history: an interval, the name of the property to store, and an
 * id. It provides value equality, copying, and attribute serialization that omits empty strings.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

#pragma warning disable CA1303 // Do not pass literals as localized parameters
namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("C77604AE-D002-4D37-8621-7356A13ECB27")]
    public struct FileHistorySettingsValue : IRalrovoSerializable
    {
        public TimeSpan Interval;
        public string NameOfPropertyToStore;
        public string Id;

        /// <summary>
        /// Matches the defaults that ReadFrom uses for missing attributes: a zero interval,
        /// "Output", and an empty id.
        /// </summary>
        public static readonly FileHistorySettingsValue Empty = new FileHistorySettingsValue(TimeSpan.Zero, "Output", string.Empty);

        public FileHistorySettingsValue(TimeSpan interval, string nameOfPropertyToStore, string id)
        {
            this.Interval = interval;
            this.NameOfPropertyToStore = nameOfPropertyToStore;
            this.Id = id;
        }

        public FileHistorySettingsValue Clone()
        {
            return new FileHistorySettingsValue(Interval, NameOfPropertyToStore, Id);
        }

        public static bool operator ==(FileHistorySettingsValue x, FileHistorySettingsValue y)
        {
            // All three fields must match, and string == compares characters ordinally.
            return x.Interval == y.Interval && x.NameOfPropertyToStore == y.NameOfPropertyToStore && x.Id == y.Id;
        }

        public static bool operator !=(FileHistorySettingsValue x, FileHistorySettingsValue y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FileHistorySettingsValue)) return false;
            return this == (FileHistorySettingsValue)obj;
        }

        public override int GetHashCode()
        {
            // Adds the interval in whole milliseconds to the id's hash, so for example 1.5 s
            // contributes 1500. The stored property name is left out, which still keeps equal
            // values hashing equally.
            return (int)Interval.TotalMilliseconds + Id.GetHashCode();
        }

        public override string ToString()
        {
            // Shows only the id, not the interval or the stored property.
            return $"Id: {Id}";
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "fileHistorySettingsValue"; }
        }

        public void ReadFrom(IReader reader)
        {
            // Missing attributes fall back to a zero interval, "Output", and an empty id.
            this.Interval = reader.ReadValueAsAttribute<TimeSpan>("http://schemas.example/scada/basic-props", "interval", TimeSpan.Zero);
            this.NameOfPropertyToStore = reader.ReadValueAsAttribute<string>("http://schemas.example/scada/basic-props", "storeProp", "Output");
            this.Id = reader.ReadValueAsAttribute<string>("http://schemas.example/scada/basic-props", "id", "");
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            // The interval is always written, even when it is zero.
            writer.WriteValueAsAttribute<TimeSpan>("http://schemas.example/scada/basic-props", "interval", this.Interval);
            // A null or empty name is not written and reads back as "Output", so it does not
            // round-trip unchanged. For the same reason, a null or empty id reads back as the
            // empty string.
            if (!string.IsNullOrEmpty(this.NameOfPropertyToStore))
            {
                writer.WriteValueAsAttribute<string>("http://schemas.example/scada/basic-props", "storeProp", this.NameOfPropertyToStore);
            }
            if (!string.IsNullOrEmpty(this.Id))
            {
                writer.WriteValueAsAttribute<string>("http://schemas.example/scada/basic-props", "id", this.Id);
            }
        }

        #endregion IRalrovoSerializable Members
    }
}
#pragma warning restore CA1303 // Do not pass literals as localized parameters
