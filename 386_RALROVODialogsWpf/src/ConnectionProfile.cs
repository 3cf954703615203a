/*
 * Models a named connection profile that holds one server identity per service, plus loose runtime
 * metadata, and persists itself through the serialization reader/writer interfaces. Identities
 * live in a collection keyed by the lowercased service name, so adding an identity for a service
 * that is already present replaces it. ReadFrom fills the profile by routing every identity
 * through AddServerIdentity. WriteTo emits only the name and the identity list, so metadata never
 * reaches storage. Only Name raises PropertyChanged, and Update asks each identity to pull its
 * edited values back in.
 */
namespace RALROVO.Dialogs.Wpf
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.DataModel.Collections;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// The GUID in this attribute is what TypeId reports for the type.
    /// </summary>
    [SerializationGuidAttribute("E738F3E2-9ECC-4D1B-9FF6-2EB610CA50E0")]
    public class ConnectionProfile : INotifyPropertyChanged, IRalrovoSerializable
    {
        #region <> Constants & Default Values <>
        #region <Metadata Keys>
        /// <summary>
        /// These keys hold runtime flags that the profiles service sets and reads. WriteTo does not
        /// write metadata, so the flags are lost on save and must be set again after each load.
        /// </summary>
        public const string MEATADATAKEY_IS_SELECTED = "IS_SELECTED";
        public const string MEATADATAKEY_RECENTLYUSED = "RECENTLYUSED";
        #endregion
        #endregion

        #region <> Fields <>
        string m_Name;
        /// <summary>
        /// Keys are always the identity's Service lowercased with the invariant culture, so
        /// "SCADAServer" and "scadaserver" share one slot.
        /// </summary>
        BindableCollectionWithDictionary<string, ServerIdentity> m_ServerIdentities;
        Dictionary<string, object> m_Metadata;
        #endregion

        #region <> Properties <>
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
                RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// The same collection instance is returned as a plain enumerable, so callers add or remove
        /// identities only through the methods below, which keep the lowercase key rule.
        /// </summary>
        public IEnumerable<ServerIdentity> ServerIdentities
        {
            get
            {
                return m_ServerIdentities;
            }
        }
        public Dictionary<string, object> Metadata
        {
            get
            {
                return m_Metadata;
            }
        }
        #endregion

        #region <> Methods <>
        /// <summary>
        /// Lowercases the argument before the lookup and returns null when no identity is stored
        /// for that service. A null argument throws at ToLowerInvariant.
        /// </summary>
        public ServerIdentity GetServerIdentity(string service)
        {
            if (m_ServerIdentities.ContainsKey(service.ToLowerInvariant()))
                return m_ServerIdentities.GetValue(service.ToLowerInvariant());
            return null;
        }

        /// <summary>
        /// Replaces rather than duplicates. Any identity already stored under the same lowercased
        /// service is removed before the new one is added under that key.
        /// </summary>
        public void AddServerIdentity(ServerIdentity serverIdentity)
        {
            if (m_ServerIdentities.ContainsKey(serverIdentity.Service.ToLowerInvariant()))
                m_ServerIdentities.Remove(m_ServerIdentities.GetValue(serverIdentity.Service.ToLowerInvariant()));
            m_ServerIdentities.Add(serverIdentity.Service.ToLowerInvariant(), serverIdentity);
        }

        public bool ContainsServerIdentity(string service)
        {
            return m_ServerIdentities.ContainsKey(service.ToLowerInvariant());
        }

        /// <summary>
        /// Only the incoming identity's Service is used to find the entry, so any identity object
        /// with a matching service removes the stored one. Unknown services are ignored.
        /// </summary>
        public void RemoveServerIdentity(ServerIdentity serverIdentity)
        {
            if (m_ServerIdentities.ContainsKey(serverIdentity.Service.ToLowerInvariant()))
                m_ServerIdentities.Remove(serverIdentity.Service.ToLowerInvariant());
        }

        /// <summary>
        /// Adds the key or overwrites its value. A null key makes the dictionary throw.
        /// </summary>
        public void SetMetadata(string key, object value)
        {
            if (m_Metadata.ContainsKey(key))
                m_Metadata[key] = value;
            else
                m_Metadata.Add(key, value);
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value. Use
        /// ContainsMetadataKey to tell the two apart.
        /// </summary>
        public object GetMetadata(string key)
        {
            if (m_Metadata.ContainsKey(key))
                return m_Metadata[key];
            return null;
        }

        public void RemoveMetadata(string key)
        {
            if (m_Metadata.ContainsKey(key))
                m_Metadata.Remove(key);
        }

        public bool ContainsMetadataKey(string key)
        {
            return m_Metadata.ContainsKey(key);
        }
        #endregion

        #region <> Methods - Copy - View <>
        /// <summary>
        /// Forwards to every identity's Update, which copies the values edited on that identity's
        /// View back into the identity itself.
        /// </summary>
        public void Update()
        {
            foreach (ServerIdentity serverIdentity in ServerIdentities)
                serverIdentity.Update();
        }
        #endregion

        #region <> Events <>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips the call when nothing is subscribed.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }        
        #endregion

        #region <> Persistence.Serialization <>
        public ConnectionProfile()
        {
            InitializeDefaultValues();
        }
        /// <summary>
        /// Runs only from the parameterless constructor, which the serializer is expected to use
        /// before it calls ReadFrom.
        /// </summary>
        void InitializeDefaultValues()
        {
            #region <local Fields>
            {
                m_Name = DEFAULTVALUE_name;
                m_ServerIdentities = new BindableCollectionWithDictionary<string, ServerIdentity>();
                // Registers an ascending sort on Service in the collection's default WPF view, so
                // anything bound to that view lists identities by service name.
                System.Windows.Data.CollectionViewSource.GetDefaultView(m_ServerIdentities).SortDescriptions.Add(new System.ComponentModel.SortDescription("Service", System.ComponentModel.ListSortDirection.Ascending));
                m_Metadata = new Dictionary<string, object>();
            }
            #endregion
        }

        #region < Default Name >
        public string DefaultName
        {
            get
            {
                return XML_NODE_connectionProfile;
            }
        }
        #endregion
        #region < ReadFrom >
        /// <summary>
        /// Adds to the identities already present without clearing them first. If the stored list
        /// holds two entries with the same service, the later one wins.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            #region <local Fields>
            {
                m_Name = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_name, DEFAULTVALUE_name);                
            }
            #endregion
            #region < sub objects >
            {
                IList<ServerIdentity> serverIdentities = reader.ReadListOfObjects<ServerIdentity>(XML_NAMESPACE, XML_NODE_serverIdentities, "serverIdentity");
                // A null list is treated as no identities, so the profile keeps whatever it
                // already had.
                if (serverIdentities != null)
                {
                    foreach (ServerIdentity item in serverIdentities)
                        AddServerIdentity(item);
                }
            }
            #endregion
        }
        #endregion

        #region < TypeId >
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }
        #endregion
        #region < WriteTo >
        /// <summary>
        /// Writes only the name attribute and the identity list. The metadata dictionary is not
        /// written.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            #region <local Fields>
            {
                writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_name, m_Name);
            }
            #endregion
            #region < sub objects >
            {
                writer.WriteListOfObjects(XML_NAMESPACE, XML_NODE_serverIdentities, ServerIdentities);
            }
            #endregion
        }
        #endregion
        #endregion

        #region <Xml Constants>
        public const string XML_NAMESPACE = "http://dev.jalmedor.eu/Common";
        public const string XML_ATTRIBUTE_name = "name";
        public const string XML_NODE_connectionProfile = "connectionProfile";
        public const string XML_NODE_serverIdentities = "serverIdentities";
        #endregion
        #region <Xml DefaultValues>
        /// <summary>
        /// An empty name is both the initial value and the fallback when the name attribute is
        /// absent.
        /// </summary>
        public static readonly string DEFAULTVALUE_name = "";
        #endregion
    }
}
