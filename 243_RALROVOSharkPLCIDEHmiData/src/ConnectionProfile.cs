namespace RALROVO.SharkPLC.IDE.HmiData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// HMI Connection Profile datatype.
    /// </summary>
    /// <remarks>
    /// <para>Used to store data of <see cref="ConnectionProfile"/>, to be displayed on a <see cref="Canvas"/>.</para>
    /// </remarks>
    [SerializationGuid("0DE01782-BD77-41A2-BC5B-93BFE24796BB")]
    public class ConnectionProfile : IRalrovoSerializable
    {
        public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
        public const string XML_ELEMENT_connectionProfile = "connectionProfile";
        public const string XML_ATTRIBUTE_id = "id";
        public const string XML_PROPERTY_connections = "connections";

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public Guid Id
        {
            get; 
            set; 
        }

        /// <summary>
        /// Gets a list of <see cref="Connection"/>.
        /// </summary>
        public List<Connection> Connections
        {
            // The setter is private. Only ReadFrom swaps the list, and callers edit its contents.
            get; private set;
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public string DefaultName => XML_ELEMENT_connectionProfile;

        /// <summary>
        /// Gets the type identifier of this HMI <see cref="ConnectionProfile" />.
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Reads the connection profile from <see cref="IReader" />.
        /// </summary>
        /// <param name="reader">The <see cref="IReader" />.</param>
        public void ReadFrom(IReader reader)
        {
            // A missing id reads as Guid.Empty.
            Id = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, Guid.Empty);

            // This replaces the list. Entries that are not Connection instances are dropped by
            // OfType.
            Connections = reader.ReadListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_connections).OfType<Connection>().ToList();
        }

        /// <summary>
        /// Writes the connection profile to <see cref="IWriter" />.
        /// </summary>
        /// <param name="writer">The <see cref="IWriter" />.</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_id, Id);

            writer.WriteListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_connections, Connections);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionProfile"/> class.
        /// </summary>
        public ConnectionProfile()
        {
            // The list starts non-null, so a profile can be written or filled before it is ever
            // read.
            Connections = new List<Connection>();
        }

        #endregion
    }
}
