/*
 * Validators for Daikin iTC parameter values, exported through MEF so the validation framework can
 * find them by type. One checks that the device endpoint forms a valid HTTP request path. The
 * other checks that a group set to Property type is not write-only. Each returns either an error
 * result with a message or ValidationResult.OK.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyValueValidatorsDaikinItc
    {
        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DaikinItcDeviceParameters), null, 
            ValidatorGroups.DefaultValidatorGroup)]
        private static readonly PropertyValueValidatorBase<string> m_EndpointValidation =
            new ValidatorImplementation<string>(
                DaikinItcDeviceParameters.EndpointProperty,
                (target, value) =>
                {
                    // A null endpoint is rejected before any URI is built.
                    if (value == null)
                        return ValidationResult.CreateError("Invalid value");

                    // The path is checked by placing it into a complete HTTP URI with a fixed
                    // local host and port 80. The host and port only make the URI well formed and
                    // are not contacted.
                    var uri = new UriBuilder();
                    uri.Scheme = Uri.UriSchemeHttp;
                    uri.Host = "127.0.0.1";
                    uri.Port = 80;
                    uri.Path = value;

                    try
                    {
                        // Reading Uri makes UriBuilder parse the assembled string. An invalid path
                        // throws UriFormatException, which becomes the validation error below.
                        var path = uri.Uri;
                    }
                    catch (UriFormatException)
                    {
                        return ValidationResult.CreateError(GT._("Value is not a valid request path"));
                    }

                    return ValidationResult.OK;
                });

        [Export(typeof(PropertyValueValidatorBase))]
        [PropertyValueValidatorMetadata(typeof(DaikinItcGroupParameters), null,
            ValidatorGroups.DefaultValidatorGroup)]
        private static readonly PropertyValueValidatorBase<ItcGroupType> m_GroupTypeValidation =
            new ValidatorImplementation<ItcGroupType>(
                DaikinItcGroupParameters.GroupType,
                (target, value) =>
                {
                    // Rejects Property only when the group can be found from the parameters object
                    // and its data point group type is WriteOnly. If the lookup fails, the value
                    // passes.
                    if (value == ItcGroupType.Property && 
                        PropertyGridRulnorvaTiaDaikinItc.TryGetGroupFromParameters(target, out var group) &&
                        SolutionModel.DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.WriteOnly)
                    {
                        return ValidationResult.CreateError(GT._("Properties are read-only"));
                    }

                    return ValidationResult.OK;
                });
    }
}
