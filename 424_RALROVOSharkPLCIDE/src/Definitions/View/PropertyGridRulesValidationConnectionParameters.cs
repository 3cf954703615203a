/*
 * Exports two validators that check the device host property: one for the TCP link parameters and
 * one for the UDP link parameters. Each validator classifies the entered text with
 * Uri.CheckHostName. It accepts only a DNS name, an IPv4 address or an IPv6 address, and turns
 * anything else into an error result with a translated message.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views;


namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesValidationConnectionParameters
    {
        #region Validation

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DeviceTcpLinkParameters), null, ValidatorGroups.DefaultValidatorGroup)]
        static readonly PropertyValueValidatorBase<string> m_DeviceTcpHostValidation = new ValidatorImplementation<string>(
            DeviceTcpLinkParameters.DeviceIpAddressProperty, ((target, value) =>
             {
                 // CheckHostName returns Unknown for null, empty or malformed text, and Basic for
                 // a host it cannot classify further. Both of these fall into the default branch.
                 // A dotted four-number address gives IPv4, and a plain name gives Dns.
                 switch (Uri.CheckHostName(value))
                 {
                     case UriHostNameType.Dns:
                     case UriHostNameType.IPv4:
                     case UriHostNameType.IPv6:
                         return ValidationResult.OK;
                     default:
                         return ValidationResult.CreateError(GT._("Invalid Hostname."));
                 }
             }));


        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DeviceUdpLinkParameters), null, ValidatorGroups.DefaultValidatorGroup)]
        static readonly PropertyValueValidatorBase<string> m_DeviceUdpHostValidation = new ValidatorImplementation<string>(
             DeviceUdpLinkParameters.DeviceIpAddressProperty, ((target, value) =>
             {
                 // Same classification as the TCP validator, applied to the UDP link's host
                 // property.
                 switch (Uri.CheckHostName(value))
                 {
                     case UriHostNameType.Dns:
                     case UriHostNameType.IPv4:
                     case UriHostNameType.IPv6:
                         return ValidationResult.OK;
                     default:
                         return ValidationResult.CreateError(GT._("Invalid Hostname."));
                 }
             }));
        #endregion
    }
}
