/*
 * Validates the connection parameters' proxy URI in the property grid through one MEF-exported
 * validator, whose metadata names the target type, property and validator group. A value is
 * accepted when it parses as a proxy connection string; otherwise an error is returned.
 */
using System.ComponentModel.Composition;
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.Drivers.SscpClient;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesValidationController
    {
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(SolutionModel.ConnectionParameters), "Proxy", "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup")]
        static readonly PropertyValueValidatorBase<string> m_ProxyUriValidation = new ValidatorImplementation<string>(SolutionModel.ConnectionProperties.ProxyUri, (target, value) =>
        {
            // Only parse success matters here; the parsed TCP parameters are discarded.
            if (SolutionModel.ConnectionParametersGroup.TryParseProxyConnectionString(value, out TcpConnectionParameters param))
                return ValidationResult.OK;
            {
                return ValidationResult.CreateError(GT._("Invalid URI specification (tcp://host:port or tcps://host:port)"));
            }
        }, false);
    }
}
