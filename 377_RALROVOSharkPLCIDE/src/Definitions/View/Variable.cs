/*
 * Defines the OPC export property-grid entries for variables and their display metadata. One fixed
 * boolean property stores a variable's IsWritableInOpcExport flag. A second kind of boolean
 * property is built on demand for each item reference, cached by item id, and toggles whether that
 * reference is in the variable's IncludePlcInOpcExport array. The metadata class supplies display
 * names, grid order and the OPC group, deriving the per-reference name and order from the
 * ItemReference found in the property's Metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using c = RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulesExportImportOpcProperties
    {
        public const string IncludePlcInOpcExportPrefix = "IncludePlcInOpcExport.Temporary";

        private static readonly Dictionary<string, PropertyDefinitionBase> m_Dictionary = new Dictionary<string, PropertyDefinitionBase>();
        /// <summary>
        /// Builds at most one property per ItemId and returns the cached instance afterwards. Its
        /// getter is true only when an existing variable reference has readable metadata whose
        /// array contains iref, so reading never creates a reference.
        /// </summary>
        public static PropertyDefinitionBase GetIncludePlcInOpcExport(ItemReference iref)
        {
            var propName = IncludePlcInOpcExportPrefix + iref.ItemId.ToString();
            if (!m_Dictionary.TryGetValue(propName, out var result))
                m_Dictionary[propName] = result = new TemporaryPropertyDefinition<bool, VariableModel>(propName,
                       x => x.TryGetExistingRef(out var vmRef) && vmRef.GetMetadata() is Metadata metadataRead && Array.IndexOf(metadataRead.Get(MetadataPropertiesExportImportOpc.IncludePlcInOpcExport), iref) > -1,
                       (x, value) =>
                       {
                           var metadata = x.GetRef().GetMetadataWritable();
                           var arr = metadata.Get(MetadataPropertiesExportImportOpc.IncludePlcInOpcExport);
                           // Metadata is written only when membership changes: with array [A],
                           // setting true for B yields [A, B], and setting true again leaves the
                           // metadata untouched.
                           if (value && Array.IndexOf(arr, iref) == -1)
                           {
                               arr = arr.Concat(new[] { iref }).ToArray();
                               metadata.Set(MetadataPropertiesExportImportOpc.IncludePlcInOpcExport, arr);
                           }
                           else if (!value && Array.IndexOf(arr, iref) > -1)
                           {
                               // Except yields distinct elements, so any duplicate entries are
                               // dropped from the stored array as well.
                               arr = arr.Except(new[] { iref }).ToArray();
                               metadata.Set(MetadataPropertiesExportImportOpc.IncludePlcInOpcExport, arr);
                           }
                       }, iref);
            return result;
        }

        /// <summary>
        /// Reads as false when no reference exists, the metadata is null or the stored flag is not
        /// true; the setter uses GetRef, unlike the getter's TryGetExistingRef.
        /// </summary>
        public static readonly PropertyDefinitionBase<bool> IsWritableInOpcExportTemp = new TemporaryPropertyDefinition<bool, VariableModel>("IsWritableInOpcExport.Temporary",
            x => x.TryGetExistingRef(out var vmRef) && vmRef.GetMetadata()?.Get(MetadataPropertiesExportImportOpc.IsWritableInOpcExport) == true,
            (x, value) =>
            {
                x.GetRef().GetMetadataWritable().Set(MetadataPropertiesExportImportOpc.IsWritableInOpcExport, value);
            });
    }

    internal static class PropertyGridRulesExportImportOpcPropertiesMetadata
    {
        /// <summary>
        /// Each controller gets one generated property, ordered within the 10000–20000 range; the
        /// fixed writable property's order of 9000 lies below that range.
        /// </summary>
        private const int ControllerGeneratedPropertyCount = 1;
        private const int GeneratedIdStart = 10000,
            GeneratedIdEnd = 20000;

        private static readonly PerControllerPropertyGridOrderGenerator m_OrderGenerator
            = new PerControllerPropertyGridOrderGenerator(ControllerGeneratedPropertyCount, GeneratedIdStart, GeneratedIdEnd);

        private static readonly PropertyPath ImportExportPropertyPath = new PropertyPath { "OPC" };

#pragma warning disable 414
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_IsWritableInOpcExportTempMetadata = MetadataDefinition.Create(
            PropertyGridRulesExportImportOpcProperties.IsWritableInOpcExportTemp,
            c.DisplayName, GT._("Is writable in OPC Export"),
            c.PropertyGridOrder, 9000,
            c.PropertyGridGroupPath, ImportExportPropertyPath);


        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_IncludeInOpcExportTempMetadata2 = MetadataDefinition.Create(PropertyGridRulesExportImportOpcProperties.IncludePlcInOpcExportPrefix,
            c.DisplayNameGenerator, (Func<object, string>)(o =>
            {
                // The property's Metadata is expected to be an ItemReference. An empty name is
                // shown until it resolves; otherwise a controller displayed as Main gets "Main:
                // OPC Export".
                var reference = (ItemReference)((PropertyDefinitionBase)o).Metadata;
                if (!reference.IsResolved)
                    return string.Empty;
                return SH.Format(GT._("{0}: OPC Export"), reference.Element.GetDisplayName());
            }),
            c.PropertyGridOrderGenerator, (Func<object, int>)(prop =>
            {
                var reference = (ItemReference)((PropertyDefinitionBase)prop).Metadata;
                // Index 0 is used because ControllerGeneratedPropertyCount is 1, making this the
                // only generated property per controller.
                return m_OrderGenerator.GenerateGridOrder(0, reference);
            }),
            c.PropertyGridGroupPath, ImportExportPropertyPath);

#pragma warning restore 414
    }
}
