/*
 * Data contract that a client sends with a provider id, a From–To time window and a DeleteVariable
 * flag, added to the fields it inherits from RequestWithDataPointId.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "deleteHistoryRequest" )]
    public class DeleteHistoryRequest : RequestWithDataPointId
    {
        [DataMember( Name = "providerId" )]
        public Guid ProviderId;

        [DataMember( Name = "deleteVariable" )]
        public Boolean DeleteVariable;

        [DataMember( Name = "from" )]
        public DateTime From;

        [DataMember( Name = "to" )]
        public DateTime To;
    }
}
