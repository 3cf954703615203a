namespace RALROVO.Core.Rest.RemoteData
{
    using System;
    using System.Runtime.Serialization;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// Wrapper for response.
    /// </summary>
    /// <typeparam name="T">Data type of the contract content.</typeparam>
    [DataContract(Name = "globalResponse")]
    [SerializationGuid("3F134CB0-F17D-4879-9DCA-BC70A4D8449B")]
    public sealed class GlobalResponse<T> : IRalrovoSerializable
    {
        /// <summary>
        /// Common output for all requests.
        /// </summary>
        [DataMember(Name = "result")]
        public Result Result { get; set; }
        /// <summary>
        /// Specific data contract to be transferred and used in service.
        /// </summary>
        [DataMember(Name = "data")]
        public T Data { get; set; }

        /// <summary>
        /// Gets global response type name to be used as a serialization name.
        /// </summary>
        public static string DefaultNameForRoot
        {
            get { return "globalResponse"; }
        }

        public GlobalResponse()
        {
        }

        public GlobalResponse(Result result)
        {
            Result = result;
        }

        public GlobalResponse(Result result, T data)
            : this(result)
        {
            Data = data;
        }

        #region IRalrovoSerializable Members

        /// <inheritdoc/>
        [IgnoreDataMember]
        public string DefaultName
        {
            // Uses the same name as the static root name, so the two cannot drift apart.
            get { return DefaultNameForRoot; }
        }

        /// <inheritdoc/>
        [IgnoreDataMember]
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.vendor.example/core/globalRequestResponse", "result", this.Result);
            // Data is written only when T implements IRalrovoSerializable; other payloads are not
            // part of this stream.
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T)))
            {
                writer.WriteAbstractObject("http://dev.vendor.example/core/globalRequestResponse", "data", (IRalrovoSerializable)this.Data);
            }
        }

        public void ReadFrom(IReader reader)
        {
            this.Result = reader.ReadObject<Result>("http://dev.vendor.example/core/globalRequestResponse", "result");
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
