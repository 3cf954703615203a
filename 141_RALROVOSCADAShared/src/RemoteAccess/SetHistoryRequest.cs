/*
 * Request carrying credentials, project, data point and provider ids, and a list of history items.
 * It has no data contract attribute and relies on ReadFrom and WriteTo. Both handle the fields in
 * a fixed order: the credentials object, then the three id attributes, then the value list. The
 * list is read or written only when the serialization parameters hold a "histValReader" or
 * "histValWriter" delegate. Without one the list is skipped, and after reading, History keeps
 * whatever it held before, which is null on a new instance.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.History;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [ SerializationGuidAttribute( "BFE4997B-1F7A-4FA1-99F6-5F4C77811F45" ) ]
    public class SetHistoryRequest : IRalrovoSerializable
    {
        public const string SetHistoryRequestDefinitionsXmlNamespace = "http://schemas.example/scada/history";

        #region Fields
        private ServerCredentials m_Credentials;
        private Guid m_ProjectId;
        private Guid m_DataPointId;
        private Guid m_ProviderId;
        private List<ValuePropertyHistoryItem> m_History;
        #endregion

        #region Properties
        /// <summary>
        /// Project id.
        /// </summary>
        public Guid ProjectId
        {
            get { return m_ProjectId; }
            set { m_ProjectId = value; }
        }

        /// <summary>
        /// Data point id.
        /// </summary>
        public Guid DataPointId
        {
            get { return m_DataPointId; }
            set { m_DataPointId = value; }
        }

        /// <summary>
        /// History provider id.
        /// </summary>
        public Guid ProviderId
        {
            get { return m_ProviderId; }
            set { m_ProviderId = value; }
        }

        /// <summary>
        /// Server credentials.
        /// </summary>
        public ServerCredentials Credentials
        {
            get { return m_Credentials; }
            set { m_Credentials = value; }
        }

        /// <summary>
        /// History data.
        /// </summary>
        public List<ValuePropertyHistoryItem> History
        {
            get { return m_History; }
            set { m_History = value; }
        }
        #endregion
        #region IRalrovoSerializable Members       
        public SetHistoryRequest() { }

        public string DefaultName
        {
            get { return "setHistoryRequest"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); }
        }

        public void ReadFrom( IReader reader )
        {
            // The credentials object lives in a separate auth namespace, apart from the history
            // namespace used for the other fields.
            m_Credentials = reader.ReadObject<ServerCredentials>( "http://schemas.example/auth","cred" );
            // Each missing id attribute reads as Guid.Empty.
            m_ProjectId = reader.ReadValueAsAttribute<Guid>( SetHistoryRequestDefinitionsXmlNamespace, "projId", Guid.Empty );
            m_DataPointId = reader.ReadValueAsAttribute<Guid>( SetHistoryRequestDefinitionsXmlNamespace, "dpId", Guid.Empty );
            m_ProviderId = reader.ReadValueAsAttribute<Guid>( SetHistoryRequestDefinitionsXmlNamespace, "providerId", Guid.Empty );
            // Here the delegate is only checked for presence; ReadListOfObjects reads the "hv"
            // items, and they are copied into a new List.
            if ( reader.SerializationParameters.GetData<Func<IReader,object> >("histValReader",null) != null)
            {
                m_History = reader.ReadListOfObjects<ValuePropertyHistoryItem>( SetHistoryRequestDefinitionsXmlNamespace, "vals", "hv" ).ToList();
            }
        }

        public void WriteTo( IWriter writer )
        {
            writer.WriteObject( "http://schemas.example/auth", "cred", m_Credentials );
            writer.WriteValueAsAttribute<Guid>( SetHistoryRequestDefinitionsXmlNamespace, "projId", m_ProjectId );
            writer.WriteValueAsAttribute<Guid>( SetHistoryRequestDefinitionsXmlNamespace, "dpId", m_DataPointId );
            writer.WriteValueAsAttribute<Guid>( SetHistoryRequestDefinitionsXmlNamespace, "providerId", m_ProviderId );
            // Same gate as in ReadFrom, keyed by "histValWriter", so both sides must set up
            // matching parameters for the values to round-trip.
            if ( writer.SerializationParameters.GetData<Action<IWriter, Object>>( "histValWriter", null ) != null )
            {
                writer.WriteListOfObjects<ValuePropertyHistoryItem>( SetHistoryRequestDefinitionsXmlNamespace, "vals", "hv", m_History );
            }
        }
        #endregion
    }
}
