/*
 * Holds string constants for the messaging data model, including a copy-data key and the default
 * message template.
 */
using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    internal static class Constants
    {
        public const string XML_MODEL_NAMESPACE = "todo";
        public const string MESSAGING_CLIENT_COPY_DATA = "MESSAGING_CLIENT_COPY_DATA";

        /// <summary>
        /// Tab-separated fields filled from {…#} placeholders.
        /// </summary>
        public const string DEFAULT_MSG_TEMPLATE = "Source	ID:{source.ackid#}	PATH:{source.path#}"+"\n{ap#AlarmPoint	ID:{ap.ackid#}		PATH:{ap.path#}	{ap.genericstate#}	{ap.timestamp#}	{ap.log#}"+"\n}";
    }
}
