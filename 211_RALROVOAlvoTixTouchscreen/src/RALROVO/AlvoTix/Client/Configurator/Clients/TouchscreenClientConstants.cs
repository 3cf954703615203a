namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
	/// <summary>
	/// Constants for client configurator
	/// </summary>
	public class TouchscreenClientConstants
	{
		/// <summary>
		/// client ID
		/// </summary>
		public const string TOUCHSCREEN_ID = "Touchscreen";

		/// <summary>
		/// client description
		/// </summary>
		public const string TOUCHSCREEN_DESCRIPTION = "Touchscreen";

		/// <summary>
		/// client config document name
		/// </summary>
		public const string TOUCHSCREEN_XML_DOCUMENT_NAME = "touchscreenConfig";

		/// <summary>
		/// name of xml tag containing touchscreen config
		/// </summary>
		public const string TOUCHSCREEN_XML_COMMON_NODE_NAME = "touchscreenCommonProperties";

		/// <summary>
		/// client config document name (old one)
		/// </summary>
		public const string TOUCHSCREEN_XML_DOCUMENT_NAME_OLD = "configuration";

		/// <summary>
		/// name of xml tag containing connection-dependent section of touchscreen client config
		/// </summary>
		public const string TOUCHSCREEN_XML_CONNECTION_SPECIFIC_NODE_NAME = "touchscreen";
		
		/// <summary>
		/// XML namespace of the touchscreen client configuration.
		/// </summary>
		public const string TOUCHSCREEN_XMLNS = "http://dev.scada-vendor.example/xml/config/client/touchscreen";

		/// <summary>
		/// maximum allowed clients on a single logic controller
		/// </summary>
		public const int TOUCHSCREEN_MAX_ALLOWED_CLIENTS = -1;

	}
}
