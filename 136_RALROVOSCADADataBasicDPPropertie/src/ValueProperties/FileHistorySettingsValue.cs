/*
 * Value type holding file-history settings: a sampling interval, the name of the property to
 * store, and an id. Equality compares all three fields, Clone copies them, and ReadFrom and
 * WriteTo persist them as attributes. Missing attributes fall back to the same values as Empty: a
 * zero interval, "Output" and an empty id.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("C77604AE-D002-4D37-8621-7356A13ECB27")]
    public struct FileHistorySettingsValue : IRalrovoSerializable
    {
        /// <summary>
        /// Not the same as default(FileHistorySettingsValue), whose two strings are null; a default
        /// value therefore compares unequal to Empty.
        /// </summary>
        public static readonly FileHistorySettingsValue Empty = new FileHistorySettingsValue(TimeSpan.Zero, "Output", string.Empty);

        public TimeSpan Interval;
        public string NameOfPropertyToStore;
        public string Id;

        public FileHistorySettingsValue(TimeSpan interval, string nameOfPropertyToStore, string id)
        {
            Interval = interval;
            NameOfPropertyToStore = nameOfPropertyToStore;
            Id = id;
        }

        public FileHistorySettingsValue Clone()
        {
            FileHistorySettingsValue result;

            result.Interval = Interval;
			result.NameOfPropertyToStore = NameOfPropertyToStore;
            result.Id = Id;
            return result;
        }

        public static bool operator ==(FileHistorySettingsValue x, FileHistorySettingsValue y)
        {
            return
                x.Interval == y.Interval &&
                x.NameOfPropertyToStore == y.NameOfPropertyToStore && 
                x.Id == y.Id;
        }

        public static bool operator !=(FileHistorySettingsValue x, FileHistorySettingsValue y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FileHistorySettingsValue))
                return false;
            return this == (FileHistorySettingsValue)obj;
        }

        public override int GetHashCode()
        {
            // Equal values share Interval and Id, so they hash alike; for example, a 1500 ms
            // interval gives 1500 plus the hash of Id. NameOfPropertyToStore is left out of the
            // hash.
            return (int)Interval.TotalMilliseconds + Id.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Id: {0}", Id);
        }
        
        public string DefaultName
        {
            get { return "fileHistorySettingsValue"; }
        }
 
        public void ReadFrom(IReader reader)
        {

            Interval = reader.ReadValueAsAttribute<TimeSpan>("http://props.example/scada/basic-props", "interval", TimeSpan.Zero);
			// A missing storeProp attribute reads as "Output", matching Empty.
			NameOfPropertyToStore = reader.ReadValueAsAttribute<string>("http://props.example/scada/basic-props", "storeProp", "Output");

            Id = reader.ReadValueAsAttribute<string>("http://props.example/scada/basic-props", "id", "");
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {

            writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "interval", this.Interval);


			// Null or empty strings are not written. After a round trip, an empty
			// NameOfPropertyToStore comes back as "Output" and a null Id comes back as an empty
			// string.
			if (!string.IsNullOrEmpty(NameOfPropertyToStore))
            { writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "storeProp", this.NameOfPropertyToStore); }
            
            if (!string.IsNullOrEmpty(Id))
            { writer.WriteValueAsAttribute("http://props.example/scada/basic-props", "id", this.Id); }
        }
    }
}
