/*
 * Fixed identifier, description, XML element names and namespace for the touchscreen client type,
 * including a second, older document name.
 */
namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
    public class TouchscreenClientConstants
    {
        //Global Constants
        public const string TOUCHSCREEN_ID = "Touchscreen";
        public const string TOUCHSCREEN_DESCRIPTION = "Touchscreen";
        public const string TOUCHSCREEN_XML_DOCUMENT_NAME = "touchscreenConfig";
        public const string TOUCHSCREEN_XML_COMMON_NODE_NAME = "touchscreenCommonProperties";

        public const string TOUCHSCREEN_XML_DOCUMENT_NAME_OLD = "configuration";

        public const string TOUCHSCREEN_XML_CONNECTION_SPECIFIC_NODE_NAME = "touchscreen";

        public const string TOUCHSCREEN_XMLNS = "http://dev.vendor.example/xml/config/client/touchscreen";

        /// <summary>
        /// Under the rule in ClientConfiguration.CanAddConnection, a limit of -1 allows any number
        /// of connections.
        /// </summary>
        public const int TOUCHSCREEN_MAX_ALLOWED_CLIENTS = -1;
    }
}
