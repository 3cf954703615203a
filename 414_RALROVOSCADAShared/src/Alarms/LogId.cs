using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.Alarms
{
    /// <summary>
    /// Names one record of an alarm log: the log it stands in (for the kernel's alarms, the
    /// project) and the record within it (the alarm's incident).
    /// </summary>
    [DataContract(Name = "logId")]
    public struct LogId
    {
        [DataMember(Name = "source")]
        public Guid Source;

        [DataMember(Name = "id")]
        public Guid Id;

        public LogId(Guid source, Guid id)
        {
            Source = source;
            Id = id;
        }

        public override string ToString()
        {
            return Source + "/" + Id;
        }
    }
}
