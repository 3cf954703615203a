/*
 * Declares SCADA metadata properties that are attached to library and diagram objects, and
 * computes their default values. Each property is an AdvancedTemporaryProperty in the "Metadata"
 * group, keyed by a ScadaMetadataProperties entry, with a generator that supplies a value when
 * none is stored. Most generators come from CommonMetadataProperties.CreateInheritedGet with a
 * fixed fallback. SCADAImport, DataPointType_Internal, StateMappings and TpgStateMappings compute
 * their defaults from the resolved library element, the gadget mapper or the variable's type
 * descriptors. Some generators name their own field inside a lambda, so the field is read only
 * when the generator runs, after static initialization has assigned it.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class ScadaTemporaryProperties
    {
        #region Public fields

        /// <summary>
        /// Get a SCADAImport variable
        /// </summary>
        public static readonly AdvancedTemporaryProperty<bool?> SCADAImport =
            AdvancedTemporaryProperty<bool?>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.SCADAImport,
                    GetDefaulSCADAImport(() => SCADAImport),
                    delegatePropertyChanges: true
                );
        /// <summary>
        /// Holds the data point type key as a string. An explicitly stored value is used first,
        /// read through CreateInheritedGet with a null fallback. Otherwise the key of the default
        /// gadget definition chosen by DataPointTypeMapper is used.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<string> DataPointType_Internal =
            AdvancedTemporaryProperty<string>.Create
            (
                "Metadata",
                ScadaMetadataProperties.DataPointType,
                x =>
                {
                    // datapoint type
                    // explicitne nastaveny vlastnostou DataPointType
                    var dp = ((Func<object, string>)
                    CommonMetadataProperties.CreateInheritedGet<string>(() => DataPointType_Internal, null))(x);
                    // Only null falls through to the gadget default, so an explicitly stored empty
                    // string is returned as is.
                    if (dp != null)
                        return dp;

                    // nastaveny pres dialog "Default DataPoint Type" nebo pres "FunctionalOperation" (SCADA gadget)
                    var defaultGadgetDefinition = DataPointTypeMapper.GetDefaultGadgetDefinition(x);
                    // When the mapper finds no default gadget, the result is null and the property
                    // has no data point type.
                    return defaultGadgetDefinition?.DataPointTypeKey;
                },
                delegatePropertyChanges: true
            );
        /// <summary>
        /// Converts between the string key stored in DataPointType_Internal and
        /// DpTableGadgetDefinition objects. Reads look the key up in the current
        /// ScadaGadgetManager, and writes store only the definition's key.
        /// </summary>
        public static readonly TemporaryPropertyDefinition<DpTableTemplateModel.DpTableGadgetDefinition, object>
            DataPointType_Temporary = new TemporaryPropertyDefinition<DpTableTemplateModel.DpTableGadgetDefinition, object>(
                "Temporary.Library.Metadata.ExportImportScada_DataPointType",
                target =>
                {
                    // A null target returns null before DataPointType_Internal or the gadget
                    // manager is consulted.
                    if (target == null)
                        return null;
                    // This Get can run the generator above, so with nothing stored the lookup uses
                    // the default gadget's key.
                    var dataPointType = DataPointType_Internal.Get(target);
                    return DpTableTemplateModel.ScadaGadgetManager.Current.GetDpTableGadgetDefinition(dataPointType);
                },
                (target, value) =>
                {
                    // A null value is ignored, so assigning null never clears a stored key.
                    if (target == null || value == null)
                        return;
                    DataPointType_Internal.Set(target, value.DataPointTypeKey);
                }
            );

        ///<summary>
        ///Get state mapping
        ///</summary>
        public static readonly AdvancedTemporaryProperty<StateMappings<ScadaStateMapping>> StateMappings =
                AdvancedTemporaryProperty<StateMappings<ScadaStateMapping>>.Create(
                    "Metadata",
                    ScadaMetadataProperties.StateMappings,
                    CreateDefaultStateMappings,
                    delegatePropertyChanges: true
                );

        ///<summary>
        ///Get alarm state mapping
        ///</summary>
        public static readonly AdvancedTemporaryProperty<StateMappings<ScadaTpgStateMapping>> TpgStateMappings =
                AdvancedTemporaryProperty<StateMappings<ScadaTpgStateMapping>>.Create(
                    "Metadata",
                    ScadaMetadataProperties.TpgStateMappings,
                    CreateDefaultTpgStateMappings,
                    delegatePropertyChanges: true
                );

        ///<summary>
        ///Get CheckAlarmMin variable
        ///</summary>
        public static readonly AdvancedTemporaryProperty<bool> CheckAlarmMin =
                AdvancedTemporaryProperty<bool>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.CheckAlarmMin,
                    (Func<object, bool>)
                    CommonMetadataProperties.CreateInheritedGet<bool>(() => CheckAlarmMin, false),
                    delegatePropertyChanges: true
                );

        /// <summary>
        /// Like CheckAlarmMin, the fallback here is false.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<bool> CheckAlarmMax =
                AdvancedTemporaryProperty<bool>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.CheckAlarmMax,
                    (Func<object, bool>)
                    CommonMetadataProperties.CreateInheritedGet<bool>(() => CheckAlarmMax, false),
                    delegatePropertyChanges: true
                );

        /// <summary>
        /// Falls back to AnalogOutputType.PlusMinusInit, written with its full namespace because
        /// the field shares the enum's name.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<AnalogOutputType> AnalogOutputType =
                AdvancedTemporaryProperty<AnalogOutputType>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.AnalogOutputType,
                    (Func<object, AnalogOutputType>)
                    CommonMetadataProperties.CreateInheritedGet<AnalogOutputType>(() => AnalogOutputType, RALROVO.SharkPLC.IDE.Definitions.AnalogOutputType.PlusMinusInit),
                    delegatePropertyChanges: true
                );

        /// <summary>
        /// CheckLowLimit, CheckHighLimit and AlarmMemoryEnabled fall back to true, unlike the alarm
        /// min/max checks.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<bool> CheckLowLimit =
                AdvancedTemporaryProperty<bool>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.CheckLowLimit,
                    (Func<object, bool>)
                    CommonMetadataProperties.CreateInheritedGet<bool>(() => CheckLowLimit, defaultVal: true),
                    delegatePropertyChanges: true
                );

        public static readonly AdvancedTemporaryProperty<bool> CheckHighLimit =
                AdvancedTemporaryProperty<bool>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.CheckHighLimit,
                    (Func<object, bool>)
                    CommonMetadataProperties.CreateInheritedGet<bool>(() => CheckHighLimit, defaultVal: true),
                    delegatePropertyChanges: true
                );

        public static readonly AdvancedTemporaryProperty<bool> AlarmMemoryEnabled =
                AdvancedTemporaryProperty<bool>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.AlarmMemoryEnabled,
                    (Func<object, bool>)
                    CommonMetadataProperties.CreateInheritedGet<bool>(() => AlarmMemoryEnabled, defaultVal: true),
                    delegatePropertyChanges: true
                );

        /// <summary>
        /// With nothing stored, the delay is TimeSpan.Zero.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<TimeSpan> AlarmDelay =
                AdvancedTemporaryProperty<TimeSpan>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.AlarmDelay,
                    (Func<object, TimeSpan>)
                    CommonMetadataProperties.CreateInheritedGet<TimeSpan>(() => AlarmDelay, defaultVal: TimeSpan.Zero),
                    delegatePropertyChanges: true
                );

        /// <summary>
        /// Decrement falls back to -1.0 and Increment to +1.0, so the two defaults are a symmetric
        /// step of one unit.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<double> Decrement =
                AdvancedTemporaryProperty<double>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.Decrement,
                    (Func<object, double>)
                    CommonMetadataProperties.CreateInheritedGet<double>(() => Decrement, defaultVal: -1.0d),
                    delegatePropertyChanges: true
                );

        public static readonly AdvancedTemporaryProperty<double> Increment =
                AdvancedTemporaryProperty<double>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.Increment,
                    (Func<object, double>)
                    CommonMetadataProperties.CreateInheritedGet<double>(() => Increment, defaultVal: 1.0d),
                    delegatePropertyChanges: true
                );

        /// <summary>
        /// The fallback is default(AnalogButtons), the type's zero or null value.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<AnalogButtons> AnalogButtons =
                AdvancedTemporaryProperty<AnalogButtons>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.AnalogButtons,
                    (Func<object, AnalogButtons>)
                    CommonMetadataProperties.CreateInheritedGet<AnalogButtons>(() => AnalogButtons, default(AnalogButtons)),
                    delegatePropertyChanges: true
                );

        /// <summary>
        /// The fallback is null, so a name exists only where one is stored or produced by
        /// CreateInheritedGet.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<string> UserFriendlyName =
                AdvancedTemporaryProperty<string>.Create
                (
                    "Metadata",
                    ScadaMetadataProperties.UserFriendlyName,
                    (Func<object, string>)
                    CommonMetadataProperties.CreateInheritedGet<string>(() => UserFriendlyName, null),
                    delegatePropertyChanges: true
                );
        #endregion




        #region Public methods

        /// <summary>
        /// Reduces a diagram or model object to the library element behind it. An FbdNode becomes
        /// its resolved variable model's element, and a VariableModel becomes its Variable. The
        /// final "as" cast yields null for any object of another type.
        /// </summary>
        public static LibraryElement GetLibraryElement(object target)
        {
            if (target is FbdNode fbdNode)
            {
                var variableModelReference = fbdNode.GetVariableModel();
                // Comparing with true covers both a null reference and an unresolved one. In
                // either case target stays the FbdNode.
                if (variableModelReference?.IsResolved == true)
                    target = variableModelReference.Element;
            }

            // Runs after the FbdNode step, so a node resolved to a VariableModel is unwrapped
            // again to its Variable.
            if (target is VariableModel variableModel)
                target = variableModel.Variable;

            return target as LibraryElement;
        }


        /// <summary>
        /// Takes a factory rather than the property itself, because the generator is built while
        /// SCADAImport is still being initialized. The returned delegate reads the value stored on
        /// the library element without triggering generation. It stores that value, or false, on
        /// the original object and returns the value read.
        /// </summary>
        public static Func<object, bool?> GetDefaulSCADAImport(Func<AdvancedTemporaryProperty<bool?>> prop)
        {
            return (originalTarget) =>
            {
                // The lookup uses the resolved library element, but the write below goes to the
                // original object, which may be an FbdNode or a VariableModel.
                var target = GetLibraryElement(originalTarget);
                // If no library element is found, nothing is stored and the result is null.
                if (target != null)
                {
                    var property = prop();
                    //pokud nemá hodnotu nastavenou, tak se inicializuje podle výchozí hodnoty
                    var defaultObj = property.GetWithoutDefaultValueGenerator(target);
                    // Writes false when nothing was stored, so the original object then holds an
                    // explicit value. For example, an element with no stored value leads to false
                    // being stored and null being returned.
                    property.Set(originalTarget, defaultObj ?? false);

                    return defaultObj;
                }
                return null;
            };
        }

        /// <summary>
        /// Reports whether SCADA import is enabled, treating a property that still has its default
        /// value as disabled.
        /// </summary>
        public static bool GetSCADAImportDeferred(object target)
        {
            // v pripade deferred se neto nepreklada
            if (SCADAImport.HasDefaultValue(target))
            {
                // Returning before Get means the default generator never runs, so checking does
                // not write a value onto the target.
                return false;
            }

            // A null value counts as false.
            return SCADAImport.Get(target) ?? false;

        }


        #endregion


        #region Private methods

        /// <summary>
        /// Vytvori state mapping podle metadat nebo podle typu
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private static StateMappings<ScadaStateMapping> CreateDefaultStateMappings(object target)
        {
            // Logika je následující:
            // Najít export element podle LibraryElementSource
            // Pokud tam je Variable, hledat na Type StateMappings metadata.
            // Pokud není vlastní typ a / nebo se nenajde, podívat se na metadata Type, tam by default měly být.

            var p = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, "LibraryElementSource");
            // The handler registered for "LibraryElementSource" maps the target to its source. Any
            // source that is not a Variable leads to a null result.
            var variable = p.GetGetTarget(target) as Variable;

            if (variable != null)
            {
                // A descriptor implementing IStTypeScadaStateMappingsDescriptor wins and receives
                // the matched descriptor type. IScadaStateMappingsDescriptor is tried only after
                // it.
                if (variable.Type.TryFindDescriptor<IStTypeScadaStateMappingsDescriptor>(out var descriptorType, out var descriptor))
                    return descriptor.GetDefaultScadaStateMappings(descriptorType);

                if (variable.Type.TryFindDescriptor<IScadaStateMappingsDescriptor>(out _, out var descriptor2))
                    return descriptor2.GetDefaultScadaStateMappings();
            }

            // Null when there is no Variable or neither descriptor kind is found on its type.
            return null;
        }

        /// <summary>
        /// Builds value-type TPG state mappings from the variable's TPG state descriptions. Targets
        /// that are not a VariableModel return null.
        /// </summary>
        internal static StateMappings<ScadaTpgStateMapping> CreateDefaultTpgStateMappings(object target)
        {
            if (!(target is VariableModel variableModel))
                return null;

            // The handler is requested for variableModel and then applied to target, which is the
            // same object after the pattern check.
            IPropertyTargetHandler p = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(variableModel, "LibraryElementSource");
            var variable = p.GetGetTarget(target) as Variable;

            ScadaTpgStateMapping[] stateMappings = null;

            if (variable != null)
            {
                // The type checks run in order bool, int, double, and the first match decides the
                // element type of the descriptions.
                if (variable.Type.IsBoolTPG())
                {
                    // Boolean states become numeric values, true to 1 and false to 0.
                    var descriptions = GetTpgStateDescriptions<bool>(variableModel);
                    stateMappings = descriptions.Select(stateDescription => new ScadaTpgStateMapping
                        {
                            MappingType = StateMappingType.Value,
                            Value = stateDescription.Value ? 1 : 0,
                            Text = stateDescription.Description,
                            Color = stateDescription.Color,
                        })
                        .ToArray();
                }
                else if (variable.Type.IsIntTPG())
                {
                    // The ushort value is used directly as the mapping value.
                    var descriptions = GetTpgStateDescriptions<ushort>(variableModel);
                    stateMappings = descriptions.Select(stateDescription => new ScadaTpgStateMapping
                    {
                        MappingType = StateMappingType.Value,
                        Value = stateDescription.Value,
                        Text = stateDescription.Description,
                        Color = stateDescription.Color,
                    })
                    .ToArray();
                }
                else if (variable.Type.IsDoubleTPG())
                {
                    // Float values are converted to decimal. For example, 2.5f becomes 2.5m.
                    var descriptions = GetTpgStateDescriptions<float>(variableModel);
                    stateMappings = descriptions.Select(stateDescription => new ScadaTpgStateMapping
                        {
                            MappingType = StateMappingType.Value,
                            Value = (decimal)stateDescription.Value,
                            Text = stateDescription.Description,
                            Color = stateDescription.Color,
                        })
                        .ToArray();
                }
            }

            // An empty description array still produces a StateMappings with zero entries. Null is
            // returned only when no Variable was found or its type is none of the three kinds.
            if (stateMappings != null)
                return new StateMappings<ScadaTpgStateMapping>(StateMappingType.Value, stateMappings);
            else
                return null;
        }

        /// <summary>
        /// Returns TPG state descriptions typed as T, falling back to an empty array. Stored
        /// descriptions take precedence, and otherwise the type descriptor's defaults are used.
        /// </summary>
        private static StateDescription<T>[] GetTpgStateDescriptions<T>(VariableModel variableModel)
        {
            var emptyResult = Array.Empty<StateDescription<T>>();

            // The property pattern also rejects a null Type, not only one of another class.
            if (!(variableModel.Type as RALROVO.SharkPLC.Compiler.STLib.Type is { } variableType))
                return emptyResult;

            // pokud se nepodarilo ziskat typovy deskriptor, tak se nic nenastavuje, 
            // tady se pouze zrusi export import tpg / alarmu na scade
            if (!StTypeDescriptorManager.Current.TryGetDescriptor<IStTypeTpgDescriptor>(variableType, out var typeTpgDescriptor))
                return emptyResult;

            // A non-null stored list, even an empty one, is returned converted and the descriptor
            // defaults are skipped.
            var persistentDescriptions = TemporaryPropertiesTpg.TpgStateDescriptions.Get(variableModel);

            if (persistentDescriptions != null)
            {
                var descriptions = persistentDescriptions
                    .Select(d => d.Convert<T>())
                    .ToArray();

                return descriptions;
            }

            // Cast throws InvalidCastException unless every default state is a
            // StateDescription<T>, so T must match the descriptor's state type: bool, ushort or
            // float as the caller picks.
            var result = typeTpgDescriptor.GetDefaultStates()
                .Cast<StateDescription<T>>()
                .ToArray();

            return result;
        }

        #endregion
    }
}
