/*
 * Holds property grid helpers shared by the row views. An entry generator lists, for a selection
 * of rows, only the virtual properties that every selected row offers. A writability check is used
 * by the row rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    internal static class PropertyGridRules_Parts
    {
        [ItemDefinition, Definition(typeof(IPartContextProvider))]
        static readonly SimplePropertyGridPart s_VirtualPropertiesGenerator = SimplePropertyGridEntryGenerator.Create((targetSource, targets) =>
        {
            // An empty selection, or a first row that is not a context provider, gives no entries.
            if (targets == null || targets.Length == 0 || !(targets[0] is IPartContextProvider provider))
            {
                return Array.Empty<PropertyDefinitionBase>();
            }

            IEnumerable<PropertyDefinitionBase> properties = provider.VirtualProperties;
            HashSet<PropertyDefinitionBase> intersection = null;
            for (int i = 1; i < targets.Length; i++)
            {
                var p = targets[i] as IPartContextProvider;
                // Any later row that is not a provider also empties the result, so mixing member
                // rows with field rows shows nothing.
                if (p == null)
                {
                    return Array.Empty<PropertyDefinitionBase>();
                }
                var types = p.VirtualProperties;
                // Rows of the same class share one static list, so the reference check skips the
                // intersection; three selected field rows return the field list unchanged.
                if (types != properties)
                {
                    // Built from the last result, or from the first row's list when there is none yet.
                    // Example: field rows and bit flag rows have no properties in common, so
                    // mixing them gives an empty set and returns at once.
                    intersection = new HashSet<PropertyDefinitionBase>(intersection ?? properties)
                        .Intersect(types)
                        .ToHashSet();
                    if (intersection.Count == 0)
                    {
                        return Array.Empty<PropertyDefinitionBase>();
                    }
                }
            }
            return intersection ?? properties;
        });

        internal static bool CreateWritability(object target)
        {
            // Only editor row views can be written, and only when the TypeEditorView returned by
            // GetPredecessor supports editing.
            if (!(target is TypeEditorBaseView editorView))
            {
                return false;
            }
            return editorView.GetPredecessor<TypeEditorView>().SupportsEditing;
        }
    }
}
