/*
 * Registers three string validators through MEF as PropertyValueValidatorBase exports. Each
 * carries metadata naming the parameter type it belongs to: ConnectionParameters with id "Proxy"
 * or "Tcp", and SscpTcpDataSourceParameters with no id. Each passes caresAboutTarget as false, so
 * only the value decides the outcome. validateNullAndEmpty keeps its default of true, so null and
 * empty strings also reach the checks.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Extensions;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.DataSource;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Drivers.SscpClient;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesValidationConnectionParameters
    {
        #region Proxy

        /// <summary>
        /// Proxy Uri Validation
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(ConnectionParameters), "Proxy")]
        private static readonly PropertyValueValidatorBase<string> m_ProxyUriValidation = new ValidatorImplementation<string>(
            ConnectionProperties.ProxyUri,
            (target, value) => 
            {
                TcpConnectionParameters tcp;
                // Only whether parsing succeeds matters; the parsed TCP parameters are discarded.
                if (!ConnectionParametersGroup.TryParseProxyConnectionString(value, out tcp))
                {
                    return ValidationResult.CreateError(_("Invalid URI specification (tcp://host:port or tcps://host:port)"));
                }
                return ValidationResult.OK;
            }, false);
        #endregion

        #region Tcp

        /// <summary>
        /// Controller Hostname Validation
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(ConnectionParameters), "Tcp")]
        private static readonly PropertyValueValidatorBase<string> m_ControllerHostValidation = new ValidatorImplementation<string>(
            ConnectionProperties.Host,
            (target, value) =>
            {
                var hostNameType = Uri.CheckHostName(value);
                if (hostNameType != UriHostNameType.Basic && hostNameType != UriHostNameType.Unknown)
                {
                    return ValidationResult.OK;
                }
                return ValidationResult.CreateError(_("Invalid Hostname."));
            }, false);
        #endregion

        #region Data Source Settings

        /// <summary>
        /// Host
        /// </summary>
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(SscpTcpDataSourceParameters))]
        private static readonly PropertyValueValidatorBase<string> m_DataSourceHostValidation = new ValidatorImplementation<string>(
            SscpTcpDataSourceParameters.Host,
            (target, value) =>
            {
                // Same host rule as the controller host, but applied to the data source's Host
                // property; the metadata has no type id, so TargetTypeId stays null.
                var hostNameType = Uri.CheckHostName(value);
                if (hostNameType != UriHostNameType.Basic && hostNameType != UriHostNameType.Unknown)
                {
                    return ValidationResult.OK;
                }
                return ValidationResult.CreateError(_("Invalid Hostname."));
            }, false);
        #endregion
    }
}
