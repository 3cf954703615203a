/*
 * Serializable description of one device connection: network endpoint, TLS switches, credentials,
 * an SSCP address and a proxy id, plus the variables and alarm points that belong to it. ReadFrom
 * and WriteTo pair each scalar property with an attribute in the shared HMI namespace. They store
 * the two collections as nested lists of abstract objects under the variables and alarmPoints
 * names.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

	[SerializationGuid("06985B3E-4AAD-4DDD-A4C1-62BD584AF2FE")]
	public class Connection : IRalrovoSerializable
	{
		#region Public fields

		/// <summary>
		/// The same namespace string appears in the other HMI data classes, and ChangePageAction
		/// and DecrementValueAction reference it through this constant.
		/// </summary>
		public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
		public const string XML_ELEMENT_connection = "sscpConnection";
		public const string XML_ATTRIBUTE_name = "name";
		public const string XML_ATTRIBUTE_ipAddress = "ipAddress";
		public const string XML_ATTRIBUTE_port = "port";
		public const string XML_ATTRIBUTE_ssl = "ssl";
		public const string XML_ATTRIBUTE_validateCertificate = "validateCertificate";
		public const string XML_ATTRIBUTE_userName = "userName";
		public const string XML_ATTRIBUTE_password = "password";
		public const string XML_ATTRIBUTE_sscpAddress = "sscpAddress";
		public const string XML_ATTRIBUTE_proxyId = "proxyId";
		public const string XML_PROPERTY_variables = "variables";

        /// <summary>
        /// Name of the nested list that holds SscpAlarmPoint entries.
        /// </summary>
        public const string XML_ELEMENT_alarmPoints = "alarmPoints";

		#endregion

		#region Public properties
        public string Name { get; set; }
		public string HostnameOrIp { get; set; }
		public ushort Port { get; set; }
		public bool Ssl { get; set; }
		public bool ValidateCertificate { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public byte SscpAddress { get; set; }
		public string ProxyId { get; set; }
		/// <summary>The device's time zone (the web export's config carries it; not saved here).</summary>
		public string TimeZone { get; set; }
		/// <summary>
		/// Private setter: only the constructor and ReadFrom replace the list. Code holding the old
		/// reference will not see the list that ReadFrom loads.
		/// </summary>
		public List<Variable> Variables { get; private set; }
		public List<SscpAlarmPoint> AlarmPoints { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Both lists start empty rather than null, so a new connection can be populated or written
		/// without checks.
		/// </summary>
		public Connection()
		{
			Variables = new List<Variable>();
			AlarmPoints = new List<SscpAlarmPoint>();
		}

		#endregion

		#region IRalrovoSerializable implementation

		public string DefaultName => XML_ELEMENT_connection;

		public void ReadFrom(IReader reader)
		{
            // Each attribute falls back to an empty string, zero or false when absent, so a
            // partially filled element still loads.
            Name = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_name, defaultValue:string.Empty );
            HostnameOrIp = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_ipAddress, string.Empty);
			Port = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_port, default( ushort ));
			Ssl = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_ssl, defaultValue: false);
			ValidateCertificate = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_validateCertificate, defaultValue: false);
			UserName = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_userName, defaultValue: string.Empty);
			Password = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_password, defaultValue: string.Empty);
			SscpAddress = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_sscpAddress, default(byte));
			ProxyId = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_proxyId, defaultValue: string.Empty);
			// OfType silently drops any list item that is not a Variable instead of failing, and
			// ToList builds a fresh list.
			Variables = reader.ReadListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_variables).OfType<Variable>().ToList();
			AlarmPoints = reader.ReadListOfAbstractObjects(XML_NAMESPACE, XML_ELEMENT_alarmPoints).OfType<SscpAlarmPoint>().ToList();
		}

		/// <summary>
		/// Writes the same attribute and list names that ReadFrom looks up, so a new persisted
		/// property needs a matching line in both methods.
		/// </summary>
		public void WriteTo(IWriter writer)
		{
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_name, Name);
            writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_ipAddress, HostnameOrIp);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_port, Port);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_ssl, Ssl);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_validateCertificate, ValidateCertificate);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_userName, UserName);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_password, Password);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_sscpAddress, SscpAddress);
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_proxyId, ProxyId);
			writer.WriteListOfAbstractObjects(XML_NAMESPACE, XML_PROPERTY_variables, Variables);
			writer.WriteListOfAbstractObjects(XML_NAMESPACE, XML_ELEMENT_alarmPoints, AlarmPoints);
		}

		/// <summary>
		/// Resolved from the class's SerializationGuid attribute through GetType().
		/// </summary>
		public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());


		#endregion
	}

}
