/*
 * Describes an SMTP server channel as undoable properties shown in a property grid: host, port,
 * login, secure connection choice and sender address. Validation or rule sets are attached to them
 * through attributes. Setters go through the inherited DoPropertyChange. ReadFromCore and
 * WriteToCore store every property as an attribute after the base channel has handled its own. The
 * attribute keys in the two methods must stay paired, or a saved server will not load back with
 * the same settings.
 */
using System;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.Validation;
using RALROVO.DataModel.PropertyGridViews;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    /// <summary>
    /// Three entries name a view type: a string-enum view for SecureConnection, a bool view for
    /// SecureAuthentication and a mail view from SpecialViews for Sender. The other five name no
    /// view type.
    /// </summary>
    [Undoable]
    [SinglePropertyView("Host")]
    [SinglePropertyView("UseAuthentication")]
    [SinglePropertyView("Port")]
    [SinglePropertyView("User")]
    [SinglePropertyView("Password")]
    [SinglePropertyView("SecureConnection", PropertyViewType = typeof(StringEnumPropertyView))]
    [SinglePropertyView("SecureAuthentication", PropertyViewType = typeof(BoolPropertyView))]
    [SinglePropertyView("Sender", PropertyViewType = typeof(SpecialViews.ComplMailPropertyView))]
    [SerializationGuid("44577847-B856-497d-B1F8-91858215D173")]
    public class SmtpServerModel : ChannelBaseModel
    {
        // XML Attributes

        private string m_Host = "";
        
        /// <summary>
        /// Hostname of smtp server.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SmtpHostTooltip", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "SmtpHost", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        [PropertyValidation(typeof(NotEmptyStringValidation))]
        public string Host
        {
            get { return m_Host; }
            set { DoPropertyChange(ref m_Host, "Host", value); }
        }

        /// <summary>
        /// A new model starts at -1, while ReadFromCore falls back to 25. RangedIntValidation is
        /// given the bounds 0 and 65535, which is the span of a TCP port number.
        /// </summary>
        private int m_Port = -1;

        /// <summary>
        /// The port to connect with on the smtp server.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SmtpPortTooltip", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "SmtpPort", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        [PropertyValidation(typeof(RangedIntValidation), Parameters = new object[] { 0, 65535 })]
        public int Port
        {
            get { return m_Port; }
            set { DoPropertyChange(ref m_Port, "Port", value); }
        }

        /// <summary>
        /// User and Password share the SmtpRules rule set. Both sit in the authentication group
        /// with UseAuthentication and Sender.
        /// </summary>
        private string m_User = "";

        /// <summary>
        /// Username for smtp server authentication
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SmtpUserTooltip", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "SmtpUser", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupAuthentication", Resources = typeof(Resources.PropertyControls))]
        [PropertyRules(typeof(PropertyRules.SmtpRules))]
        public string User
        {
            get { return m_User; }
            set { DoPropertyChange(ref m_User, "User", value); }
        }

        private string m_Password = "";

        /// <summary>
        /// Password for smtp server authentication.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SmtpPasswordTooltip", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "SmtpPassword", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupAuthentication", Resources = typeof(Resources.PropertyControls))]
        [PropertyRules(typeof(PropertyRules.SmtpRules))]
        public string Password
        {
            get { return m_Password; }
            set { DoPropertyChange(ref m_Password, "Password", value); }
        }

        /// <summary>
        /// EnumeratedValidation&lt;string&gt; is given exactly "ssl" and "ssh". The initial value
        /// and the read fallback are both "ssl". The InvalidTypeHint entry points at
        /// NotInEnumeration in the Messages resources.
        /// </summary>
        private string m_SecureConnection = "ssl";

        /// <summary>
        /// type of avaiable secure connections. "ssl" and "ssh".
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SmtpSecConnectionTooltip", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "SmtpSecConnection", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("InvalidTypeHint", "NotInEnumeration", Resources = typeof(Resources.Messages))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        [PropertyValidation(typeof(EnumeratedValidation<string>), Parameters = new object[] { new string[] { "ssl", "ssh" } })]
        public string SecureConnection
        {
            get { return m_SecureConnection; }
            set { DoPropertyChange(ref m_SecureConnection, "SecureConnection", value); }
        }

        /// <summary>
        /// SecureAuthentication and UseAuthentication both start true and both use true as their
        /// read fallback.
        /// </summary>
        private bool m_SecureAuthentication = true;

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SmtpSecConnAuthTooltip", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "SmtpSecConnAuth", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(Resources.PropertyControls))]
        public bool SecureAuthentication
        {
            get { return m_SecureAuthentication; }
            set { DoPropertyChange(ref m_SecureAuthentication, "SecureAuthentication", value); }
        }
        private bool m_UseAuthentication = true;

        /// <summary>
        /// Use authentication for smtp server.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SmtpUseAuthTooltip", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "SmtpUseAuth", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupAuthentication", Resources = typeof(Resources.PropertyControls))]
        public bool UseAuthentication
        {
            get { return m_UseAuthentication; }
            set { DoPropertyChange(ref m_UseAuthentication, "UseAuthentication", value); }
        }

        /// <summary>
        /// Sender starts empty and falls back to empty on read. MailValidation is attached to it,
        /// and its editor is the mail view named in the class attributes.
        /// </summary>
        private string m_Sender = "";
        /// <summary>
        /// The email address of the sender.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SmtpSenderTooltip", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Name", "SmtpSender", Resources = typeof(Resources.PropertyControls))]
        [PropertyViewInfo("Group", "GroupAuthentication", Resources = typeof(Resources.PropertyControls))]
        [PropertyValidation(typeof(MailValidation))]
        public string Sender
        {
            get { return m_Sender; }
            set { DoPropertyChange(ref m_Sender, "Sender", value); }
        }

        #region overrides for reading, writing

        /// <summary>
        /// Reads the model from the given persistence source.
        /// </summary>
        /// <param name="reader">Reader to read model from persistence source.</param>
        protected override void ReadFromCore(IReader reader)
        {
            // call base.ReadFromCore(reader) to let base class read its attributes
            base.ReadFromCore(reader);

            // Host, Port, Sender, User, Password and UseAuthentication are written straight into
            // their fields, so loading them does not go through DoPropertyChange.
            // SecureAuthentication and SecureConnection below are loaded through their setters
            // instead.
            m_Host = reader.ReadValueAsAttribute("todo", "host", String.Empty);
            m_Port = reader.ReadValueAsAttribute("todo", "port", 25);
            m_Sender = reader.ReadValueAsAttribute("todo", "sender", String.Empty);
            m_User = reader.ReadValueAsAttribute("todo", "username", String.Empty);
            m_Password = reader.ReadValueAsAttribute("todo", "password", String.Empty);
            m_UseAuthentication = reader.ReadValueAsAttribute("todo", "useauth", true);
            SecureAuthentication = reader.ReadValueAsAttribute("todo", "secureAuthentication", true);
            SecureConnection = reader.ReadValueAsAttribute("todo", "secureConnection", "ssl");
        }

        /// <summary>
        /// Writes the model to the given persistence source.
        /// </summary>
        /// <param name="writer">Writer to write model to persistence source.</param>
        protected override void WriteToCore(IWriter writer)
        {
            // The base write comes first. Each key written below matches one read in ReadFromCore;
            // note that "username" backs User and "useauth" backs UseAuthentication.
            base.WriteToCore(writer);
            writer.WriteValueAsAttribute("todo", "host", Host);
            writer.WriteValueAsAttribute("todo", "port", Port);
            writer.WriteValueAsAttribute("todo", "sender", Sender);
            writer.WriteValueAsAttribute("todo", "username", User);
            writer.WriteValueAsAttribute("todo", "password", Password);
            writer.WriteValueAsAttribute("todo", "useauth", UseAuthentication);
            writer.WriteValueAsAttribute("todo", "secureAuthentication", SecureAuthentication);
            writer.WriteValueAsAttribute("todo", "secureConnection", SecureConnection);
        } 
        #endregion

    }
}
