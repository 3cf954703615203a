/*
 * Describes the touchscreen client kind to the configurator. It gives the kind's ID and label, the
 * XML names it saves and loads under, factories for its settings objects, and a shared control for
 * client-wide settings. On save, its root element is touchscreenConfig.
 */
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
	public class TouchscreenClientProperties : IClientConfigurationProperties
	{
		/// <summary>Namespace and common node name the touchscreen settings are saved under (XmlNameSpace, XmlCommonNodeName).</summary>
		public const string TOUCHSCREEN_CLIENT_XMLNS = "http://dev.jalmedor.net/xml/config/client/touchscreen";
		public const string TOUCHSCREEN_XML_COMMON_NODE_NAME = "touchscreenCommonProperties";

		/// <summary>
		/// Static, so all instances share one edit control.
		/// </summary>
		private static Properties.TouchscreenCommonProperties TouchscreenCommonProperties = new Properties.TouchscreenCommonProperties();
	
		public TouchscreenClientProperties()
		{
		}
		
		public string ID
		{
			get { return "Touchscreen"; }
		}

		public string Description
		{
			get { return "Touchscreen"; }
		}
		
		public string XmlDocumentName
		{
			get { return "touchscreenConfig"; }
		}
		
		//accept both "touchscreenConfig" and "configuration" as document name
		public bool AcceptsXmlDocumentName(string documentName)
		{
			return (documentName == "touchscreenConfig" || documentName == "configuration");
		}
		
		public string XmlNameSpace
		{
			// Repeats the text of TOUCHSCREEN_CLIENT_XMLNS. It must equal the namespace
			// TouchscreenConnectionSpecificConfiguration writes, or saved connection elements are
			// not recognised on load.
			get { return "http://dev.jalmedor.net/xml/config/client/touchscreen"; }
		}
		
		public string XmlConnectionSpecificNodeName
		{
			// Must equal the element name TouchscreenConnectionSpecificConfiguration writes, since
			// the manager matches per-connection nodes by this name and the namespace.
			get { return "touchscreen"; }
		}
		
		public string XmlCommonNodeName
		{
			get { return "touchscreenCommonProperties"; }
		}
		
		public IClientCommonConfiguration CreateCommonConfiguration()
		{
			return new TouchscreenCommonConfiguration();
		}
		
		public IClientConnectionSpecificConfiguration CreateConnectionSpecificConfiguration()
		{
			return new TouchscreenConnectionSpecificConfiguration();
		}
		
		public Control CommonEditControl
		{
			get { return TouchscreenCommonProperties; }
		}
		
		public Control ConnectionSpecificEditControl
		{
			// No per-connection editor for this kind.
			get { return null; }
		}

		public override string ToString()
		{
			return Description;
		}

		public int MaxAllowedConnections
		{
			get { return -1; }
		}
	}
}
