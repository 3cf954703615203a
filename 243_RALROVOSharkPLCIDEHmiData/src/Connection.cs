namespace RALROVO.SharkPLC.IDE.HmiData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// HMI Connection datatype.
    /// </summary>
    /// <remarks>
    /// <para>Used to store data of <see cref="Connection"/>, to be displayed on a <see cref="Canvas"/>.</para>
    /// </remarks>
    [SerializationGuid("06985B3E-4AAD-4DDD-A4C1-62BD584AF2FE")]
    public class Connection : IRalrovoSerializable
    {
        public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
        public const string XML_ELEMENT_connection = "sscpConnection";
        public const string XML_ATTRIBUTE_name = "name";
        public const string XML_ATTRIBUTE_ipAddress = "ipAddress";
        public const string XML_ATTRIBUTE_port = "port";
        public const string XML_ATTRIBUTE_userName = "userName";
        public const string XML_ATTRIBUTE_password = "password";
        public const string XML_ATTRIBUTE_sscpAddress = "sscpAddress";
        public const string XML_ATTRIBUTE_proxyId = "proxyId";
        public const string XML_PROPERTY_variables = "variables";

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the IP Address.
        /// </summary>
        public IPAddress IpAddress
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the Port.
        /// </summary>
        public ushort Port
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the sscpAddress.
        /// </summary>
        public byte SscpAddress
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the proxyId.
        /// </summary>
        public string ProxyId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a list of <see cref="Variable"/>.
        /// </summary>
        public List<Variable> Variables
        {
            // The setter is private. Callers change the contents through the list itself, and only
            // ReadFrom replaces the whole list.
            get; private set;
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public string DefaultName => XML_ELEMENT_connection;

        /// <summary>
        /// Gets the type identifier of this HMI <see cref="Connection" />.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Reads the connection from <see cref="IReader" />.
        /// </summary>
        /// <param name="reader">The <see cref="IReader" />.</param>
        public void ReadFrom(IReader reader)
        {
            Name = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_name, string.Empty);

            // An absent or unparsable address leaves IpAddress unchanged rather than resetting it.
            // On a fresh instance it therefore stays null.
            if (IPAddress.TryParse(reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_ipAddress, string.Empty), out IPAddress ip))
            {
                IpAddress = ip;
            }

            Port = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_port, (ushort)0);
            UserName = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_userName, string.Empty);
            Password = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_password, string.Empty);
            SscpAddress = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_sscpAddress, (byte)0);
            ProxyId = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_proxyId, string.Empty);

            // This replaces the list with a new one. Entries that are not Variable instances are
            // dropped silently by OfType.
            Variables = reader.ReadListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_variables).OfType<Variable>().ToList();
        }

        /// <summary>
        /// Writes the connection to <see cref="IWriter" />.
        /// </summary>
        /// <param name="writer">The <see cref="IWriter" />.</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_name, Name);
            // IpAddress is passed as is, including when it is null because no valid address was
            // read.
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_ipAddress, IpAddress);
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_port, Port);
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_userName, UserName);
            // The password is stored as a plain attribute, like every other field of the
            // connection.
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_password, Password);
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_sscpAddress, SscpAddress);
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_proxyId, ProxyId);

            writer.WriteListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_variables, Variables);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Connection"/> class.
        /// </summary>
        public Connection()
        {
            // The list starts non-null, so WriteTo and callers can use Variables before any read.
            Variables = new List<Variable>();
        }

        #endregion
    }
}
