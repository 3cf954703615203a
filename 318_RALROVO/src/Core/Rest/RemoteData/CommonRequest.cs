/*
 * Holds the requester identity and an optional timeout sent with each request, and moves them into
 * and out of a serialization stream and a log scope. WriteTo and ReadFrom use the same namespace
 * and the same attribute names (timeout, srcType and srcId), so a written request reads back into
 * the same three properties. The serializable type id comes from the class's SerializationGuid
 * attribute, looked up through the runtime type.
 */
namespace RALROVO.Core.Rest.RemoteData
{
    using System;
    using System.Runtime.Serialization;
    using RALROVO.Core.Logging;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// Basic information send with each request.
    /// </summary>
    [SerializationGuid("70993E64-E5A9-448A-8D44-00CB0ECC0463")]
    public sealed class CommonRequest : IRalrovoSerializable, ILogScopeItems
    {
        /// <summary>
        /// Gets or sets query timeout.
        /// </summary>
        public double? Timeout { get; set; }
        /// <summary>
        /// Gets or sets an identification of a requester.
        /// </summary>
        public string SourceType { get; set; }
        /// <summary>
        /// Gets or sets an identification of a requester.
        /// </summary>
        public string SourceId { get; set; }

        public CommonRequest()
        {
        }

        /// <summary>
        /// GetTimeoutSpan reads Timeout as seconds and treats both null and 0 as no timeout.
        /// </summary>
        public CommonRequest(string sourceType, string sourceId, double? timeout = null)
        {
            SourceType = sourceType;
            SourceId = sourceId;
            Timeout = timeout;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return base.ToString();
        }

        #region ILogScopeItems Members

        /// <inheritdoc />
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.Add("SourceType", SourceType);
            logItems.Add("SourceId", SourceId);
            // The source fields are logged at every level, but the timeout is added only at the
            // Customization level.
            if (level == LogScopeLevel.Customization)
            {
                logItems.Add("Timeout", Timeout);
            }
        }

        #endregion

        #region IRalrovoSerializable Members

        /// <inheritdoc/>
        [IgnoreDataMember]
        public string DefaultName
        {
            // A constant name reported through IRalrovoSerializable; GlobalRequest writes this
            // object under the same name, commonRequest.
            get { return "commonRequest"; }
        }

        /// <inheritdoc/>
        [IgnoreDataMember]
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        /// <inheritdoc />
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/core/globalRequestResponse", "timeout", this.Timeout);
            writer.WriteValueAsAttribute("http://dev.vendor.example/core/globalRequestResponse", "srcType", this.SourceType);
            writer.WriteValueAsAttribute("http://dev.vendor.example/core/globalRequestResponse", "srcId", this.SourceId);
        }

        /// <inheritdoc />
        public void ReadFrom(IReader reader)
        {
            // These attribute names must match the ones in WriteTo; the timeout is read as a plain
            // double and stored into the nullable property.
            this.Timeout = reader.ReadValueAsAttribute<double>("http://dev.vendor.example/core/globalRequestResponse", "timeout");
            this.SourceType = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "srcType");
            this.SourceId = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "srcId");
        }

        #endregion
    }
}
