/*
 * Exposes the common reaction settings of a ReactionConfiguration as flat properties for a
 * property grid: mail server, GSM modem, common mail, common SMS and common sound. Every getter
 * and setter forwards straight to the matching sub-object of the configuration passed to the
 * constructor, so nothing is stored here and each edit in the grid lands in that configuration at
 * once. The attributes decide how each value is labelled, grouped, ordered, masked and edited.
 * COMPortEditor supplies the drop-down used for the serial port number, where the index picked in
 * its list becomes the port value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms.Design;
using System.Drawing.Design;

using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.GSMSMS;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.Utilities.CodeSnippets;

namespace RALROVO.JalmeDor.SCADA.Prototype.Dialogs
{
	[TypeConverter(typeof(RALROVOTypeConverter))]
	public class ReactionCommonSettings
	{
		/// <summary>
		/// Category names; properties that share one of these constants are shown together as one
		/// group in the grid.
		/// </summary>
		private const string GENERAL 		 = "General";
		private const string COMMON_MAIL     = "Common mail";
		private const string COMMON_SMS      = "Common SMS";
		private const string COMMON_SOUND    = "Common sound";
		private const string MAIL_CONFIGURATION = "Mail configuration";
		private const string GSM_SMS_CONFIGURATION = "GSM SMS configuration";

		/// <summary>
		/// Read on every property access and never replaced, so it must be non-null before the grid
		/// first queries a property; the constructor does not check it.
		/// </summary>
		private ReactionConfiguration m_parent_configuration;

		public ReactionCommonSettings(ReactionConfiguration parent_configuration)
		{
			m_parent_configuration = parent_configuration;
		}

		#region Mail server settings
		/// <summary>
		/// The mail server properties below all forward to CommonMailServerSettings.
		/// </summary>
		[DisplayName("SMTP server")]
		[Category(MAIL_CONFIGURATION)]
		[PropertyOrder(0)]
		public string MailServer
		{
			get {return m_parent_configuration.CommonMailServerSettings.Server;}
			set {m_parent_configuration.CommonMailServerSettings.Server = value;}
		}

		[DisplayName("User name")]
		[Category(MAIL_CONFIGURATION)]
		[PropertyOrder(1)]
		public string AuthenticateUser
		{
			get {return m_parent_configuration.CommonMailServerSettings.AuthenticationUser;}
			set {m_parent_configuration.CommonMailServerSettings.AuthenticationUser = value;}
		}
		
		/// <summary>
		/// PasswordPropertyText only masks the text in the grid; the value still passes through as
		/// an ordinary string.
		/// </summary>
		[DisplayName("Password")]
		[PasswordPropertyText(true)]
		[Category(MAIL_CONFIGURATION)]
		[PropertyOrder(2)]
		public string AuthenticatePassword
		{
			get {return m_parent_configuration.CommonMailServerSettings.AuthenticationPassword;}
			set {m_parent_configuration.CommonMailServerSettings.AuthenticationPassword = value;}
		}

		/// <summary>
		/// In a property grid, DefaultValue marks 25 as the value shown non-bold and restored by
		/// Reset; it does not set the initial Port.
		/// </summary>
		[DisplayName("Port")]
		[Category(MAIL_CONFIGURATION)]
		[PropertyOrder(3)]
		[DefaultValue(25)]
		public int SmtpPort
		{
			get {return m_parent_configuration.CommonMailServerSettings.Port;}
			set {m_parent_configuration.CommonMailServerSettings.Port = value;}
		}

		[DisplayName("Enable SSL")]
		[Category(MAIL_CONFIGURATION)]
		[PropertyOrder(4)]
		[DefaultValue(false)]
		public bool SmtpEnableSsl
		{
			get {return m_parent_configuration.CommonMailServerSettings.EnableSsl;}
			set {m_parent_configuration.CommonMailServerSettings.EnableSsl = value;}
		}

		[DisplayName("Security protocol")]
		[Category(MAIL_CONFIGURATION)]
		[PropertyOrder(5)]
		[DefaultValue(false)]
		public SecurityProtocolType SmtpSecurityProtocol
		{
			get {return m_parent_configuration.CommonMailServerSettings.SecurityProtocol;}
			set {m_parent_configuration.CommonMailServerSettings.SecurityProtocol = value;}
		}
		#endregion Mail server settings

		#region GSM SMS settings
		/// <summary>
		/// With COMPortEditor, picking list entry n stores n, so choosing the first entry, labelled
		/// "don't use GSM", stores 0.
		/// </summary>
		[DisplayName("Serial port")]
		[Category(GSM_SMS_CONFIGURATION)]
		[PropertyOrder(0)]
		[Editor(typeof(COMPortEditor), typeof(UITypeEditor))]
		public int ComPort
		{
			get {return m_parent_configuration.CommonGsmModemSettings.ComPort;}
			set {m_parent_configuration.CommonGsmModemSettings.ComPort = value;}
		}

		[DisplayName("Baud rate")]
		[Category(GSM_SMS_CONFIGURATION)]
		[PropertyOrder(1)]
		public int BaudRate
		{
			get {return m_parent_configuration.CommonGsmModemSettings.BaudRate;}
			set {m_parent_configuration.CommonGsmModemSettings.BaudRate = value;}
		}

		[DisplayName("PIN")]
		[Category(GSM_SMS_CONFIGURATION)]
		[PropertyOrder(2)]
		public string Pin
		{
			get {return m_parent_configuration.CommonGsmModemSettings.Pin;}
			set {m_parent_configuration.CommonGsmModemSettings.Pin = value;}
		}

		[DisplayName("Modem kind")]
		[Category(GSM_SMS_CONFIGURATION)]
		[PropertyOrder(3)]
		[DefaultValue(GSMModemKind.Siemens)]
		public GSMModemKind ModemKind
		{
			get {return m_parent_configuration.CommonGsmModemSettings.ModemKind;}
			set {m_parent_configuration.CommonGsmModemSettings.ModemKind = value;}
		}

		/// <summary>
		/// Hidden from the grid and read-only; it hands code the modem settings' Rights list rather
		/// than offering it for editing.
		/// </summary>
		[Browsable(false)]
		public ArrayList Rights
		{
			get {return m_parent_configuration.CommonGsmModemSettings.Rights;}
		}
		#endregion GSM SMS settings

		#region Mail settings
		[DisplayName("From")]
		[Category(COMMON_MAIL)]
		[PropertyOrder(0)]
		public string CommonMailFrom
		{
			get{ return m_parent_configuration.CommonMailSettings.From; }
			set{ m_parent_configuration.CommonMailSettings.From = value; }
		}

		/// <summary>
		/// "To" is backed by MailAddress, not by a property named To.
		/// </summary>
		[DisplayName("To")]
		[Category(COMMON_MAIL)]
		[PropertyOrder(1)]
		public string CommonMailTo
		{
			get{ return m_parent_configuration.CommonMailSettings.MailAddress; }
			set{ m_parent_configuration.CommonMailSettings.MailAddress = value; }
		}

		[DisplayName("Subject")]
		[Category(COMMON_MAIL)]
		[PropertyOrder(2)]
		public string CommonMailSubject
		{
			get{ return m_parent_configuration.CommonMailSettings.Subject; }
			set{ m_parent_configuration.CommonMailSettings.Subject = value; }
		}

		[DisplayName("Header")]
		[Category(COMMON_MAIL)]
		[PropertyOrder(3)]
		public string CommonMailHeader
		{
			get{ return m_parent_configuration.CommonMailSettings.MailHeader; }
			set{ m_parent_configuration.CommonMailSettings.MailHeader = value; }
		}

		[DisplayName("Footer")]
		[Category(COMMON_MAIL)]
		[PropertyOrder(4)]
		public string CommonMailFooter
		{
			get{ return m_parent_configuration.CommonMailSettings.MailFooter; }
			set{ m_parent_configuration.CommonMailSettings.MailFooter = value; }
		}

		[DisplayName("Text")]
		[Category(COMMON_MAIL)]
		[PropertyOrder(5)]
		public string CommonMailMailText
		{
			get{ return m_parent_configuration.CommonMailSettings.Text; }
			set{ m_parent_configuration.CommonMailSettings.Text = value; }
		}
		#endregion

		#region SMS settings
		/// <summary>
		/// Unlike the other groups, the SMS properties carry no PropertyOrder attribute.
		/// </summary>
		[DisplayName("Number")]
		[Category(COMMON_SMS)]
		public string  CommonSMSNumber
		{
			get{ return m_parent_configuration.CommonSMSSettings.Number; }
			set{ m_parent_configuration.CommonSMSSettings.Number = value; }
		}

		[DisplayName("Text")]
		[Category(COMMON_SMS)]
		public string CommonSMSText
		{
			get {return m_parent_configuration.CommonSMSSettings.Text;}
			set {m_parent_configuration.CommonSMSSettings.Text = value;}
		}
		#endregion SMS settings

		#region Sound settings
		/// <summary>
		/// FileNameEditor gives the grid a browse button that opens a file dialog to pick the path.
		/// </summary>
		[DisplayName("Wav file")]
		[Category(COMMON_SOUND)]
		[PropertyOrder(0)]
		[Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
		public string CommonSoundWavFile
		{
			get{ return m_parent_configuration.CommonSoundSettings.WavFile; }
			set{ m_parent_configuration.CommonSoundSettings.WavFile = value; }
		}

		[DisplayName("Repeat count")]
		[Category(COMMON_SOUND)]
		[PropertyOrder(1)]
		[Editor(typeof(Components.VariablesAccess.RepeatUnitEditor), typeof(UITypeEditor))]
		public int CommonSoundRepeatCount
		{
			get{ return m_parent_configuration.CommonSoundSettings.RepeatCount; }
			set{ m_parent_configuration.CommonSoundSettings.RepeatCount = value; }
		}

		[DisplayName("Priority")]
		[Category(COMMON_SOUND)]
		[PropertyOrder(2)]
		[DefaultValue(SoundSettings.SoundPriority.Normal)]
		public SoundSettings.SoundPriority CommonSoundPriority
		{
			get{ return m_parent_configuration.CommonSoundSettings.Priority; }
			set{ m_parent_configuration.CommonSoundSettings.Priority = value; }
		}
		#endregion Sound settings
	}

	/// <summary>
	/// Drop-down editor for an integer port number, whose list index is the value. It blocks in
	/// EditValue until a click in the list closes the drop-down, then returns the selected index.
	/// </summary>
	public class COMPortEditor : UITypeEditor
	{
		private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
		private System.Windows.Forms.ListBox m_listBox = new System.Windows.Forms.ListBox();

		/// <summary>
		/// Builds the list once per editor: entry 0 is the text item, then "1" to "99", 100 entries
		/// in all, so SelectedIndex equals the port number shown.
		/// </summary>
		public COMPortEditor()
		{		
			m_listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			m_listBox.Click += new EventHandler(m_listBox_Click);
			m_listBox.Items.Clear();

			m_listBox.Items.Add("0 - don't use GSM");
			for (int i = 1; i < 100; i++) 
				m_listBox.Items.Add(i.ToString());
		}
		/// <summary>
		/// DropDown makes the grid show an arrow button and call EditValue when it is pressed.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		/// <summary>
		/// When the grid provides no IWindowsFormsEditorService, the drop-down never opens and the
		/// incoming value is returned unchanged.
		/// </summary>
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

			if (edSvc != null) 
			{
				// Clears the previous pick so that closing the drop-down without a click keeps the
				// current value instead of reusing an old selection.
				m_listBox.SelectedIndex = -1;
				// Blocks until CloseDropDown is called, here from the list's Click handler.
				edSvc.DropDownControl(m_listBox);			
				try
				{
					// If nothing is selected, SelectedIndex is -1 and the incoming value is
					// kept.
					if (m_listBox.SelectedIndex >= 0)
						value = m_listBox.SelectedIndex;
				}
				catch
				{
				}
			}
			return value;
		}

		/// <summary>
		/// Ends the blocking DropDownControl call in EditValue; edSvc is the service that EditValue
		/// stored just before opening the list.
		/// </summary>
		private void m_listBox_Click(object sender, EventArgs e) 
		{
			edSvc.CloseDropDown();
		}
	}
}
