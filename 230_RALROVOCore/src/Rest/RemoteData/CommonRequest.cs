/*
 * Carries the source type, source id and optional timeout that go with each request, and exposes
 * them both to log scopes and to the custom serializer. WriteTo and ReadFrom use the same
 * namespace string and the attribute names timeout, srcType and srcId, so whatever one writes the
 * other reads back. Renaming an attribute on only one side breaks that round trip.
 */
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Rest.RemoteData
{
    [SerializationGuid("70993E64-E5A9-448A-8D44-00CB0ECC0463")]
    public sealed class CommonRequest : IRalrovoSerializable, ILogScopeItems
    {
        /// <summary>
        /// GetTimeoutSpan reads this as seconds, and treats both null and 0 as no timeout.
        /// </summary>
        public double? Timeout { get; set; }

        public string SourceType { get; set; }

        public string SourceId { get; set; }

        public CommonRequest()
        {
        }

        public CommonRequest(string sourceType, string sourceId, double? timeout = null)
        {
            SourceType = sourceType;
            SourceId = sourceId;
            Timeout = timeout;
        }

        public override string ToString()
        {
            return base.ToString();
        }

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("SourceType", SourceType);
            logItems.Add("SourceId", SourceId);
            // Source type and id are logged at every level, but the timeout is logged only at
            // FullInfo.
            if (level == LogScopeLevel.FullInfo)
            {
                logItems.Add("Timeout", Timeout);
            }
        }

        #region IRalrovoSerializable

        [IgnoreDataMember]
        public string DefaultName
        {
            // Matches the commonRequest name that GlobalRequest uses for this member.
            get { return "commonRequest"; }
        }

        [IgnoreDataMember]
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<double>("http://dev.vendor.example/core/globalRequestResponse", "timeout", Timeout);
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "srcType", SourceType);
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "srcId", SourceId);
        }

        public void ReadFrom(IReader reader)
        {
            // A missing timeout attribute reads back as null, not 0.
            Timeout = reader.ReadValueAsAttribute<double>("http://dev.vendor.example/core/globalRequestResponse", "timeout", (double?)null);
            SourceType = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "srcType");
            SourceId = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "srcId");
        }

        #endregion IRalrovoSerializable
    }
}
