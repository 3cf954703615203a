/*
 * Registers metadata for the LicenseStatus enum that pairs each listed value with a translatable
 * display label, so that license states can be shown as readable text instead of raw enum names.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class LicenseStatusMetadata
    {
        /// <summary>
        /// The dictionary is built once, when the static field is initialised, so the GT._ lookups
        /// run at that moment; a LicenseStatus value added later has no label here until an entry
        /// is added to this dictionary.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_LicenseStatusLocalizationMetadata = MetadataDefinition.Create
            (typeof(LicenseStatus),
                MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
                {
                    { LicenseStatus.Unknown, GT._("Unknown") },
                    { LicenseStatus.Ok, GT._("Ok") },
                    { LicenseStatus.Expired, GT._("Expired") },
                    { LicenseStatus.NotLicensed, GT._("Not licensed") },
                    { LicenseStatus.Invalid, GT._("Invalid") },
                    { LicenseStatus.WrongProduct, GT._("Wrong product") },
                    { LicenseStatus.WrongHw, GT._("Wrong HW") },
                });
    }
}
