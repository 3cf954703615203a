/*
 * Declares property validators that the composition container discovers through their Export
 * attributes, each bound by metadata to one parameter type and the default validator group. Each
 * of the three validators rejects a string property that contains any whitespace: the syslog
 * service endpoint, the database URL and the proxy host.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.TimeZoneModel;
using System;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.X509;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
	public static class PropertyGridRulesValidationController
	{
		#region String validators
		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(RuntimePartParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly ValidatorImplementation<string> m_SyslogServiceEndpointWhiteSpaceValidator =
			new ValidatorImplementation<string>(RuntimePartParameters.SyslogServiceEndpointProperty,
				(target, value) =>
				{
					// validateNullAndEmpty is true, so null reaches this lambda; it is treated as
					// an empty string and passes. The first whitespace character found, such as
					// the space in "my host" or a trailing tab, ends the scan with the
					// contains-whitespace error.
					foreach (var ch in value ?? string.Empty)
						if (char.IsWhiteSpace(ch))
							return HwToolsTemplateValidationErrors.CreateContainsWhiteSpaceError();

					return ValidationResult.OK;
				},
				validateNullAndEmpty: true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(TorsaRixParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly ValidatorImplementation<string> m_DbUrlPropertyWhiteSpaceValidator =
			new ValidatorImplementation<string>(TorsaRixParameters.UrlProperty,
				(target, value) =>
				{
					// Same rule as the syslog endpoint: a null or empty value is OK, and any
					// space, tab or line break fails.
					foreach (var ch in value ?? string.Empty)
						if (char.IsWhiteSpace(ch))
							return HwToolsTemplateValidationErrors.CreateContainsWhiteSpaceError();

					return ValidationResult.OK;
				},
				validateNullAndEmpty: true);

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(ProxyParameters), null, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
		private static readonly ValidatorImplementation<string> m_ProxyHostWhiteSpaceValidator =
			new ValidatorImplementation<string>(ProxyParameters.HostProperty,
				(target, value) =>
				{
					// Checked per character with char.IsWhiteSpace, so Unicode spaces such as a
					// non-breaking space also fail.
					foreach (var ch in value ?? string.Empty)
						if (char.IsWhiteSpace(ch))
							return HwToolsTemplateValidationErrors.CreateContainsWhiteSpaceError();

					return ValidationResult.OK;
				},
				validateNullAndEmpty: true);
		#endregion
	}
}
