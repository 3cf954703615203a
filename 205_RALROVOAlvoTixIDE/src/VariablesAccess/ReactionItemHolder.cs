/*
 * Adapts one reaction definition for display and editing in a property grid. Each public property
 * reads or writes a field of the wrapped definition or of its mail, SMS and sound settings, so
 * grid edits change that definition directly, with no copy or commit step. Category attributes
 * group the properties under the string constants below. Editor attributes attach a file chooser
 * for the WAV path and a drop-down list for the repeat count.
 */
using System.ComponentModel;
using System.Windows.Forms;

using RALROVO.AlvoTix.AlarmsRepository.Configuration;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
    public class ReactionItemHolder
    {
        /// <summary>
        /// Category names used by the attributes; the grid groups together properties whose
        /// Category text matches.
        /// </summary>
        const string GENERAL = "General";
        const string INDIVIDUAL_MAIL = "Individual mail";
        const string INDIVIDUAL_SMS = "Individual SMS";
        const string INDIVIDUAL_SOUND = "Individual sound";
        const string COMMON_MAIL = "Common mail";
        const string COMMON_SMS = "Common SMS";
        const string COMMON_SOUND = "Common sound";
        const string MAIL_CONFIGURATION = "Mail configuration";
//---------------------------------------------------------------------------
        ReactionDefinition m_definition;
        ReactionConfiguration m_parent_configuration;
//---------------------------------------------------------------------------
        public ReactionItemHolder(ReactionDefinition def,
                                  ReactionConfiguration parent_configuration) {
            
            // Both references are stored as given, without a null check, so a null definition
            // fails only when a property is first read or written.
            m_definition = def;
            m_parent_configuration = parent_configuration;
        }

        #region General
        [Category(GENERAL)]
        public string VariableName {
            // Built anew on every read from the variable's prefix and engine name, e.g. prefix
            // "Tank" and name "Level" give "Tank.Level"; with no setter, the grid shows it
            // read-only.
            get {
                return m_definition.Variable.VariableNamePrefix + "." +
                       m_definition.Variable.EngineVariable.Name;
            }
        }
        [Category(GENERAL)]
        public string UserDescription {
            get { return m_definition.VariableDescription; }
            set { m_definition.VariableDescription = value; }
        }
        /// <summary>
        /// Hidden from the grid; each read fetches the engine variable's current 64-bit value and
        /// formats it as decimal text, so the result is never cached.
        /// </summary>
        [Browsable(false)]
        public string CurrentState {
            get { 
                return m_definition.Variable.EngineVariable.GetInt64Value().ToString();
            }
        }

        /// <summary>
        /// This and the next two properties set the Mode of the mail, SMS and sound settings in
        /// turn; DefaultValue lets the grid show Default in normal type, show other values in bold
        /// and reset a value to Default.
        /// </summary>
        [Category(GENERAL)]
        [DefaultValue(UsedSettings.Default)]
        public UsedSettings MailMode {
            get { return m_definition.MailSettings.Mode; }
            set { m_definition.MailSettings.Mode = value; }
        }
        [DefaultValue(UsedSettings.Default)]
        [Category(GENERAL)]
        public UsedSettings SMSMode {
            get { return m_definition.SMSSettings.Mode; }
            set { m_definition.SMSSettings.Mode = value; }
        }
        [DefaultValue(UsedSettings.Default)]
        [Category(GENERAL)]
        public UsedSettings SoundMode {
            get { return m_definition.SoundSettings.Mode; }
            set { m_definition.SoundSettings.Mode = value; }
        }
        #endregion General

        #region Individual mail
        [Category(INDIVIDUAL_MAIL)]
        public string From {
            get { return m_definition.MailSettings.From; }
            set { m_definition.MailSettings.From = value; }
        }
        [Category(INDIVIDUAL_MAIL)]
        public string To {
            // Shown in the grid as To but stored in the settings' MailAddress field.
            get { return m_definition.MailSettings.MailAddress; }
            set { m_definition.MailSettings.MailAddress = value; }
        }
        [Category(INDIVIDUAL_MAIL)]
        public string Subject {
            get { return m_definition.MailSettings.Subject; }
            set { m_definition.MailSettings.Subject = value; }
        }
        [Category(INDIVIDUAL_MAIL)]
        public string Header {
            get { return m_definition.MailSettings.MailHeader; }
            set { m_definition.MailSettings.MailHeader = value; }
        }
        [Category(INDIVIDUAL_MAIL)]
        public string Footer {
            get { return m_definition.MailSettings.MailFooter; }
            set { m_definition.MailSettings.MailFooter = value; }
        }
        [Category(INDIVIDUAL_MAIL)]
        public string MailText {
            get { return m_definition.MailSettings.Text; }
            set { m_definition.MailSettings.Text = value; }
        }
        #endregion Individual mail

        #region Individual SMS
        [Category(INDIVIDUAL_SMS)]
        public string Number {
            get { return m_definition.SMSSettings.Number; }
            set { m_definition.SMSSettings.Number = value; }
        }
        [Category(INDIVIDUAL_SMS)]
        public string Text {
            get { return m_definition.SMSSettings.Text; }
            set { m_definition.SMSSettings.Text = value; }
        }
        #endregion Individual SMS

        #region Individual sound
        [Category(INDIVIDUAL_SOUND)]
        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string WavFile {
            get { return m_definition.SoundSettings.WavFile; }
            set { m_definition.SoundSettings.WavFile = value; }
        }

        /// <summary>
        /// The drop-down editor offers 1, 2, 3, 5, 10, 20 and Infinite, which is stored as -1.
        /// </summary>
        [Category(INDIVIDUAL_SOUND)]
        [Editor(typeof(RepeatUnitEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public int RepeatCount {
            get { return m_definition.SoundSettings.RepeatCount; }
            set { m_definition.SoundSettings.RepeatCount = value;}
        }
        [Category(INDIVIDUAL_SOUND)]
        [DefaultValue(SoundSettings.SoundPriority.Normal)]
        public SoundSettings.SoundPriority Priority {
            get {return m_definition.SoundSettings.Priority; }
            set { m_definition.SoundSettings.Priority = value; }
        }
        #endregion Individual sound
    }
}
