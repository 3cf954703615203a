namespace RALROVO.SCADA.Shared.Data
{
    using RALROVO.Core.Access.Client;
    using RALROVO.Core.Persistence.Serialization;
    using System;

    /// <summary>
    /// Request values for set of datapoints.
    /// </summary>
    [SerializationGuid("BFC176ED-D1A4-49DB-A34A-C94764FF4790")]
    public struct SetValuesRequest : IRalrovoSerializable
    {
        #region Fields

        /// <summary>
        /// Credentials of user of <see cref="Connection"/>. 
        /// </summary>
        public ServerCredentials Credentials;
        
        /// <summary>
        /// Request data including information about values to set (Output property).
        /// </summary>
        public DataPointValues Values;

        #endregion

        #region Life cycle

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="credentials">Credentials of user of <see cref="Connection"/>.</param>
        /// <param name="values"><see cref="DataPointValues"/>.</param>
        public SetValuesRequest(
            ServerCredentials credentials,
            DataPointValues values)
        {
            // This is a struct; default(SetValuesRequest) has both fields null.
            this.Credentials = credentials;
            this.Values = values;
        }

        #endregion

        #region IRalrovoSerializable

        /// <summary>
        /// Default name for serialization.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return "setValuesRequest";
            }
        }

        /// <summary>
        /// Type Id for serialization mechanism.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Deserialization.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadFrom(IReader reader)
        {
            // Credentials are in the auth namespace; the values are in the datapoint namespace.
            this.Credentials = reader.ReadObject<ServerCredentials>("http://dev.vendor.example/auth", "cred");
            // A missing "values" element leaves Values null.
            this.Values = reader.ReadObject<DataPointValues>("http://dev.vendor.example/scada/datapoints", "values", null);
        }

        /// <summary>
        /// Serialization.
        /// </summary>
        /// <param name="writer"></param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.vendor.example/auth", "cred", this.Credentials);
            // Writing the values applies the DataPointValues.WriteTo filtering, which can modify
            // Values in place.
            writer.WriteObject("http://dev.vendor.example/scada/datapoints", "values", this.Values);
        }

        #endregion
    }
}
