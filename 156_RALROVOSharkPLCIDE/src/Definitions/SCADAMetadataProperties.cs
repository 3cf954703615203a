/*
 * Declares the SCADA export settings a library element can carry, in two layers.
 * SCADAMetadataProperties holds the stored, user-editable, serialized values for the
 * library.metadata.vmodel and library.metadata.parameter definitions, each with its own default.
 * SCADATemporaryProperties wraps each stored property in a temporary one whose default comes from
 * a generator: SCADAImport resolves FBD nodes and variable models to their library element, the
 * others use an inherited getter whose fallback can differ from the stored default (Decrement
 * falls back to -1.0 and Increment to 1.0, while both store 0). Data point type adds an internal
 * nullable layer plus a non-null wrapper that asks the mapper for a type when nothing is set. Each
 * AdvancedTemporaryProperty reaches itself through a lambda, which lets it be built during static
 * field initialization.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using StateMappings = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.StateMappings;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Contains definitions of all properties introduced to metadata model
    /// by this module.
    /// </summary>
    public static class SCADAMetadataProperties
    {
        /// <summary>
        /// SCADA Import property.
        /// This property only applies to Library Elements.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool?> SCADAImport =
                                        PropertyDefinitions.DefineSimple<bool?>(
                                            "Library.Metadata.ExportImportScada_SCADAImport",
                                            default(bool?),
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);
        /// <summary>
        /// DataPointType property.
        /// This property only applies to Library Elements.
        /// If this property is not set, default will be defined by SCADA Metadata
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<DataPointType?> DataPointType =
                                        PropertyDefinitions.DefineSimple<DataPointType?>(
                                            "Library.Metadata.ExportImportScada_DataPointType",
                                            default(DataPointType?),
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);

        /// <summary>
        /// StateMappings property
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<StateMappings> StateMappings =
                                        PropertyDefinitions.DefineSimple<StateMappings>(
                                            "Library.Metadata.ExportImportScada_StateMappings",
                                            default(StateMappings),
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);

        /// <summary>
        /// CheckAlarmMin Property.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> CheckAlarmMin =
                                        PropertyDefinitions.DefineSimple<bool>(
                                            "Library.Metadata.ExportImportScada_CheckAlarmMin",
                                            false,
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);

        /// <summary>
        /// CheckAlarmMax Property.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> CheckAlarmMax =
                                        PropertyDefinitions.DefineSimple<bool>(
                                            "Library.Metadata.ExportImportScada_CheckAlarmMax",
                                            false,
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);

        /// <summary>
        /// AnalogOutputType Property.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<AnalogOutputType> AnalogOutputType =
                                        PropertyDefinitions.DefineSimple<AnalogOutputType>(
                                            "Library.Metadata.ExportImportScada_AnalogOutputType",
                                            IDE.Definitions.AnalogOutputType.PlusMinusInit,
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);
        /// <summary>
        /// CheckLowLimit Property.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> CheckLowLimit =
                                        PropertyDefinitions.DefineSimple<bool>(
                                            "Library.Metadata.ExportImportScada_CheckLowLimit",
                                            false,
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);

        /// <summary>
        /// CheckHighLimit Property.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> CheckHighLimit =
                                        PropertyDefinitions.DefineSimple<bool>(
                                            "Library.Metadata.ExportImportScada_CheckHiLimit",
                                            false,
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);

        /// <summary>
        /// Decrement Property.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<double> Decrement =
                                        PropertyDefinitions.DefineSimple<double>(
                                            "Library.Metadata.ExportImportScada_Decrement",
                                            0,
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);

        /// <summary>
        /// Increment Property.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<double> Increment =
                                        PropertyDefinitions.DefineSimple<double>(
                                            "Library.Metadata.ExportImportScada_Increment",
                                            0,
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);

        /// <summary>
        /// AnalogButtons property
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<AnalogButtons> AnalogButtons =
                                        PropertyDefinitions.DefineSimple<AnalogButtons>(
                                            "Library.Metadata.ExportImportScada_AnalogButtons",
                                            default(AnalogButtons),
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);

        /// <summary>
        /// UserFriendlyName
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<string> UserFriendlyName =
                                        PropertyDefinitions.DefineSimple<string>(
                                            "Library.Metadata.ExportImportScada_UserFriendlyName",
                                            (string)null,
                                            null,
                                            PropertyFlags.EditableByUser | PropertyFlags.Serialized);
    }

    /// <summary>
    /// Contains definitions of all temporary properties introduced to metadata model
    /// by this module.
    /// </summary>
    public static class SCADATemporaryProperties
    {
        /// <summary>
        /// Gets the variable model within target object if any.
        /// </summary>
        /// <param name="target">An original target of a property getter.</param>
        /// <returns>Variable library element - if present in the target.</returns>
        public static LibraryElement GetLibraryElement(object target)
        {
            // Unwraps the target in up to two steps. An FBD node becomes the element of its
            // variable model reference, and a variable model becomes its Variable. Whatever
            // results is returned only if it is a LibraryElement; otherwise the result is null.
            var fbdNode = target as FbdNode;
            // A node with no variable model, or one whose reference is not resolved, keeps the
            // node itself as the target and falls through unchanged to the casts below.
            if (fbdNode != null)
            {
                // The reference is fetched once and then checked, so an unresolved reference is
                // skipped instead of having its Element read.
                var vmRef = fbdNode.GetVariableModel();
                // Only a resolved reference has an element to continue with; otherwise the node
                // stays the target.
                if (vmRef != null && vmRef.IsResolved)
                    target = vmRef.Element;
            }
            // Runs both for the original target and for the element reached from a node. If that
            // element is a VariableModel, it is unwrapped to its Variable here as well, so a node
            // leads all the way to the variable.
            var vm = target as VariableModel;
            if (vm != null)
                target = vm.Variable;
            // Any other target, including null, yields null rather than throwing, because an as
            // cast returns null on a type mismatch.
            return target as LibraryElement;
        }

        /// <summary>
        /// Gets default SCADA Import value.
        /// </summary>
        /// <returns>Flag</returns>
        public static Func<object, bool?> GetDefaulSCADAImport(Func<AdvancedTemporaryProperty<bool?>> prop)
        {
            // Builds the default-value generator for SCADAImport. prop is a delegate rather than
            // the property itself because the property is still being constructed when this method
            // runs; reading the field directly here would give null.
            return (originalTarget) =>
            {
                // Targets that do not lead to a library element get null, meaning no SCADA import
                // value is known for them.
                var le = GetLibraryElement(originalTarget);
                if (le != null)
                {
                    // Invoked only when the generator runs, by which time the static field has
                    // been assigned, so the lambda from the field initializer returns the finished
                    // property.
                    var intProp = prop.Invoke();
                    // Uses the getter without a default generator, so the read reports only what
                    // is stored on the element (null when unset) instead of calling back into this
                    // same default.
                    bool? value = intProp.GetWithoutDefaultValueGenerator(le);
                    // Stores the result on the original target, writing false when the element has
                    // nothing stored. For example, an element with no value leaves the target
                    // holding false, while this call still returns null.
                    intProp.Set(originalTarget, value ?? false);
                    // Returns the element's own value, not the one just stored, so a caller can
                    // see null here even though the target now holds false.
                    return value;
                }
                return default(bool?);
            };
        }

        /// <summary>
        /// SCADAImport
        /// </summary>
        public static readonly AdvancedTemporaryProperty<bool?> SCADAImport =
            AdvancedTemporaryProperty<bool?>.Create("Metadata",
                                                    SCADAMetadataProperties.SCADAImport,
                                                    GetDefaulSCADAImport(() => SCADAImport),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );
        /// <summary>
        /// Nullable backing property for DataPointType_Temporary. It holds null when no type has
        /// been chosen, and its inherited getter falls back to null, which lets the wrapper below
        /// tell an explicit or inherited choice from an unset one.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<DataPointType?> DataPointType_Internal =
            AdvancedTemporaryProperty<DataPointType?>.Create("Metadata",
                                                    SCADAMetadataProperties.DataPointType,
                                                    CommonMetadataProperties.CreateInheritedGet<DataPointType?>(
                                                        () => DataPointType_Internal,
                                                        default(DataPointType?)),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );
        /// <summary>
        /// DataPointType
        /// </summary>
        public static readonly TemporaryPropertyDefinition<DataPointType, object> DataPointType_Temporary =
            new TemporaryPropertyDefinition<DataPointType, object>(
                name: "Temporary.Library.Metadata.ExportImportScada_DataPointType",
                getter: (target) =>
                {
                    // A null target has no variable to map, so NotSet is returned without calling
                    // into the internal property or the mapper.
                    if (target == null)
                    {
                        return DataPointType.NotSet;
                    }
                    // An explicit or inherited value wins. Only when the chain yields null does
                    // the mapper pick a type from the target itself, so a variable with nothing
                    // set gets the mapper's choice while one set to a type keeps it.
                    var value = DataPointType_Internal.Get(target);
                    if (value != null)
                        return value.Value;
                    // The computed default is not written back, so it is worked out again on every
                    // read and follows any change to the variable that the mapper looks at.
                    return LibraryModel.DataPointTypeMapper.GetDefaultDataPointTypeForVariable(target);
                },
                 setter: (target, value) =>
                 {
                     // A null target is ignored, mirroring the getter, so setting a value with
                     // nothing selected does nothing and does not throw.
                     if (target == null)
                     {
                         return;
                     }
                     // Writes through the nullable internal property, so the assigned type becomes
                     // explicit and, read back by the getter above, takes precedence over the
                     // mapper's default.
                     DataPointType_Internal.Set(target, value);
                 }
                );
        
        /// <summary>
        /// StateMappings
        /// </summary>
        public static readonly AdvancedTemporaryProperty<StateMappings> StateMappings =
            AdvancedTemporaryProperty<StateMappings>.Create("Metadata",
                                                    SCADAMetadataProperties.StateMappings,
                                                    CommonMetadataProperties.CreateInheritedGet<StateMappings>(() => StateMappings, default(StateMappings)),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );

        /// <summary>
        /// CheckAlarmMin
        /// </summary>
        public static readonly AdvancedTemporaryProperty<bool> CheckAlarmMin =
            AdvancedTemporaryProperty<bool>.Create("Metadata",
                                                    SCADAMetadataProperties.CheckAlarmMin,
                                                    CommonMetadataProperties.CreateInheritedGet<bool>(() => CheckAlarmMin, false),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );

        /// <summary>
        /// CheckAlarmMax
        /// </summary>
        public static readonly AdvancedTemporaryProperty<bool> CheckAlarmMax =
            AdvancedTemporaryProperty<bool>.Create("Metadata",
                                                    SCADAMetadataProperties.CheckAlarmMax,
                                                    CommonMetadataProperties.CreateInheritedGet<bool>(() => CheckAlarmMax, false),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );

        /// <summary>
        /// AnalogOutputType
        /// </summary>
        public static readonly AdvancedTemporaryProperty<AnalogOutputType> AnalogOutputType =
            AdvancedTemporaryProperty<AnalogOutputType>.Create("Metadata",
                                                    SCADAMetadataProperties.AnalogOutputType,
                                                    CommonMetadataProperties.CreateInheritedGet<AnalogOutputType>(() => AnalogOutputType, IDE.Definitions.AnalogOutputType.PlusMinusInit),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );
        /// <summary>
        /// CheckLowLimit
        /// </summary>
        public static readonly AdvancedTemporaryProperty<bool> CheckLowLimit =
            AdvancedTemporaryProperty<bool>.Create("Metadata",
                                                    SCADAMetadataProperties.CheckLowLimit,
                                                    CommonMetadataProperties.CreateInheritedGet<bool>(() => CheckLowLimit, false),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );

        /// <summary>
        /// CheckHighLimit
        /// </summary>
        public static readonly AdvancedTemporaryProperty<bool> CheckHighLimit =
            AdvancedTemporaryProperty<bool>.Create("Metadata",
                                                    SCADAMetadataProperties.CheckHighLimit,
                                                    CommonMetadataProperties.CreateInheritedGet<bool>(() => CheckHighLimit, false),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );
        /// <summary>
        /// Decrement
        /// </summary>
        public static readonly AdvancedTemporaryProperty<double> Decrement =
            AdvancedTemporaryProperty<double>.Create("Metadata",
                                                    SCADAMetadataProperties.Decrement,
                                                    CommonMetadataProperties.CreateInheritedGet<double>(() => Decrement, -1.0),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );

        /// <summary>
        /// Increment
        /// </summary>
        public static readonly AdvancedTemporaryProperty<double> Increment =
            AdvancedTemporaryProperty<double>.Create("Metadata",
                                                    SCADAMetadataProperties.Increment,
                                                    CommonMetadataProperties.CreateInheritedGet<double>(() => Increment, 1.0),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );

        /// <summary>
        /// AnalogButtons
        /// </summary>
        public static readonly AdvancedTemporaryProperty<AnalogButtons> AnalogButtons =
            AdvancedTemporaryProperty<AnalogButtons>.Create("Metadata",
                                                    SCADAMetadataProperties.AnalogButtons,
                                                    CommonMetadataProperties.CreateInheritedGet<AnalogButtons>(() => AnalogButtons, default(AnalogButtons)),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );

        /// <summary>
        /// UserFriendlyName
        /// </summary>
        public static readonly AdvancedTemporaryProperty<string> UserFriendlyName =
            AdvancedTemporaryProperty<string>.Create("Metadata",
                                                    SCADAMetadataProperties.UserFriendlyName,
                                                    CommonMetadataProperties.CreateInheritedGet<string>(() => UserFriendlyName, null),
                                                    delegatePropertyChanges: true,
                                                    nullAsTakeSourcePropertyDefault: false
                                                    );
    }
}
