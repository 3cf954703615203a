/*
 * Presents one reaction definition in a property grid by mapping each property onto the
 * definition's variable, connection, description and mail, SMS and sound settings. Getters read
 * from the wrapped definition and setters assign into it, so edits made in the grid end up in the
 * object held here. Attributes set the grid layout: Category groups the properties, PropertyOrder
 * numbers restart at 0 in each category, and Browsable(false) hides the definition itself and the
 * current value. The definition and the parent configuration are fixed at construction, and no
 * member replaces them.
 */
using System;
using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.Utilities.CodeSnippets;
using System.ComponentModel;

namespace RALROVO.JalmeDor.SCADA.Prototype.Components.VariablesAccess {
    [TypeConverter(typeof(RALROVOTypeConverter))]
    public class ReactionItemHolder {
        /// <summary>
        /// Category labels for the grid; the General and Individual ones group the properties
        /// below.
        /// </summary>
        private const String GENERAL = "General";

        private const String INDIVIDUAL_MAIL = "Individual mail";
        private const String INDIVIDUAL_SMS = "Individual SMS";
        private const String INDIVIDUAL_SOUND = "Individual sound";

        private const String COMMON_MAIL = "Common mail";
        private const String COMMON_SMS = "Common SMS";
        private const String COMMON_SOUND = "Common sound";

        private const String MAIL_CONFIGURATION = "Mail configuration";
        private const String GSM_SMS_CONFIGURATION = "GSM SMS configuration";

        /// <summary>
        /// Set once by the constructor and read by every property, so it must not be null or each
        /// getter throws.
        /// </summary>
        private ReactionDefinition m_definition;
        private ReactionConfiguration m_parent_configuration;


        [Browsable(false)]
        public ReactionDefinition ReactionDefinition {
            get {
                return m_definition;
            }
        }

        public ReactionItemHolder(ReactionDefinition def, ReactionConfiguration parent_configuration) {
            m_definition = def;
            m_parent_configuration = parent_configuration;
        }

        /// <summary>
        /// Joins the prefix and the engine variable name with a dot only when the prefix is
        /// non-empty. For example, prefix "Line1" and name "Pump" give "Line1.Pump", and an empty
        /// prefix gives just "Pump". The property has no setter, so the grid shows it as read-only.
        /// </summary>
        [DisplayName("Variable name")]
        [PropertyOrder(0)]
        [Category(GENERAL)]
        public String VariableName {
            get {
                return m_definition.Variable.VariableNamePrefix + (m_definition.Variable.VariableNamePrefix.Length > 0 ? "." : "") + m_definition.Variable.EngineVariable.Name;
            }
        }

        /// <summary>
        /// Read-only connection identifier taken straight from the definition.
        /// </summary>
        [DisplayName("Connection")]
        [PropertyOrder(1)]
        [Category(GENERAL)]
        public String ConnectionId {
            get {
                return m_definition.ConnectionID;
            }
        }

        /// <summary>
        /// Writable description; RefreshProperties.Repaint makes the grid repaint its entries after
        /// each edit.
        /// </summary>
        [DisplayName("Description")]
        [PropertyOrder(2)]
        [Category(GENERAL)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public String UserDescription {
            get {
                return m_definition.VariableDescription;
            }
            set {
                m_definition.VariableDescription = value;
            }
        }

        /// <summary>
        /// Hidden from the grid; returns the engine variable's value, read as a 64-bit integer, as
        /// decimal text, so 42 becomes "42".
        /// </summary>
        [Browsable(false)]
        public String CurrentState {
            get {
                return m_definition.Variable.EngineVariable.GetInt64Value().ToString();
            }
        }

        /// <summary>
        /// Chooses which settings the mail reaction uses. DefaultValue names default(UsedSettings),
        /// the enum's zero value, so the grid shows other values in bold and Reset sets the zero
        /// value back.
        /// </summary>
        [DisplayName("Mail settings")]
        [PropertyOrder(3)]
        [Category(GENERAL)]
        [DefaultValue(default(UsedSettings))]
        public UsedSettings MailMode {
            get {
                return m_definition.MailSettings.Mode;
            }
            set {
                m_definition.MailSettings.Mode = value;
            }
        }

        [DisplayName("SMS settings")]
        [PropertyOrder(4)]
        [Category(GENERAL)]
        [DefaultValue(default(UsedSettings))]
        public UsedSettings SMSMode {
            get {
                return m_definition.SMSSettings.Mode;
            }
            set {
                m_definition.SMSSettings.Mode = value;
            }
        }

        [DisplayName("Sound settings")]
        [PropertyOrder(5)]
        [Category(GENERAL)]
        [DefaultValue(default(UsedSettings))]
        public UsedSettings SoundMode {
            get {
                return m_definition.SoundSettings.Mode;
            }
            set {
                m_definition.SoundSettings.Mode = value;
            }
        }


        /// <summary>
        /// Each individual mail field maps to one MailSettings member; the grid entry "To" reads
        /// and writes MailAddress.
        /// </summary>
        [DisplayName("From")]
        [Category(INDIVIDUAL_MAIL)]
        [PropertyOrder(0)]
        public String From {
            get {
                return m_definition.MailSettings.From;
            }
            set {
                m_definition.MailSettings.From = value;
            }
        }

        [DisplayName("To")]
        [Category(INDIVIDUAL_MAIL)]
        [PropertyOrder(1)]
        public String To {
            get {
                return m_definition.MailSettings.MailAddress;
            }
            set {
                m_definition.MailSettings.MailAddress = value;
            }
        }

        [DisplayName("Subject")]
        [Category(INDIVIDUAL_MAIL)]
        [PropertyOrder(2)]
        public String Subject {
            get {
                return m_definition.MailSettings.Subject;
            }
            set {
                m_definition.MailSettings.Subject = value;
            }
        }

        [DisplayName("Header")]
        [Category(INDIVIDUAL_MAIL)]
        [PropertyOrder(3)]
        public String Header {
            get {
                return m_definition.MailSettings.MailHeader;
            }
            set {
                m_definition.MailSettings.MailHeader = value;
            }
        }

        [DisplayName("Footer")]
        [Category(INDIVIDUAL_MAIL)]
        [PropertyOrder(4)]
        public String Footer {
            get {
                return m_definition.MailSettings.MailFooter;
            }
            set {
                m_definition.MailSettings.MailFooter = value;
            }
        }

        /// <summary>
        /// This property and the SMS Text property both display as "Text", and their categories
        /// tell them apart in the grid.
        /// </summary>
        [DisplayName("Text")]
        [Category(INDIVIDUAL_MAIL)]
        [PropertyOrder(5)]
        public String MailText {
            get {
                return m_definition.MailSettings.Text;
            }
            set {
                m_definition.MailSettings.Text = value;
            }
        }


        /// <summary>
        /// SMS fields map to SMSSettings; Number and Text are stored exactly as given, with no
        /// format check here.
        /// </summary>
        [DisplayName("Number")]
        [Category(INDIVIDUAL_SMS)]
        [PropertyOrder(0)]
        public String Number {
            get {
                return m_definition.SMSSettings.Number;
            }
            set {
                m_definition.SMSSettings.Number = value;
            }
        }

        [DisplayName("Text")]
        [Category(INDIVIDUAL_SMS)]
        [PropertyOrder(1)]
        public String Text {
            get {
                return m_definition.SMSSettings.Text;
            }
            set {
                m_definition.SMSSettings.Text = value;
            }
        }


        /// <summary>
        /// Edited with the standard Windows Forms file-name dialog; the chosen path is stored as it
        /// is.
        /// </summary>
        [DisplayName("Wav file")]
        [Category(INDIVIDUAL_SOUND)]
        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [PropertyOrder(0)]
        public String WavFile {
            get {
                return m_definition.SoundSettings.WavFile;
            }
            set {
                m_definition.SoundSettings.WavFile = value;
            }
        }

        /// <summary>
        /// Edited with RepeatUnitEditor's drop-down, which writes -1 for "Infinite" and the listed
        /// count otherwise. A number typed into the grid is set directly.
        /// </summary>
        [DisplayName("Repeat count")]
        [Category(INDIVIDUAL_SOUND)]
        [Editor(typeof(RepeatUnitEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [PropertyOrder(1)]
        public Int32 RepeatCount {
            get {
                return m_definition.SoundSettings.RepeatCount;
            }
            set {
                m_definition.SoundSettings.RepeatCount = value;
            }
        }

        /// <summary>
        /// DefaultValue is Normal, so the grid shows any other priority in bold and Reset puts
        /// Normal back.
        /// </summary>
        [DisplayName("Priority")]
        [Category(INDIVIDUAL_SOUND)]
        [DefaultValue(SoundSettings.SoundPriority.Normal)]
        [PropertyOrder(2)]
        public SoundSettings.SoundPriority Priority {
            get {
                return m_definition.SoundSettings.Priority;
            }
            set {
                m_definition.SoundSettings.Priority = value;
            }
        }
    }
}
