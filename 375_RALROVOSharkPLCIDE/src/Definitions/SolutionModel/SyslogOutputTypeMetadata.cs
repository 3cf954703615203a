/*
 * Attaches a localization dictionary to the SyslogOutputType enum, so each of its values gets a
 * translated display name.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections.Generic;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    static class SyslogOutputTypeMetadata
    {
        /// <summary>
        /// This definition is registered as an item definition keyed by Type. It maps both enum
        /// values to text through GT._, and RFC3164 carries an extra BSD label.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition m_SyslogOutputTypeLocalizationMetadata = MetadataDefinition.Create(
            typeof(SyslogOutputType),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>()
                {
                    { SyslogOutputType.RFC3164, GT._("RFC3164 (BSD)") },
                    { SyslogOutputType.RFC5424, GT._("RFC5424") }
                }
        );   
    }
}
