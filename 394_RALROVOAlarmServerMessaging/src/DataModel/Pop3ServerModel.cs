/*
 * Holds the connection settings for one POP3 mail server as a ChannelBaseModel. Host, port, user,
 * password, secure-connection mode and secure-authentication flag are each undoable, shown in the
 * property grid and validated through attributes rather than in the setters. Defaults are empty
 * strings, port 110 and secure authentication on.
 */
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.Validation;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    /// <summary>
    /// Each setting gets its own editor. SecureConnection is edited as a string enumeration and
    /// SecureAuthentication as a boolean.
    /// </summary>
    [Undoable]
    [SinglePropertyView("Host")]
    [SinglePropertyView("Port")]
    [SinglePropertyView("User")]
    [SinglePropertyView("Password")] 
    [SinglePropertyView("SecureConnection", PropertyViewType = typeof(StringEnumPropertyView))]
    [SinglePropertyView("SecureAuthentication", PropertyViewType = typeof(BoolPropertyView))]
    [SerializationGuidAttribute("E5F9136B-266B-403d-9269-54BAD3924157")]
    public class Pop3ServerModel : ChannelBaseModel
    {
        #region Pop3 server item

        private string m_Host = "";
        /// <summary>
        /// The empty default fails NotEmptyStringValidation until a host is entered.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo(PropertyViewIdentification.ToolTip, "Pop3HostTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.Name, "Pop3Host", Resources = typeof(PropertyControls))]
        [PropertyValidation(typeof(NotEmptyStringValidation))]
        
        public string Host
        {
            get { return m_Host; }
            set { DoPropertyChange(ref m_Host, "Host", value); }
        }

        /// <summary>
        /// 110 is the standard POP3 port. The 0..65535 range covers every TCP port number. An
        /// out-of-range value such as 70000 is still stored by the setter and only flagged by the
        /// validation.
        /// </summary>
        private int m_Port = 110;
        [UndoableProperty]
        [PropertyViewInfo(PropertyViewIdentification.ToolTip, "Pop3PortTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.Name, "Pop3Port", Resources = typeof(PropertyControls))]
        [PropertyValidation(typeof(RangedIntValidation), 0, 65535)]
        public int Port
        {
            get { return m_Port; }
            set { DoPropertyChange(ref m_Port, "Port", value); }
        }

        private string m_User = "";
        
        /// <summary>
        /// User and Password carry the same not-empty validation as Host, so all three start out
        /// flagged.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo(PropertyViewIdentification.ToolTip, "Pop3UserTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.Name, "Pop3User", Resources = typeof(PropertyControls))]
        [PropertyValidation(typeof(NotEmptyStringValidation))]
        public string User
        {
            get { return m_User; }
            set { DoPropertyChange(ref m_User, "User", value); }
        }

        private string m_Password = "";
        
        [UndoableProperty]
        [PropertyViewInfo(PropertyViewIdentification.ToolTip, "Pop3PasswordTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.Name, "Pop3Password", Resources = typeof(PropertyControls))]
        [PropertyValidation(typeof(NotEmptyStringValidation))]
        public string Password
        {
            get { return m_Password; }
            set { DoPropertyChange(ref m_Password, "Password", value); }
        }


        private string m_SecureConnection = "";

        /// <summary>
        /// The only values the validation accepts are "ssl" and "ssh"; anything else is stored but
        /// shown with the "NotInEnumeration" hint.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo(PropertyViewIdentification.ToolTip, "Pop3SecConnectionTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.Name, "Pop3SecConnection", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.InvalidTypeHint, "NotInEnumeration", Resources = typeof(Messages))]
        [PropertyValidation(typeof(EnumeratedValidation<string>), "ssl", "ssh")]
        public string SecureConnection
        {
            get { return m_SecureConnection; }
            set { DoPropertyChange(ref m_SecureConnection, "SecureConnection", value); }
        }

        /// <summary>
        /// Secure authentication starts enabled for a new server entry.
        /// </summary>
        private bool m_SecureAuthentication = true;

        [UndoableProperty]
        [PropertyViewInfo(PropertyViewIdentification.ToolTip, "Pop3SecConnAuthTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo(PropertyViewIdentification.Name, "Pop3SecConnAuth", Resources = typeof(PropertyControls))]
        public bool SecureAuthentication
        {
            get { return m_SecureAuthentication; }
            set { DoPropertyChange(ref m_SecureAuthentication, "SecureAuthentication", value); }
        }

        #endregion
    }
}
