/*
 * Gives the HysteresisTrigger enum a localization dictionary that maps AnyChange, AbsoluteChange
 * and PercentualChange to display texts passed through GT._. The dictionary is registered as type
 * metadata through the Definition and ItemDefinition attributes.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Gettext;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    static class HysteresisTriggerMetadata
    {
        [Definition(typeof(System.Type))]
        [ItemDefinition]
        static readonly MetadataDefinition HysteresisTrigger_Metadata = MetadataDefinition.Create(typeof(HysteresisTrigger),
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                {HysteresisTrigger.AnyChange, GT._("Any Change") },
                {HysteresisTrigger.AbsoluteChange, GT._("Absolute Change") },
                {HysteresisTrigger.PercentualChange, GT._("Percentual Change") },
            });
    }
}
