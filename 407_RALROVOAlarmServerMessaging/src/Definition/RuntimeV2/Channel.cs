/*
 * Holds the messaging channel settings that are saved in the client configuration, one subclass
 * for each transport. Each subclass marks its Type as Channel through the shared constructor.
 * ReadFrom and WriteTo both call the base class first, so the inherited node data is handled
 * before the subclass settings. All settings are attributes in a single namespace, and ReadFrom
 * supplies a default for each attribute that is missing. Those read defaults can differ from the
 * field initializers, which apply only to objects created in code.
 */
using System;
using RALROVO.Core.VisitorPattern;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.GSMSMS;
using System.IO.Ports;

namespace RALROVO.AlarmServer.Messaging.Definition.RuntimeV2
{
    /// <summary>
    /// Base for every transport. Its constructor sets Type, so a channel never keeps the Invalid
    /// type that Validator2 reports.
    /// </summary>
    public class Channel : Variable
    {
        public Channel()
        {
            Type = VariableType.Channel;
        }
    }

    /// <summary>
    /// Serial-port and modem settings. The SerializationGuid on each class is what the serializer
    /// stores, so changing it separates the class from configurations that were already saved.
    /// </summary>
    [SerializationGuid("F086B416-59D3-4262-8588-0A3F4F8A721A")]
    public class GsmChannel : Channel
    {
        public GSMModemKind ModemType = GSMModemKind.FastModem;
        public int Pin;
        public bool UsePin;
        public string PortName = "1";
        public Handshake HandShake = Handshake.None;
        public Parity Parity = Parity.None;
        /// <summary>
        /// Has no initializer, so a GsmChannel created in code starts with the enum's zero value. A
        /// channel that is read and has no "sbits" attribute gets StopBits.One instead.
        /// </summary>
        public StopBits StopBits;
        public int BaudRate = 9600;
        public int DataBits = 8;
        public int PortMode = 0;
        public string ModemPorts = "1";

        /// <summary>
        /// The node name used when the configuration does not give one.
        /// </summary>
        protected override string DefaultName { get { return "gsm"; } }
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            ModemType = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "mtype", GSMModemKind.FastModem);
            Pin = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "pin", 0);
            UsePin = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "usepin", true);
            // When "portname" is missing the read default is "0", while a new object starts with
            // "1".
            PortName = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "portname", "0");
            HandShake = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "hshk", Handshake.None);
            Parity = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "par", Parity.None);
            StopBits = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "sbits", StopBits.One);
            BaudRate = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "brate", 9600);
            DataBits = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "dbits", 8);
            PortMode = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "pmode", 0);
            // The default is the PortName just read, so this line must stay after the "portname"
            // read. A configuration without "modemports" ends up with ModemPorts equal to
            // PortName.
            ModemPorts = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "modemports", PortName);
        }
        /// <summary>
        /// The attribute keys must stay the same as in ReadFrom. Every field is written, even when
        /// it equals its default, so reading back needs no defaults.
        /// </summary>
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "mtype", ModemType);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "pin", Pin);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "usepin", UsePin);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "portname", PortName);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "hshk", HandShake);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "par", Parity);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "sbits", StopBits);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "brate", BaudRate);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "dbits", DataBits);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "pmode", PortMode);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "modemports", ModemPorts);
        }


        /// <summary>
        /// Adds nothing. Type is set by the Channel constructor, and the field initializers run
        /// before it.
        /// </summary>
        public GsmChannel()
        { }
    }
    /// <summary>
    /// Settings for sending mail. Authentication can be done with a user name and password, or with
    /// the OAuth2 fields (client id, secret, scopes, refresh token) when UseOAuth2 is set.
    /// </summary>
    [SerializationGuid("411B2EE8-8761-46e4-A803-0D3330D9650D")]
    public class MailChannel : Channel
    {
        public string Host;
        public int Port;
        public string Sender;
        public string User;
        public string Password;
        public bool UseAuthentication;
        /// <summary>
        /// Stored as a free string, not an enum. ReadFrom supplies "ssl" when the attribute is
        /// missing.
        /// </summary>
        public string SecureConnection;
        public bool SecureAuthentication;
        public bool UseOAuth2;
        /// <summary>
        /// Belongs to the mail account's OAuth2 settings and is separate from
        /// ClientDefinition.ClientId.
        /// </summary>
        public string ClientId;
        public string ClientSecret;
        public string Scopes;
        public string RefreshToken;

        protected override string DefaultName { get { return "smtp"; } }
        /// <summary>
        /// Apart from the strings, the defaults on read are port 25, authentication on, secure
        /// authentication on, a secure connection of "ssl" and OAuth2 off. Missing string settings
        /// become empty strings, never null.
        /// </summary>
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Host = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "host", "");
            Port = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "port", 25);
            Sender = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "sender", "");
            User = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "username", "");
            Password = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "password", "");
            UseAuthentication = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "useAuthentication", true);
            SecureAuthentication = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "secureAuthentication", true);
            SecureConnection = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "secureConnection", "ssl");
            // A configuration that has no "useOAuth2" attribute is read as not using OAuth2, so it
            // keeps the user-name and password settings.
            UseOAuth2 = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "useOAuth2", false);
            ClientId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "clientId", "");
            ClientSecret = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "clientSecret", "");
            Scopes = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "scopes", "");
            RefreshToken = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "refreshToken", "");
        }
        /// <summary>
        /// The keys mirror ReadFrom one for one. A field added to one method must be added to the
        /// other, or its value is lost on the round trip.
        /// </summary>
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "host", Host);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "port", Port);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "sender", Sender);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "username", User);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "password", Password);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "useAuthentication", UseAuthentication);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "secureAuthentication", SecureAuthentication);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "secureConnection", SecureConnection);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "useOAuth2", UseOAuth2);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "clientId", ClientId);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "clientSecret", ClientSecret);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "scopes", Scopes);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "refreshToken", RefreshToken);
        }
    }

    /// <summary>
    /// Keeps only a host and an access code. Both are read as empty strings when missing.
    /// </summary>
    [SerializationGuid("64C9CB56-5B00-4B1D-AF21-AF907A5E1350")]
    public class TelrirelWebServiceChannel : Channel
    {
        public string Host;
        public string AccessCode;
        protected override string DefaultName { get { return "telrirelWs"; } }
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Host = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "host", "");
            AccessCode = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "accessCode", "");
        }
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "host", Host);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "accessCode", AccessCode);
        }
    }


    /// <summary>
    /// Stores no settings of its own. Only the inherited node data and the name "skype" are saved.
    /// </summary>
    [SerializationGuid("69344324-5CDA-48a9-8C30-E6CB05313465")]
    public class SkypeChannel : Channel
    {
        protected override string DefaultName { get { return "skype"; } }
    }


    /// <summary>
    /// The fields start as empty strings. ReadFrom also falls back to empty strings, so a new
    /// object and one read without these attributes look the same.
    /// </summary>
    [SerializationGuid("0478BC54-C7A8-4f58-8353-1BB3A104D7CC")]
    public class TwitterChannel : Channel
    {
        public string Name = "";
        public string Password = "";

        protected override string DefaultName { get { return "twitter"; } }
        /// <summary>
        /// The short keys "nm" and "pswd" are the stored attribute names. Renaming them would make
        /// older configurations read as empty.
        /// </summary>
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Name = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "nm", string.Empty);
            Password = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "pswd", string.Empty);
        }
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "nm", Name);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/config/alarm-server-client/messaging", "pswd", Password);
        }
    }
}
