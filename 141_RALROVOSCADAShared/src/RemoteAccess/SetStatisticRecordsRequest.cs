/*
 * Request that sends an array of StatisticRecord items. Each record has an id, a value with a
 * weight, a MessageOperation and an array of StatisticContext entries. Each entry holds key and
 * value strings with an IsKey flag.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Access;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.StatServer.Shared;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "setStatisticRecordsRequest" )]
    public class SetStatisticRecordsRequest : RequestBase
    {
        [DataMember( Name = "data" )]
        public StatisticRecord[] Data;
    }

    [DataContract( Name = "statisticRecord" )]
    public class StatisticRecord
    {
        [DataMember( Name = "id" )]
        public String Id;

        [DataMember( Name = "value" )]
        public Double Value;

        [DataMember( Name = "weight" )]
        public Double Weight;

        [DataMember( Name = "operation" )]
        public MessageOperation Operation;

        [DataMember( Name = "context" )]
        public StatisticContext[] Context;
    }

    /// <summary>
    /// Represents a key-value value.
    /// </summary>
    [DataContract( Name = "statisticContext" )]
    public struct StatisticContext
    {
        [DataMember( Name = "key" )]
        public String Key;

        [DataMember( Name = "value" )]
        public String Value;

        [DataMember( Name = "isKey" )]
        public Boolean IsKey;



        /// <summary>
        /// Key "site", Value "A" and IsKey true print "key=site;value=A;isKey=True"; null strings
        /// print as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format( "key={0};value={1};isKey={2}", Key, Value, IsKey );
        }
    }
}
