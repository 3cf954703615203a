using System;
using System.Runtime.Serialization;



namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Represents definition of query to alarm history included all parametres for successfull query.
    /// </summary>
    [DataContract]
    public struct AlarmPointHistoryDefinition
    {
        /// <summary>
        /// Alarm-point we want to contact.
        /// </summary>
        [DataMember]
        public string AlarmPointId;

        /// <summary>
        /// Start date of query-interval.
        /// </summary>
        [DataMember]
        public DateTime From;

        /// <summary>
        /// End date of query-interval.
        /// </summary>
        [DataMember]
        public DateTime To;

        public AlarmPointHistoryDefinition( string alarmPointId, DateTime from, DateTime to )
        {
            this.AlarmPointId = alarmPointId;
            this.From = from;
            this.To = to;
        }
    }
}
