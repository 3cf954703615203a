/*
 * Holds the SMTP settings of an alarm channel: host, port, an authentication switch with username
 * and password, and switches for SSL and certificate validation. Each value lives in a static
 * property definition flagged as persistent, affecting document state and notifying on its source
 * path, and the instance properties are thin wrappers over the definitions' Get and Set. The
 * constructor seeds host, port and credential defaults, and ToString returns a localized one-line
 * summary that includes the username only when authentication is enabled.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	[SerializationGuid("FA6BFE27-C40D-4E2F-BB60-315E537D6E8B")]
	public class AlarmChannelSmtpParameters : AlarmChannelParameters
	{
		#region Properties

		[ItemDefinition]
		[Definition(typeof(AlarmChannelSmtpParameters))] 
		public static readonly PropertyDefinitionBase<string> HostProperty = PropertyDefinitions.DefineSimple<string>(
			"Controller.AlarmsChannelSmtpParameters.Host", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public string Host
		{
			get => HostProperty.Get(this);
			set => HostProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelSmtpParameters))]
		public static readonly PropertyDefinitionBase<ushort> PortProperty = PropertyDefinitions.DefineSimple<ushort>(
			"Controller.AlarmsChannelSmtpParameters.Port", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public ushort Port
		{
			get => PortProperty.Get(this);
			set => PortProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelSmtpParameters))]
		public static readonly PropertyDefinitionBase<bool> UseAuthenticationProperty = PropertyDefinitions.DefineSimple<bool>(
			"Controller.AlarmsChannelSmtpParameters.UseAuthentication", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public bool UseAuthentication
		{
			get => UseAuthenticationProperty.Get(this);
			set => UseAuthenticationProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelSmtpParameters))]
		public static readonly PropertyDefinitionBase<string> UsernameProperty = PropertyDefinitions.DefineSimple<string>(
			"Controller.AlarmsChannelSmtpParameters.Username", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public string Username
		{
			get => UsernameProperty.Get(this);
			set => UsernameProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelSmtpParameters))]
		public static readonly PropertyDefinitionBase<string> PasswordProperty = PropertyDefinitions.DefineSimple<string>(
			"Controller.AlarmsChannelSmtpParameters.Password", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public string Password
		{
			get => PasswordProperty.Get(this);
			set => PasswordProperty.Set(this, value);
		}

		[ItemDefinition]
		[Definition(typeof(AlarmChannelSmtpParameters))]
		public static readonly PropertyDefinitionBase<bool> UseSslProperty = PropertyDefinitions.DefineSimple<bool>(
			"Controller.AlarmsChannelSmtpParameters.UseSsl", default,
			flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

		public bool UseSsl
		{
			get => UseSslProperty.Get(this);
			set => UseSslProperty.Set(this, value);
		}

        [ItemDefinition]
        [Definition(typeof(AlarmChannelSmtpParameters))]
        public static readonly PropertyDefinitionBase<bool> CertificateValidationProperty = PropertyDefinitions.DefineSimple<bool>(
            "Controller.AlarmsChannelSmtpParameters.CertificateValidation", default,
            flags: PropertyFlags.AffectsDocumentState | PropertyFlags.IsPersistent | PropertyFlags.NotifyOnSourcePath);

        public bool CertificateValidation
        {
            get => CertificateValidationProperty.Get(this);
            set => CertificateValidationProperty.Set(this, value);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Port 25 is the standard SMTP port. Username and password start as empty strings rather
        /// than the null default of their definitions, so both text values are non-null on a new
        /// instance.
        /// </summary>
        public AlarmChannelSmtpParameters()
		{
			Host = "smtp.domain.com";
			Port = 25;
			UseAuthentication = false;
			Username = "";
			Password = "";
		}

		#endregion

		public override string ToString()
		{
			// The password never appears in the summary. With authentication on, the untranslated
			// result for host h and port 25 is "Host: h:25, Username: u"; otherwise it is "Host:
			// h:25".
			if (UseAuthentication)
				return string.Format(GT._("Host: {0}:{1}, Username: {2}"), Host, Port, Username);
			return string.Format(GT._("Host: {0}:{1}"), Host, Port);
		}
	}
}
