/*
 * Derives the names and repository paths of one messaging client from the client id given to the
 * constructor. Every derived value combines the fixed type "messaging" with that id. Private
 * access-point ids start with ClientFullId, and further name parts are joined to it with
 * underscores. For example, id "7" gives ClientFullId "client_messaging_7", and
 * GetChannelApId("sms") gives "client_messaging_7_channels_sms".
 */
using System.IO.Ports;
using System.Diagnostics.Contracts;
using System.Linq;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.VisitorPattern;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.GSMSMS;
using RALROVO.JalmeDor.Domain.Shared;

namespace RALROVO.AlarmServer.Messaging.Definition
{
    public class ClientDefinition
    {
        public readonly string ClientType = "messaging";
        public readonly string ClientUserName = "messaging_client";
        public readonly string ClientChannels = "channels";
        public readonly string ClientAsConnectionError = "as_connection_err";
        public readonly string ClientInternalError = "internal-error";
        public readonly string ClientPrivateMetaKey = "owner";
        public readonly string ClientId;

        public string ClientFullId
        {
            // For id "7" this is "client_messaging_7"; it is also the value of
            // ClientPrivateAPPrefix and ClientPrivateAPMetaValue.
            get { return string.Format("client_{0}_{1}", ClientType, ClientId); }
        }

        public string ClientRepositoryPath
        {
            // Same as ClientConfigPath except for the trailing backslash, which marks this path as
            // a folder rather than an item name.
            get { return string.Format("clients\\{0}\\{1}\\", ClientType, ClientId); }
        }

        public string ClientConfigPath
        {
            get { return string.Format("clients\\{0}\\{1}", ClientType, ClientId); }
        }



        public string ClientConfigPathV2
        {
            get { return string.Format("clients\\{0}\\{1}_v2", ClientType, ClientId); }
        }
        public string ClientPrivateAPMetaValue
        {
            get { return ClientFullId; }
        }

        public string ClientPrivateAPPrefix
        {
            get { return ClientFullId; }
        }

        public string ClientPrivateAPSeparator
        {
            get { return "_"; }
        }

        /// <summary>
        /// Prefix, separator, then the parts joined by the same separator: ("channels", "sms")
        /// gives "client_messaging_7_channels_sms". With no parts the result ends in a bare "_".
        /// </summary>
        public string GetPrivateApId(params string[] nameParts)
        {
            return string.Format("{0}{1}{2}", ClientPrivateAPPrefix, ClientPrivateAPSeparator, string.Join(ClientPrivateAPSeparator, nameParts));
        }

        public string GetChannelApId(string channelId)
        {
            return GetPrivateApId(ClientChannels, channelId);
        }

        public string GetAsConnectionErrorApId()
        {
            // Uses the "channels" part as well, so the result equals what
            // GetChannelApId("as_connection_err") returns.
            return GetPrivateApId(ClientChannels, ClientAsConnectionError);
        }

        public string GetInternalErrorApId(string kind)
        {
            // Error ids use the "internal-error" part instead of "channels", so they cannot take
            // the same form as channel ids.
            return GetPrivateApId(ClientInternalError, kind);
        }

        public ClientDefinition(string clientId)
        {
            ClientId = clientId;
        }
    }
}
