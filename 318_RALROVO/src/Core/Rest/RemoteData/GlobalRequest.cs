namespace RALROVO.Core.Rest.RemoteData
{
    using System;
    using System.Runtime.Serialization;
    using RALROVO.Core.Logging;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// Wrapper for request.
    /// </summary>
    /// <typeparam name="T">Data type of the contract content.</typeparam>
    [DataContract(Name = "globalRequest")]
    [SerializationGuid("FCA825F2-8814-49EE-B721-20AB0D903FF7")]
    public sealed class GlobalRequest<T> : IRalrovoSerializable, ILogScopeItems
    {
        /// <summary>
        /// Common input for all requests.
        /// </summary>
        [DataMember(Name = "commonRequest")]
        public CommonRequest CommonRequest { get; set; }
        /// <summary>
        /// Specific data contract to be transferred and used in service.
        /// </summary>
        [DataMember(Name = "data")]
        public T Data { get; set; }

        /// <summary>
        /// Gets global request type name to be used as a serialization name.
        /// </summary>
        public static string DefaultNameForRoot
        {
            get { return "globalRequest"; }
        }

        public GlobalRequest()
        {
        }

        public GlobalRequest(CommonRequest commonRequest)
        {
            CommonRequest = commonRequest;
        }

        public GlobalRequest(CommonRequest commonRequest, T data)
            : this(commonRequest)
        {
            Data = data;
        }

        #region ILogScopeItems Members

        /// <inheritdoc/>
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // CommonRequest is always added to the log scope; Data is only added when it supplies
            // its own scope items.
            logItems.AddSubItems(null, CommonRequest, level);

            var scopeItemsData = Data as ILogScopeItems;
            if (scopeItemsData != null)
            {
                logItems.AddSubItems(null, scopeItemsData, level);
            }
        }

        #endregion

        #region IRalrovoSerializable implementation

        /// <inheritdoc cref="IRalrovoSerializable"/>
        [IgnoreDataMember]
        public string DefaultName
        {
            get { return "globalRequest"; }
        }

        /// <inheritdoc cref="IRalrovoSerializable"/>
        [IgnoreDataMember]
        public Guid TypeId
        {
            // The type id comes from the SerializationGuid attribute on the runtime type.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.vendor.example/core/globalRequestResponse", "commonRequest", this.CommonRequest);
            // Data is written only when T itself implements IRalrovoSerializable; otherwise it is
            // silently left out of the stream.
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T)))
            {
                writer.WriteAbstractObject("http://dev.vendor.example/core/globalRequestResponse", "data", (IRalrovoSerializable)this.Data);
            }
        }

        public void ReadFrom(IReader reader)
        {
            this.CommonRequest = reader.ReadObject<CommonRequest>("http://dev.vendor.example/core/globalRequestResponse", "commonRequest");
            // Must mirror WriteTo: when T is not serializable this way, Data stays at its default
            // after reading.
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T)))
            {
                this.Data = (T)reader.ReadAbstractObject("http://dev.vendor.example/core/globalRequestResponse", "data");
            }
        }

        #endregion
    }
}
