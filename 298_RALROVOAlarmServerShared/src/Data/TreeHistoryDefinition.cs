/*
 * Data-contract request for history under a tree path between From and To, passed to
 * IServer.PrepareHistoryOnPath.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Collections.Tree;

namespace RALROVO.AlarmServer.Shared.Data
{
    [DataContract]
    public struct TreeHistoryDefinition
    {
        [DataMember]
        public PathDefinition Where;

        [DataMember]
        public DateTime From;

        [DataMember]
        public DateTime To;

        public TreeHistoryDefinition(PathDefinition where, DateTime from, DateTime to)
        {
            Where = where;
            From = from;
            To = to;
        }
    }
}
