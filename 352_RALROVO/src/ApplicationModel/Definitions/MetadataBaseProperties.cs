/*
 * Declares metadata properties as static fields. Each one pairs a string key and a default value
 * with a getter lambda that reads the value back through MetadataDefinition. Most getters do an
 * exact two-argument lookup. Some add a second lookup that passes one of the two private
 * predicates as a matcher, so values stored under a related key can still be found. Four
 * group-related definitions also get private Override fields, each with a different lookup
 * strategy. Because Override reads the base field's value while static initializers run, each base
 * field must stay above its overrides in the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.Definitions
{
    /// <summary>
    /// Only static readonly fields are declared, so all definitions are created together when the
    /// class is first touched. Getter lambdas read fields only when called, so a getter may refer
    /// to its own field or to fields declared below it.
    /// </summary>
    public static class MetadataBaseProperties
    {
        #region Helpers

        /// <summary>
        /// Matcher for lookups keyed by a type id. It is true only when the key is a string, the
        /// target implements ITypedById, and the target's TypeId Equals that key. A null or
        /// non-string key gives false without reading TypeId.
        /// </summary>
        private static readonly Func<object, object, bool> m_IsOfType =
            (target, typeid) => typeid is string && target is ITypedById && ((ITypedById) target).TypeId.Equals(typeid);

        /// <summary>
        /// Prefix matcher over property definitions. A target named "WidthMin" matches the key
        /// "Width", but a target named "Width" does not match the key "WidthMin". Targets that are
        /// not PropertyDefinitionBase, and non-string or null keys, always give false.
        /// string.StartsWith(string) compares using the current culture.
        /// </summary>
        private static readonly Func<object, object, bool> m_SimilarProperty =
            (target, typeid) => target is PropertyDefinitionBase && typeid is string &&
                                ((PropertyDefinitionBase) target).Name.StartsWith((string) typeid);

        #endregion

        #region Base properties

        /// <summary>
        /// The exact lookup wins when it returns a non-null string. Only when it is null does the
        /// getter try again with the prefix matcher. So a name set for "Width" also serves a
        /// property "WidthMin" that has none of its own.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<string> DisplayName = PropertyDefinitions.DefineSimple<string>(
            "Metadata.DisplayName", null,
            x =>
                MetadataDefinition.GetValue(x, DisplayName) ??
                MetadataDefinition.GetValue(x, DisplayName, m_SimilarProperty),
            PropertyFlags.CategoryInternal);

        /// <summary>
        /// Same null-then-prefix fallback as DisplayName, but it yields a delegate instead of a
        /// fixed string. Callers invoke the delegate with an object to get the text, and a null
        /// result means no generator was found by either lookup.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<Func<object, string>> DisplayNameGenerator = PropertyDefinitions.DefineSimple
            <Func<object, string>>("Metadata.DisplayNameGenerator", null,
                                   x =>
                                       MetadataDefinition.GetValue(x, DisplayNameGenerator) ??
                                       MetadataDefinition.GetValue(x, DisplayNameGenerator, m_SimilarProperty),
                                   PropertyFlags.CategoryInternal);

        /// <summary>
        /// Exact lookup only, with no prefix fallback. A hint set on one property is therefore
        /// never shared with properties whose names start with that property's name.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<string> Hint = PropertyDefinitions.DefineSimple<string>(
            "Metadata.Hint", null, x => MetadataDefinition.GetValue(x, Hint), PropertyFlags.CategoryInternal);

        /// <summary>
        /// This is the only base property here whose Definition attribute names object rather than
        /// a narrower type. Its getter is a plain exact lookup that defaults to false.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (object))]
        public static readonly SimplePropertyDefinition<bool> HideInGui =
            PropertyDefinitions.DefineSimple<bool>("Metadata.HideInGui",
                                                   false, x => MetadataDefinition.GetValue(x, HideInGui),
                                                   PropertyFlags.CategoryInternal);

        /// <summary>
        /// Exact lookup only, defaulting to 0. For the computed variant that can fall back to
        /// related properties, see PropertyGridOrderGenerator at the end of the class.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<int> PropertyGridOrder =
            PropertyDefinitions.DefineSimple<int>("Metadata.PropertyGridOrder",
                                                  0, x => MetadataDefinition.GetValue(x, PropertyGridOrder),
                                                  PropertyFlags.CategoryInternal);

        /// <summary>
        /// The two lookups are combined with ||, so a true from either one hides the property. If
        /// the exact lookup returns true, the prefix lookup is skipped. A false stored on the
        /// property itself cannot cancel a true found through a related name.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<bool> HideInPropertyGrid =
            PropertyDefinitions.DefineSimple<bool>("Metadata.HideInPropertyGrid",
                                                  false, x => MetadataDefinition.GetValue(x, HideInPropertyGrid) || MetadataDefinition.GetValue(x, HideInPropertyGrid, m_SimilarProperty),
                                                  PropertyFlags.CategoryInternal);

        /// <summary>
        /// Uses the same OR-combination as HideInPropertyGrid, with the same short-circuit
        /// behaviour: an explicit false on the property cannot outweigh a true found through the
        /// prefix matcher.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<bool> SkipInPropertyGrid =
            PropertyDefinitions.DefineSimple<bool>("Metadata.SkipInPropertyGrid",
                                                  false,
                                                  x =>
                                                  MetadataDefinition.GetValue(x, SkipInPropertyGrid) ||
                                                  MetadataDefinition.GetValue(x, SkipInPropertyGrid,
                                                                              m_SimilarProperty),
                                                  PropertyFlags.CategoryInternal);

        /// <summary>
        /// Exact lookup only. Unlike the hide and skip flags, a read-only value set on one property
        /// is not inherited by properties whose names extend it.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly SimplePropertyDefinition<bool> ReadOnlyInPropertyGrid =
            PropertyDefinitions.DefineSimple<bool>("Metadata.ReadOnlyInPropertyGrid",
                                                   false, x => MetadataDefinition.GetValue(x, ReadOnlyInPropertyGrid),
                                                   PropertyFlags.CategoryInternal);


        /// <summary>
        /// Has three Definition attributes, one each for Type, ViewModelBase and
        /// PropertyDefinitionBase, and a single exact-lookup getter. It is typed as object, so the
        /// getter passes the stored value back without checking its type.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (Type))]
        [Definition(typeof (ViewModelBase))]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<object> Icon0 =
            PropertyDefinitions.DefineSimple<object>("Metadata.Icon0", null, x => MetadataDefinition.GetValue(x, Icon0),
                                                     PropertyFlags.CategoryInternal);

        /// <summary>
        /// Built exactly like Icon0 but stored under its own key, so the two values are independent
        /// and either one can be set without the other.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (Type))]
        [Definition(typeof (ViewModelBase))]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<object> Icon1 =
            PropertyDefinitions.DefineSimple<object>("Metadata.Icon1", null, x => MetadataDefinition.GetValue(x, Icon1),
                                                     PropertyFlags.CategoryInternal);

        /// <summary>
        /// Base definition for the three private overrides below. Its own getter is a plain exact
        /// lookup. The overrides receive this field's value as an argument, so it must be
        /// initialized before them.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (Type))]
        public static readonly SimplePropertyDefinition<int> PropertyGridGroupOrder = PropertyDefinitions.DefineSimple
            <int>("Metadata.PropertyGridGroupOrder", 0,
                  x => MetadataDefinition.GetValue(x, PropertyGridGroupOrder),
                  PropertyFlags.CategoryInternal);

        /// <summary>
        /// The lookup uses the type-id matcher, so any stored key equal to the target's TypeId
        /// applies. Targets that do not implement ITypedById never match and yield the default 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (ITypedById))]
        private static readonly PropertyDefinitionBase<int> m_TypedByIdPropertyGridGroupOrder =
            PropertyDefinitions.Override(PropertyGridGroupOrder, 0,
                                         x =>
                                         MetadataDefinition.GetValue(x, PropertyGridGroupOrder,
                                                                     m_IsOfType));

        /// <summary>
        /// Zero is treated as "not set". Example: exact value 0 and prefix value 3 gives 3; exact
        /// value 5 gives 5, and the exact lookup runs a second time. An explicit 0 cannot suppress
        /// a non-zero value inherited through a prefix.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        private static readonly PropertyDefinitionBase<int> m_PropPropertyGridGroupOrder =
            PropertyDefinitions.Override(PropertyGridGroupOrder, 0,
                                         x =>
                                         MetadataDefinition.GetValue(x, PropertyGridGroupOrder) == 0
                                             ? MetadataDefinition.GetValue(x, PropertyGridGroupOrder, m_SimilarProperty)
                                             : MetadataDefinition.GetValue(x, PropertyGridGroupOrder));

        /// <summary>
        /// Key matching here relies on the target's own Equals, so two distinct PropertyPath
        /// instances match only if PropertyPath overrides Equals to compare contents.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyPath))]
        private static readonly PropertyDefinitionBase<int> m_PathPropertyGridGroupOrder =
            PropertyDefinitions.Override(PropertyGridGroupOrder, 0,
                                         x =>
                                         MetadataDefinition.GetValue(
                                             x, PropertyGridGroupOrder, (_x, _y) => _x.Equals(_y)));

        /// <summary>
        /// Base definition for the three collapse-state overrides below, with an exact lookup that
        /// defaults to false. It must stay above them, because Override reads this field's value
        /// during initialization.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (Type))]
        public static readonly SimplePropertyDefinition<bool> PropertyGridGroupInitiallyCollapsed =
            PropertyDefinitions.DefineSimple<bool>("Metadata.PropertyGridGroupInitiallyCollapsed",
                                                   false,
                                                   x =>
                                                   MetadataDefinition.GetValue(x, PropertyGridGroupInitiallyCollapsed),
                                                   PropertyFlags.CategoryInternal);

        /// <summary>
        /// The collapse state is found by type id through m_IsOfType. Targets without ITypedById
        /// fall back to the default false.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (ITypedById))]
        private static readonly PropertyDefinitionBase<bool> m_TypedByIdPropertyGridGroupInitiallyCollapsed =
            PropertyDefinitions.Override(PropertyGridGroupInitiallyCollapsed,
                                         false,
                                         x =>
                                         MetadataDefinition.GetValue(x, PropertyGridGroupInitiallyCollapsed,
                                                                     m_IsOfType));

        /// <summary>
        /// Combined with ||: true on the property itself, or on any property whose name is a prefix
        /// match, collapses the group. This mirrors HideInPropertyGrid rather than the zero-test
        /// used for the order override.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        private static readonly PropertyDefinitionBase<bool> m_PropPropertyGridGroupInitiallyCollapsed =
            PropertyDefinitions.Override(PropertyGridGroupInitiallyCollapsed,
                                         false,
                                         x =>
                                         MetadataDefinition.GetValue(x, PropertyGridGroupInitiallyCollapsed) ||
                                         MetadataDefinition.GetValue(x, PropertyGridGroupInitiallyCollapsed,
                                                                     m_SimilarProperty));

        /// <summary>
        /// Equality matcher, as with m_PathPropertyGridGroupOrder. Only keys that Equals the path
        /// supply a collapse state.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyPath))]
        private static readonly PropertyDefinitionBase<bool> m_PathPropertyGridGroupInitiallyCollapsed =
            PropertyDefinitions.Override(PropertyGridGroupInitiallyCollapsed,
                                         false,
                                         x =>
                                         MetadataDefinition.GetValue(
                                             x, PropertyGridGroupInitiallyCollapsed, (_x, _y) => _x.Equals(_y)));

        /// <summary>
        /// Base definition for the path overrides below. Null means no group path was found by the
        /// lookup used for the target.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (Type))]
        public static readonly SimplePropertyDefinition<PropertyPath> PropertyGridGroupPath =
            PropertyDefinitions.DefineSimple<PropertyPath>("Metadata.PropertyGridGroupPath", null,
                                                           x => MetadataDefinition.GetValue(x, PropertyGridGroupPath),
                                                           PropertyFlags.CategoryInternal);

        /// <summary>
        /// Type-id override. It returns whatever path is stored under a key equal to the target's
        /// TypeId, and null if there is none.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (ITypedById))]
        private static readonly PropertyDefinitionBase<PropertyPath> m_TypedByIdPropertyGridGroupPath =
            PropertyDefinitions.Override(PropertyGridGroupPath,
                                         null,
                                         x =>
                                         MetadataDefinition.GetValue(x, PropertyGridGroupPath, m_IsOfType));

        /// <summary>
        /// Reference-type fallback: the exact lookup wins when it is non-null, otherwise the prefix
        /// matcher is tried. Unlike the int order override, a set value is never discarded because
        /// it equals the default.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        private static readonly PropertyDefinitionBase<PropertyPath> m_PropPropertyGridGroupPath =
            PropertyDefinitions.Override(PropertyGridGroupPath,
                                         null,
                                         x =>
                                         MetadataDefinition.GetValue(x, PropertyGridGroupPath) ??
                                         MetadataDefinition.GetValue(x, PropertyGridGroupPath, m_SimilarProperty));

        /// <summary>
        /// Base definition for the group-name overrides below. No override for the Type case is
        /// declared here, so the base getter handles that case directly.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (Type))]
        public static readonly SimplePropertyDefinition<string> PropertyGridGroupName =
            PropertyDefinitions.DefineSimple<string>("Metadata.PropertyGridGroupName", null,
                                                     x => MetadataDefinition.GetValue(x, PropertyGridGroupName),
                                                     PropertyFlags.CategoryInternal);

        /// <summary>
        /// Type-id override: the name comes from a key equal to the target's TypeId.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (ITypedById))]
        private static readonly PropertyDefinitionBase<string> m_TypedByIdPropertyGridGroupName =
            PropertyDefinitions.Override(PropertyGridGroupName,
                                         null,
                                         x =>
                                         MetadataDefinition.GetValue(x, PropertyGridGroupName, m_IsOfType));

        /// <summary>
        /// Null-coalescing fallback to a prefix-matched property, the same shape as
        /// m_PropPropertyGridGroupPath.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        private static readonly PropertyDefinitionBase<string> m_PropPropertyGridGroupName =
            PropertyDefinitions.Override(PropertyGridGroupName,
                                         null,
                                         x =>
                                         MetadataDefinition.GetValue(x, PropertyGridGroupName) ??
                                         MetadataDefinition.GetValue(x, PropertyGridGroupName, m_SimilarProperty));

        /// <summary>
        /// Equality-matched override. Its result depends on PropertyPath.Equals in the same way as
        /// the other path overrides.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyPath))]
        private static readonly PropertyDefinitionBase<string> m_PathPropertyGridGroupName =
            PropertyDefinitions.Override(PropertyGridGroupName,
                                         null,
                                         x =>
                                         MetadataDefinition.GetValue(
                                             x, PropertyGridGroupName, (_x, _y) => _x.Equals(_y)));

        /// <summary>
        /// Delegate form of the group name. It has its own overrides for type ids and properties,
        /// but none for PropertyPath.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (Type))]
        public static readonly SimplePropertyDefinition<Func<object, string>> PropertyGridGroupNameGenerator =
            PropertyDefinitions.DefineSimple<Func<object, string>>("Metadata.PropertyGridGroupNameGenerator", null,
                                                                   x =>
                                                                   MetadataDefinition.GetValue(
                                                                       x, PropertyGridGroupNameGenerator),
                                                                   PropertyFlags.CategoryInternal);

        /// <summary>
        /// Type-id override for the name generator, built like the other m_TypedById fields.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (ITypedById))]
        private static readonly PropertyDefinitionBase<Func<object, string>> m_TypedByIdPropertyGridGroupNameGenerator
            = PropertyDefinitions.Override(PropertyGridGroupNameGenerator,
                                           null,
                                           x =>
                                           MetadataDefinition.GetValue(x, PropertyGridGroupNameGenerator,
                                                                       m_IsOfType));

        /// <summary>
        /// Exact generator first, then the prefix-matched one if the exact result is null.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        private static readonly PropertyDefinitionBase<Func<object, string>> m_PropPropertyGridGroupNameGenerator
            = PropertyDefinitions.Override(PropertyGridGroupNameGenerator,
                                           null,
                                           x =>
                                           MetadataDefinition.GetValue(x, PropertyGridGroupNameGenerator) ??
                                           MetadataDefinition.GetValue(x, PropertyGridGroupNameGenerator,
                                                                       m_SimilarProperty));

        /// <summary>
        /// Gathers every stored list instead of taking the first one. GetAllValues yields a
        /// sequence of sequences, which SelectMany flattens. Example: {"A","B"} and {"C"} become
        /// ["A","B","C"], and duplicates are kept. ToArray builds the result immediately, so it is
        /// a snapshot taken at the time of the call.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (Type))]
        public static readonly PropertyDefinitionBase<IEnumerable<string>> AvailableTypeIds =
            PropertyDefinitions.DefineSimple<IEnumerable<string>>("Metadata.AvailableTypeIds", null,
                                                                  x =>
                                                                  MetadataDefinition.GetAllValues(x, AvailableTypeIds,
                                                                                                  null)
                                                                                    .SelectMany(
                                                                                        ati => ati)
                                                                                    .ToArray(),
                                                                  PropertyFlags.CategoryInternal);

        /// <summary>
        /// Plain exact lookup, defaulting to false. It is independent of IsHiddenWhenPrototyped, so
        /// a property can be both writable and hidden.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<bool> IsWritableWhenPrototyped =
            PropertyDefinitions.DefineSimple<bool>("Metadata.IsWritableWhenPrototyped",
                                                   false,
                                                   x => MetadataDefinition.GetValue(x, IsWritableWhenPrototyped),
                                                   PropertyFlags.CategoryInternal);

        /// <summary>
        /// Exact lookup, default false. There is no prefix fallback, so each property must set this
        /// flag itself.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<bool> IsHiddenWhenPrototyped =
            PropertyDefinitions.DefineSimple<bool>("Metadata.IsHiddenWhenPrototyped",
                                                   false,
                                                   x => MetadataDefinition.GetValue(x, IsHiddenWhenPrototyped),
                                                   PropertyFlags.CategoryInternal);

        /// <summary>
        /// The stored key is "Metadata.DontExport", not the field name. Any code that looks this
        /// value up by key has to use that string.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<bool> DontExportProperty =
            PropertyDefinitions.DefineSimple<bool>("Metadata.DontExport", false,
                                                   x => MetadataDefinition.GetValue(x, DontExportProperty),
                                                   PropertyFlags.CategoryInternal);

        /// <summary>
        /// As with DontExportProperty, the key string "Metadata.ExportThroughInstance" differs from
        /// the field name.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (PropertyDefinitionBase))]
        public static readonly PropertyDefinitionBase<bool> ExportThroughInstanceProperty =
            PropertyDefinitions.DefineSimple<bool>("Metadata.ExportThroughInstance", false,
                                                   x =>
                                                   MetadataDefinition.GetValue(x, ExportThroughInstanceProperty),
                                                   PropertyFlags.CategoryInternal);

        /// <summary>
        /// Exact lookup only, defaulting to 0.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (Type))]
        public static readonly SimplePropertyDefinition<int> WeightProperty =
            PropertyDefinitions.DefineSimple<int>("Metadata.Weight", 0,
                                                  x => MetadataDefinition.GetValue(x, WeightProperty),
                                                  PropertyFlags.CategoryInternal);

        /// <summary>
        /// Built with the SimplePropertyDefinition constructor instead of DefineSimple, passing two
        /// extra boolean arguments, both false. The getter is still a plain exact lookup.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        public static readonly SimplePropertyDefinition<bool> EditableInPropertyGrid = 
            new SimplePropertyDefinition<bool>("Metadata.EditableInPropertyGrid", false, x => MetadataDefinition.GetValue(x, EditableInPropertyGrid), false, false, PropertyFlags.CategoryInternal);

        #endregion

        /// <summary>
        /// Collects categories from every stored value, flattening and snapshotting them the same
        /// way as AvailableTypeIds. Because the results are concatenated, the same category string
        /// can appear more than once.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Windows.Input.RoutedCommand))]
        public readonly static SimplePropertyDefinition<IEnumerable<string>> CommandCategories = new SimplePropertyDefinition<IEnumerable<string>>("Metadata.CommandCategories", (IEnumerable<string>)null, x => MetadataDefinition.GetAllValues(x, CommandCategories, null).SelectMany(c => c).ToArray(), false, false, PropertyFlags.CategoryInternal);

        /// <summary>
        /// Uses the same gather-and-flatten pattern as CommandCategories but under a separate key,
        /// so the two collections are stored and read independently.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Windows.Input.RoutedCommand))]
        public readonly static SimplePropertyDefinition<IEnumerable<string>> CommandConflictingCategories = new SimplePropertyDefinition<IEnumerable<string>>("Metadata.CommandConflictingCategories", (IEnumerable<string>)null, x => MetadataDefinition.GetAllValues(x, CommandConflictingCategories, null).SelectMany(c => c).ToArray(), false, false, PropertyFlags.CategoryInternal);

        /// <summary>
        /// Exact lookup, returning the stored dictionary reference or null. No prefix fallback is
        /// applied.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public readonly static PropertyDefinitionBase<Dictionary<object, string>> LocalizationDictionary = PropertyDefinitions.DefineSimple<Dictionary<object, string>>("Metadata.LocalizationDictionary", null, x => MetadataDefinition.GetValue(x, LocalizationDictionary), PropertyFlags.CategoryInternal);

        /// <summary>
        /// Exact-lookup string that defaults to null.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public readonly static PropertyDefinitionBase<string> LocalizationFallback = PropertyDefinitions.DefineSimple<string>("Metadata.LocalizationFallback", null, x => MetadataDefinition.GetValue(x, LocalizationFallback), PropertyFlags.CategoryInternal);

        #region References

        /// <summary>
        /// Uses the same null-then-prefix fallback as DisplayNameGenerator. It is the only
        /// order-related value here that can come from a related property, because
        /// PropertyGridOrder itself uses an exact lookup only.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public readonly static PropertyDefinitionBase<Func<object, int>> PropertyGridOrderGenerator = PropertyDefinitions.DefineSimple<Func<object, int>>("Metadata.PropertyGridOrderGenerator", null, x => MetadataDefinition.GetValue(x, PropertyGridOrderGenerator) ?? MetadataDefinition.GetValue(x, PropertyGridOrderGenerator, m_SimilarProperty), PropertyFlags.CategoryInternal);

        #endregion
    }
}
