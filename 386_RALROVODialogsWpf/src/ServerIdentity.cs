/*
 * Represents the address and credentials for one service within a connection profile. It
 * serializes the four string values as attributes and raises PropertyChanged for each of them.
 * Editing goes through View, a copy created lazily on first access. Update copies the address,
 * user name and password from that copy back onto the identity. Metadata and HasErrors exist only
 * at runtime and are never written by WriteTo.
 */
namespace RALROVO.Dialogs.Wpf
{
    using RALROVO.Core.Persistence.Serialization;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    [SerializationGuidAttribute("8D744221-7A90-45DA-A912-2C40FA282FCF")]
    public class ServerIdentity : INotifyPropertyChanged, IRalrovoSerializable
    {
        #region <> Constants & Default Values <>
        #region <Service>
        /// <summary>
        /// ConnectionProfile keys identities by these names lowercased, so two identities whose
        /// service differs only in case collide.
        /// </summary>
        public const string SERVICE_AlarmServer = "AlarmServer";
        public const string SERVICE_DomainServer = "DomainServer";
        public const string SERVICE_SCADAServer = "SCADAServer";
        public const string SERVICE_UnknownService = "UnknownService";
        #endregion
        #endregion

        #region <> Constructors <>
        public ServerIdentity()
        {
            InitializeDefaultValues();
        }
        /// <summary>
        /// Assigns the backing fields directly, so construction raises no change notifications. It
        /// also gives the identity its own empty metadata dictionary.
        /// </summary>
        void InitializeDefaultValues()
        {
            #region <local Fields>
            {
                m_Service = DEFAULTVALUE_service;
                m_Address = DEFAULTVALUE_address;
                m_UserName = DEFAULTVALUE_userName;
                m_Password = DEFAULTVALUE_password;

                m_Metadata = new Dictionary<string, object>();
            }
            #endregion
        }
        #endregion

        #region <> Persistence.Serialization <>
        #region < Default Name >
        public string DefaultName
        {
            get
            {
                return XML_NODE_serverIdentity;
            }
        }
        #endregion
        #region < ReadFrom >
        /// <summary>
        /// Each of the four attributes falls back to its default when absent. For example, a
        /// missing service attribute yields "UnknownService".
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            #region <local Fields>
            {
                m_Service = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_service, DEFAULTVALUE_service);
                m_Address = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_address, DEFAULTVALUE_address);
                m_UserName = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_userName, DEFAULTVALUE_userName);
                m_Password = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_password, DEFAULTVALUE_password);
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
        /// Writes the same four attributes that ReadFrom reads. HasErrors, Metadata and View are
        /// not written.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            #region <local Fields>
            {
                writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_service, m_Service);
                writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_address, m_Address);
                writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_userName, m_UserName);
                writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_password, m_Password);
            }
            #endregion
        }
        #endregion

        #region <Xml Constants>
        public const string XML_NAMESPACE = "http://dev.jalmedor.eu/Common";
        public const string XML_NODE_serverIdentity = "serverIdentity";
        public const string XML_ATTRIBUTE_service = "service";
        public const string XML_ATTRIBUTE_address = "address";
        public const string XML_ATTRIBUTE_userName = "userName";
        public const string XML_ATTRIBUTE_password = "password";
        #endregion
        #region <Xml DefaultValues>
        /// <summary>
        /// The default service matches SERVICE_UnknownService, and every other value defaults to an
        /// empty string.
        /// </summary>
        public static readonly string DEFAULTVALUE_service = "UnknownService";
        public static readonly string DEFAULTVALUE_address = "";
        public static readonly string DEFAULTVALUE_userName = "";
        public static readonly string DEFAULTVALUE_password = "";
        #endregion
        #endregion

        #region <> Properties <>
        string m_Service;
        public string Service
        {
            get
            {
                return m_Service;
            }
            set
            {
                m_Service = value;
                RaisePropertyChanged("Service");
            }
        }
        string m_Address;
        public string Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
                RaisePropertyChanged("Address");
            }
        }
        string m_UserName;
        public string UserName
        {
            get
            {
                return m_UserName;
            }
            set
            {
                m_UserName = value;
                RaisePropertyChanged("UserName");
            }
        }
        string m_Password;
        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                m_Password = value;
                RaisePropertyChanged("Password");
            }
        }
        bool m_HasErrors;
        /// <summary>
        /// Unlike the other properties, setting this raises no change notification, and it is not
        /// persisted.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return m_HasErrors;
            }
            set
            {
                m_HasErrors = value;
            }
        }
        Dictionary<string, object> m_Metadata;
        /// <summary>
        /// Copies of this identity share this same dictionary instance, so metadata set through
        /// View is visible on the original.
        /// </summary>
        public Dictionary<string, object> Metadata
        {
            get
            {
                return m_Metadata;
            }
        }
        ServerIdentity m_View;
        /// <summary>
        /// Created by Copy on first access and then reused. It is never replaced, so one edit copy
        /// serves the identity for its whole lifetime.
        /// </summary>
        public ServerIdentity View
        {
            get
            {
                if (m_View == null)
                    m_View = Copy();
                return m_View;
            }
        }
        #endregion

        #region <> Methods <>
        public ServerIdentity(string service)
            : this(service, string.Empty, string.Empty, string.Empty, new Dictionary<string, object>())
        { }
        /// <summary>
        /// The metadata dictionary is stored as given, not copied. The property setters run here,
        /// but no handler can be attached yet.
        /// </summary>
        public ServerIdentity(string service, string address, string userName, string password, Dictionary<string, object> metadata)
        {
            Service = service;
            Address = address;
            UserName = userName;
            Password = password;
            m_Metadata = metadata;
        }
        /// <summary>
        /// Copies the four values and passes the same Metadata reference, so only the strings are
        /// independent of this identity.
        /// </summary>
        public ServerIdentity Copy()
        {
            return new ServerIdentity(Service, Address, UserName, Password, Metadata);
        }
        /// <summary>
        /// Service is not copied back. If View was never read, the first access creates a fresh
        /// copy, so the values stay the same but three PropertyChanged events still fire.
        /// </summary>
        public void Update()
        {
            Address = View.Address;
            UserName = View.UserName;
            Password = View.Password;
        }
        /// <summary>
        /// Adds the key or overwrites its value in the dictionary shared with any copies.
        /// </summary>
        public void SetMetadata(string key, object value)
        {
            if (m_Metadata.ContainsKey(key))
                m_Metadata[key] = value;
            else
                m_Metadata.Add(key, value);
        }
        /// <summary>
        /// Returns null for a missing key as well as for a stored null value.
        /// </summary>
        public object GetMetadata(string key)
        {
            if (m_Metadata.ContainsKey(key))
                return m_Metadata[key];
            return null;
        }
        public bool ContainsMetadataKey(string key)
        {
            return m_Metadata.ContainsKey(key);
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
    }
}
