/*
 * Describes the settings grouped under the RuntimePart.TorsaRix names: an address string, an
 * update period, credentials, an enable switch and a certificate-validation switch. It uses the
 * same two-key scheme as SscpParameters: the constructor picks the plain or SSL key, and every
 * definition except CertificateValidation is tagged with both. Instance properties forward to the
 * static definitions with this object as owner.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class TorsaRixParameters : ItemParameters
    {
        /// <summary>
        /// The keys mirror the Sscp pair, and only the SSL key adds CertificateValidation.
        /// </summary>
        public const string TorsaRixParametersKey = "config.param.torsarixparameters";
        public const string TorsaRixParametersSslKey = "config.param.torsarixparametersssl";

        [ItemDefinition]
        [Definition(TorsaRixParametersKey)]
        [Definition(TorsaRixParametersSslKey)]
        public static readonly PropertyDefinitionBase<string> UrlProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.TorsaRix.Url",
                "",
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// A ushort defaulting to 5, so it holds 0..65535. No range check is made in this class.
        /// </summary>
        [ItemDefinition]
        [Definition(TorsaRixParametersKey)]
        [Definition(TorsaRixParametersSslKey)]
        public static readonly PropertyDefinitionBase<ushort> UpdatePeriodMinuteProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.TorsaRix.UpdatePeriodMinute",
                (ushort)5,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(TorsaRixParametersKey)]
        [Definition(TorsaRixParametersSslKey)]
        public static readonly PropertyDefinitionBase<string> UsernameProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.TorsaRix.Username",
                "",
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(TorsaRixParametersKey)]
        [Definition(TorsaRixParametersSslKey)]
        public static readonly PropertyDefinitionBase<string> PasswordProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.TorsaRix.Password",
                "",
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// Defaults to false, so a new instance describes a disabled setup until Enable is
        /// assigned.
        /// </summary>
        [ItemDefinition]
        [Definition(TorsaRixParametersKey)]
        [Definition(TorsaRixParametersSslKey)]
        public static readonly PropertyDefinitionBase<bool> EnableProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.TorsaRix.Enabled",
                false,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// Tagged with the SSL key only, so it belongs to instances built with supportSsl true,
        /// which includes the parameterless constructor.
        /// </summary>
        [ItemDefinition]
        [Definition(TorsaRixParametersSslKey)]
        public static readonly PropertyDefinitionBase<bool> CertificateValidationProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.TorsaRix.CertificateValidation",
                false,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// Like SscpParameters, parameterless construction chains to the SSL variant.
        /// </summary>
        public TorsaRixParameters()
            : this(true)
        {
        }

        /// <summary>
        /// For example, supportSsl false passes config.param.torsarixparameters to ItemParameters,
        /// and true passes config.param.torsarixparametersssl.
        /// </summary>
        public TorsaRixParameters(bool supportSsl)
            : base(supportSsl ? TorsaRixParametersSslKey : TorsaRixParametersKey)
        {
        }

        /// <summary>
        /// Each wrapper forwards to its definition with this instance as target, so Url = x is the
        /// same as UrlProperty.Set(this, x).
        /// </summary>
        public string Url
        {
            get { return UrlProperty.Get(this); }
            set { UrlProperty.Set(this, value); }
        }

        public ushort UpdatePeriodMinute
        {
            get { return UpdatePeriodMinuteProperty.Get(this); }
            set { UpdatePeriodMinuteProperty.Set(this, value); }
        }

        public string Username
        {
            get { return UsernameProperty.Get(this); }
            set { UsernameProperty.Set(this, value); }
        }

        public string Password
        {
            get { return PasswordProperty.Get(this); }
            set { PasswordProperty.Set(this, value); }
        }

        public bool Enable
        {
            get { return EnableProperty.Get(this); }
            set { EnableProperty.Set(this, value); }
        }

        /// <summary>
        /// The wrapper is present on both variants, but its definition is registered under the SSL
        /// key only.
        /// </summary>
        public bool CertificateValidation
        {
            get { return CertificateValidationProperty.Get(this); }
            set { CertificateValidationProperty.Set(this, value); }
        }
    }
}
