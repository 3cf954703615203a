/*
 * Registers property-grid metadata for the type-parameter contexts. For each context type it sets
 * a group name and marks the type editable. For the temporary properties it sets display names,
 * and for TransformKind values it sets localized names. Each entry is a static field marked with
 * ItemDefinition and a Definition attribute. That attribute states whether the entry is keyed by a
 * Type or by a property definition. All visible text goes through GT._ for translation.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

internal static class TypeParametersContextMetadata
{
    #region X EnumUnderlyingTypeProperty

    /// <summary>
    /// This entry is keyed by the context's Type and supplies the group name and editability. The
    /// Struct, BitFlags and Transform entries below follow the same pattern.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    internal static readonly MetadataDefinition s_EnumContextMetadata = MetadataDefinition.Create(typeof(EnumContext),
        MetadataProperties.PropertyGridGroupName, GT._("Enum Properties"),
        MetadataProperties.EditableInPropertyGrid, true
    );

    /// <summary>
    /// This entry is keyed by the property definition object itself, so the display name applies
    /// wherever that definition is shown.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_EnumUnderlyingTypeMetadata =
        MetadataDefinition.Create(EnumContext.UnderlyingTypeProperty,
            MetadataProperties.DisplayName, GT._("Underlying Type")
        );
    #endregion

    #region X StructFixedSizeProperty

    [ItemDefinition]
    [Definition(typeof(Type))]
    internal static readonly MetadataDefinition s_StructContextMetadata = MetadataDefinition.Create(typeof(StructContext),
        MetadataProperties.PropertyGridGroupName, GT._("Struct Properties"),
        MetadataProperties.EditableInPropertyGrid, true
    );

    /// <summary>
    /// Struct and BitFlags use the same labels but need separate entries, because each is keyed by
    /// its own property definition object.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_Struct_FixedSizePropertyMetadata =
        MetadataDefinition.Create(StructContext.FixedSizeProperty,
            MetadataProperties.DisplayName, GT._("Fixed Size")
        );

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_Struct_IsFixedSizePropertyMetadata =
        MetadataDefinition.Create(StructContext.IsFixedSizeProperty,
            MetadataProperties.DisplayName, GT._("Use Fixed Size")
        );

    #endregion

    #region X BitFlagsUnderlyingTypeProperty

    [ItemDefinition]
    [Definition(typeof(Type))]
    internal static readonly MetadataDefinition s_BitFlagsContextMetadata = MetadataDefinition.Create(typeof(BitFlagsContext),
        MetadataProperties.PropertyGridGroupName, GT._("Bit Flags Properties"),
        MetadataProperties.EditableInPropertyGrid, true
    );

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_BitFlags_FixedSizePropertyMetadata =
        MetadataDefinition.Create(BitFlagsContext.FixedSizeProperty,
            MetadataProperties.DisplayName, GT._("Fixed Size")
        );

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_BitFlags_IsFixedSizePropertyMetadata =
        MetadataDefinition.Create(BitFlagsContext.IsFixedSizeProperty,
            MetadataProperties.DisplayName, GT._("Use Fixed Size")
        );

    #endregion

    #region X TransformContextMetadata

    [ItemDefinition]
    [Definition(typeof(Type))]
    internal static readonly MetadataDefinition s_TransformContextMetadata =
        MetadataDefinition.Create(typeof(TransformContext),
            MetadataProperties.PropertyGridGroupName, GT._("Transform Properties"),
            MetadataProperties.EditableInPropertyGrid, true
        );

    /// <summary>
    /// Orders 900 to 903 place underlying type, kind, K and Q in that sequence, the same order in
    /// which TransformContext lists its own properties and then the linear ones.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_Transform_UnderlyingTypePropertyMeta =
        MetadataDefinition.Create(TransformContext.UnderlyingTypeProperty,
            MetadataProperties.PropertyGridOrder, 900,
            MetadataProperties.DisplayName, GT._("Underlying Type")
        );

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_Transform_KindPropertyMeta =
        MetadataDefinition.Create(TransformContext.TransformKindProperty,
            MetadataProperties.PropertyGridOrder, 901,
            MetadataProperties.DisplayName, GT._("Transform Kind")
        );

    /// <summary>
    /// Gain and Offset are labeled K and Q, the names of the LinearTransformArgs fields that
    /// LinearTransformContext.Args fills from them.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_Transform_GainPropertyMeta =
        MetadataDefinition.Create(LinearTransformContext.GainProperty,
            MetadataProperties.PropertyGridOrder, 902,
            MetadataProperties.DisplayName, GT._("K")
        );

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    internal static readonly MetadataDefinition s_Transform_OffsetPropertyMeta =
        MetadataDefinition.Create(LinearTransformContext.OffsetProperty,
            MetadataProperties.PropertyGridOrder, 903,
            MetadataProperties.DisplayName, GT._("Q")
        );

    #endregion

    #region X LocalizationDictionary

    /// <summary>
    /// The <see cref="TransformKind"/> enum localization dictionary.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition System_ParityEnum_Metadata = MetadataDefinition.Create(typeof(TransformKind),
        MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
        {
            {TransformKind.LinearTransform, GT._("Linear Transform")},
        }
    );

    #endregion
}
