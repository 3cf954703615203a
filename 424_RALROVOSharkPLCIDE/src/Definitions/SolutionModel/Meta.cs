/*
 * Declares five persistent metadata property definitions, each registered through composition
 * attributes as a PropertyDefinitionBase. The value getter of each one reads the item's metadata
 * through MetadataDefinition.GetValue, keyed by that same definition. Defaults are false for the
 * boolean and null for the protocol array, ranges array, limits object and object-to-ulong map. An
 * empty subclass of PrototypeAssignableProperty, marked obsolete, is also kept.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

public static class AssignableMetaProperties
{
    [ItemDefinition, Definition(new[] { typeof(PropertyDefinitionBase) })]
    public static readonly PropertyDefinitionBase<bool> IsAssignable =
        PropertyDefinitions.DefineSimple("Metadata.IsAssignable", false,
            x => MetadataDefinition.GetValue(x, IsAssignable), PropertyFlags.Persistent);

    [ItemDefinition, Definition(new[] { typeof(PropertyDefinitionBase) })]
    public static readonly PropertyDefinitionBase<Protocol[]> AssignableForProtocols =
        PropertyDefinitions.DefineSimple("Metadata.AssignableForProtocols", null,
            x => MetadataDefinition.GetValue(x, AssignableForProtocols), PropertyFlags.Persistent);

    [ItemDefinition, Definition(new[] { typeof(PropertyDefinitionBase) })]
    public static readonly PropertyDefinitionBase<AssignablePropertyRanges[]> Ranges =
        PropertyDefinitions.DefineSimple("Metadata.Ranges", null,
            x => MetadataDefinition.GetValue(x, Ranges), PropertyFlags.Persistent);

    [ItemDefinition, Definition(new[] { typeof(PropertyDefinitionBase) })]
    public static readonly PropertyDefinitionBase<AssignablePropertyLimits> Limits =
        PropertyDefinitions.DefineSimple("Metadata.Limits", null,
            x => MetadataDefinition.GetValue(x, Limits), PropertyFlags.Persistent);

    [ItemDefinition, Definition(new[] { typeof(PropertyDefinitionBase) })]
    public static readonly PropertyDefinitionBase<Dictionary<object, ulong>> EnumMap =
        PropertyDefinitions.DefineSimple<Dictionary<object, ulong>>("Metadata.EnumMap", null,
            x => MetadataDefinition.GetValue(x, EnumMap), PropertyFlags.Persistent);
}

/// <summary>
/// Adds no members, and any code that still uses it gets an obsolete warning from the compiler.
/// </summary>
[Obsolete]
public class CaldelioAssignableProperty : PrototypeAssignableProperty
{
}
