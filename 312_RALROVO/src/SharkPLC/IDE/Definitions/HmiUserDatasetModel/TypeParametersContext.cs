/*
 * Base for contexts that edit type parameters. Subclasses override VirtualProperties to list the
 * property definitions they expose. A property-grid generator registered for this type takes a
 * selection of contexts and returns the properties to show for it. If any target is not a context,
 * it returns no properties.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Utility;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

/// <summary>
/// Represents the context of type parameters.
/// </summary>
public class TypeParametersContext : PropertyChangedNotifierBase
{
    /// <summary>
    /// Gets the virtual properties exposed by this instance.
    /// </summary>
    public virtual IEnumerable<PropertyDefinitionBase> VirtualProperties => Array.Empty<PropertyDefinitionBase>();

    /// <summary>
    /// Gets or sets a flag indicating whether this instance is editable.
    /// </summary>
    public bool IsEditable
    {
        get;
        set;
    } = true;

    #region X VirtualPropertiesGenerator

    [ItemDefinition]
    [Definition(typeof(TypeParametersContext))]
    private static readonly SimplePropertyGridPart s_VirtualPropertiesGenerator = SimplePropertyGridEntryGenerator.Create((targetSource, targets) =>
    {
        // A null or empty selection, or a first target that is not a TypeParametersContext, yields
        // no properties.
        if (targets is not {Length: >0} || targets[0] is not TypeParametersContext first)
            return Array.Empty<PropertyDefinitionBase>();
        var baseProperties = first.VirtualProperties;
        HashSet<PropertyDefinitionBase>? result = null;
        for (int i = 1; i < targets.Length; i++)
        {
            if (targets[i] is not TypeParametersContext context)
                return Array.Empty<PropertyDefinitionBase>();
            var targetVirtualProperties = context.VirtualProperties;
            // Contexts returning the same static array, as instances of one class do, skip the set
            // work entirely.
            if (ReferenceEquals(targetVirtualProperties, baseProperties))
                continue;
            // The set starts from the first target's list on each pass. For example, {A, B}
            // against {B, C} gives {B}, and an empty result stops with no properties.
            result = new HashSet<PropertyDefinitionBase>(baseProperties);
            result = result.Intersect(targetVirtualProperties).ToHashSet();
            if (result.Count == 0)
                return Array.Empty<PropertyDefinitionBase>();
        }

        // A null result means no target returned a different collection, including a single
        // selection, so the first target's list is used unchanged.
        return result ?? baseProperties;
    });

    #endregion
}
