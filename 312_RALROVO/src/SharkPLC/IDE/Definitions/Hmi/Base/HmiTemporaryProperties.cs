/*
 * Defines computed HMI properties for property-grid targets such as FBD nodes, variable models,
 * variables, programs and document items, and the grid metadata that labels them. ResolveVariable
 * maps a grid target to its LibraryElement. The default-value generators (CreateInheritedGet,
 * CreateInheritedGetSet_Val, GetDefaultHmiImport, GetDefaultDefaultDisplayName) read the value
 * stored on that element through GetWithoutDefaultValueGenerator and usually write the result back
 * onto the original target with Set. Default state mappings come from the type descriptor of the
 * target's type. TrueText and FalseText are read-only texts picked out of the state mappings.
 * HmiTemporaryPropertiesMetadata places every property in the "HMI" grid group with a display name
 * and an order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.Compiler.STLib;
using XmlChar = System.UInt16;
using Program = RALROVO.SharkPLC.Compiler.STLib.Program;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using static RALROVO.SharkPLC.IDE.Definitions.VariablePredicates;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public static class HmiTemporaryProperties
    {
        /// <summary>
        /// Returns false while HmiImport still has its default value on the target. Otherwise it
        /// returns true only when the stored value is true, so both null and false give false.
        /// </summary>
        public static bool GetHmiImportDeferred(object target)
        {
            if (HmiImport.HasDefaultValue(target))
            {
                return false;
            }
            else
            {
                return HmiImport.Get(target) == true;
            }
        }

        /// <summary>
        /// Finds the type in a fixed order: first the type of the LibraryElementSource variable,
        /// then the Type of a VariableModel target when it is an STLib Type, then the target itself
        /// when it is a Type. The first non-null match is used.
        /// </summary>
        private static StateMappings CreateDefaultStateMappings(object target)
        {
            // LibraryElementSource is a deferred value, so we need to get the value manually
            object source = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, "LibraryElementSource").GetGetTarget(target);
            Type targetType = null;
            if (source is Variable)
            {
                targetType = (source as Variable).Type;
            }

            if (targetType == null && target is VariableModel)
            {
                targetType = (target as VariableModel).Type as Type;
            }

            if (targetType == null && target is Type)
            {
                targetType = target as Type;
            }

            // Without a state-mappings descriptor for the type, StateMappings.Default is returned.
            if (StTypeDescriptorManager.Current.TryGetDescriptor(targetType, out IStTypeStateMappingsDescriptor descriptor))
            {
                // Each descriptor mapping is wrapped in a new StateMapping, and the whole set is
                // tagged as StateMappingType.Value.
                var mappings = descriptor.GetDefaultStateMappings(targetType)?.Select(stateMapping => new StateMapping(stateMapping)).ToArray();
                return new StateMappings(StateMappingType.Value, mappings);
            }

            return StateMappings.Default;
        }

        /// <summary>
        /// Builds a default-value generator for reference types. It resolves the target to its
        /// library element and reads that element's stored value, falling back to defaultVal when
        /// the value is null. Example: an FBD node whose variable has no stored value gets
        /// defaultVal, and because the node is a different object from the variable, defaultVal is
        /// also Set onto the node. An unresolvable target returns defaultVal and stores nothing.
        /// </summary>
        public static Func<object, T> CreateInheritedGet<T>(Func<AdvancedTemporaryProperty<T>> prop, T defaultVal, bool setVal = true) where T : class
        {
            return originalTarget =>
            {
                LibraryElement target = ResolveVariable(originalTarget);

                T value = default(T);
                // keep the value in sync
                // this may be called before we return in this if block for some property targets
                if (target != null)
                {
                    value = prop().GetWithoutDefaultValueGenerator(target);
                    if (value == null)
                    {
                        value = defaultVal;
                    }

                    // The copy onto the target is skipped when the target is the resolved element
                    // itself, and also when setVal is false.
                    if (setVal && !ReferenceEquals(target, originalTarget))
                    {
                        prop().Set(originalTarget, value);
                    }

                    return value;
                }

                return defaultVal;
            };
        }

        /// <summary>
        /// The generator is given a lambda that returns HmiImport, not the field itself, because
        /// the field is still unassigned while its own initializer runs. The lambda reads the field
        /// only when the generator is later called. DefaultDisplayNameLcd and
        /// DefaultFormattingString rely on the same deferred lookup.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<bool?> HmiImport = AdvancedTemporaryProperty<bool?>.Create("Metadata", HmiProperties.HmiImport,
            GetDefaultHmiImport(() => HmiImport), true, false);

        /// <summary>
        /// This value is computed by HmiTemplateManager through GetIsHmiUsed rather than inherited
        /// from a variable.
        /// </summary>
        public static readonly TemporaryPropertyDefinition<bool, object> HmiUsed = AdvancedTemporaryProperty<bool>.Create("Metadata", HmiProperties.HmiUsed, GetIsHmiUsed, false, false);

        public static readonly AdvancedTemporaryProperty<string> DefaultDisplayNameLcd = AdvancedTemporaryProperty<string>.Create("Metadata", HmiProperties.DefaultDisplayNameLcd,
            obj => { return GetDefaultDefaultDisplayName(obj, DefaultDisplayNameLcd); }, true, false);

        public static readonly AdvancedTemporaryProperty<StateMappings> DefaultStatesMapping = AdvancedTemporaryProperty<StateMappings>.Create("Metadata", HmiProperties.DefaultStatesMapping, CreateDefaultStateMappings, true, false);

        /// <summary>
        /// Inherits the formatting string from the resolved variable. When the variable has none,
        /// it falls back to the default value of the persisted HmiProperties definition.
        /// </summary>
        public static readonly AdvancedTemporaryProperty<string> DefaultFormattingString = AdvancedTemporaryProperty<string>.Create("Metadata", HmiProperties.DefaultFormattingString,
            CreateInheritedGet(() => DefaultFormattingString, HmiProperties.DefaultFormattingString.DefaultValue), true, true);
        /// <summary>
        /// The getter returns the text mapped to value 1. The setter discards its input, so editing
        /// this row has no effect. FalseText does the same for value 0.
        /// </summary>
        public static readonly TemporaryPropertyDefinition<string, object> TrueText = new TemporaryPropertyDefinition<string, object>("Temporary.Hmi.Base.TrueText",
            obj => { return GetBoolTpgTextForValue(obj, true); },
            (obj, value) => { return; }, null);
        public static readonly TemporaryPropertyDefinition<string, object> FalseText = new TemporaryPropertyDefinition<string, object>("Temporary.Hmi.Base.FalseText",
            obj => { return GetBoolTpgTextForValue(obj, false); },
            (obj, value) => { return; }, null);

        /// <summary>
        /// Reads the nullable flag from the resolved element and stores GetValueOrDefault on the
        /// original target, but returns the raw nullable value. Example: an element with no value
        /// makes the target store false while the call returns null. The Set happens even when the
        /// target is the element itself. An unresolvable target returns null and stores nothing.
        /// </summary>
        public static Func<object, bool?> GetDefaultHmiImport(Func<AdvancedTemporaryProperty<bool?>> prop)
        {
            return originalTarget =>
            {
                LibraryElement target = ResolveVariable(originalTarget);
                if (target != null)
                {
                    var AdvProp = prop();
                    var value = AdvProp.GetWithoutDefaultValueGenerator(target);
                    AdvProp.Set(originalTarget, value.GetValueOrDefault());
                    return value;
                }

                return null;
            };
        }

        /// <summary>
        /// This value-type variant treats default(T) as unset. For int, a stored 0 is replaced by
        /// defaultVal, so a real zero cannot be told apart from a missing value.
        /// </summary>
        public static Func<object, T> CreateInheritedGetSet_Val<T>(Func<AdvancedTemporaryProperty<T>> prop, T defaultVal, bool setVal = true) where T : struct
        {
            return originalTarget =>
            {
                LibraryElement target = ResolveVariable(originalTarget);

                T value = default(T);
                // keep the value in sync
                // this may be called before we return in this if block for some property targets
                if (target != null)
                {
                    value = prop().GetWithoutDefaultValueGenerator(target);
                    if (value.Equals(default(T)))
                    {
                        value = defaultVal;
                    }

                    if (setVal && !ReferenceEquals(target, originalTarget))
                    {
                        prop().Set(originalTarget, value);
                    }

                    return value;
                }

                return defaultVal;
            };
        }

        /// <summary>
        /// Target types are checked in this order: FbdNode, then VariableModel, then Variable. Any
        /// other object resolves to null.
        /// </summary>
        public static LibraryElement ResolveVariable(object propertyGridTarget)
        {
            var node = propertyGridTarget as FbdNode;
            if (node != null)
            {
                // return the definition element of the variable
                // if no variable exists, use the name of the element as placeholder
                return LibraryElementReference.Create(node.GetFullNameAsIdentifier().AsCompound(), 
                    CompilationProperties.ModuleNameProperty.Get(node.Project)).Element;
            }
            var variableModel = propertyGridTarget as VariableModel;
            if (variableModel != null)
            {
                return variableModel.Variable;
            }
            var variable = propertyGridTarget as Variable;
            if (variable != null)
            {
                return variable;
            }
            return null;
        }

        /// <summary>
        /// Delegates entirely to HmiTemplateManager.Current.
        /// </summary>
        public static bool GetIsHmiUsed(object target)
        {
            return HmiTemplateManager.Current.IsHmiUsed(target);
        }

        /// <summary>
        /// Programs and document items return their own names without consulting any stored value.
        /// A resolvable target prefers the display name stored on its element and falls back to the
        /// element's name.
        /// </summary>
        private static string GetDefaultDefaultDisplayName(object target, AdvancedTemporaryProperty<string> sourceProp)
        {
            if (target is Program)
            {
                return (target as Program).NameIdentifier.Value;
            }

            if (target is RALROVO.ApplicationModel.Infrastructure.Document.Item)
            {
                return (target as RALROVO.ApplicationModel.Infrastructure.Document.Item).GetName();
            }

            var conTarget = ResolveVariable(target);
            if (conTarget != null)
            {
                string defaultVal = null;
                // When the target is the element itself, the stored value is not read, so the
                // generated default for a Variable is its own name.
                if (!ReferenceEquals(conTarget, target))
                {
                    defaultVal = sourceProp.GetWithoutDefaultValueGenerator(conTarget);
                    if (defaultVal != null)
                    {
                        sourceProp.Set(target, defaultVal);
                    }
                }

                return defaultVal ?? conTarget.NameIdentifier.Value;
            }

            // Reached by a VariableModel only when its Variable is null. It uses FieldName when
            // present, otherwise the last part of the full path, so a compound path a.b.c yields
            // "c".
            var variable = target as VariableModel;
            if (variable != null)
            {
                if (!string.IsNullOrEmpty(variable.FieldName))
                {
                    return variable.FieldName;
                }

                Compiler.Utilities.IIdentifier name = (target as VariableModel).GetFullPathIdent();
                if (name is Compiler.Utilities.ICompoundIdentifier)
                {
                    return (name as Compiler.Utilities.ICompoundIdentifier).Value.LastOrDefault();
                }

                return name.Value;
            }

            return null;
        }

        /// <summary>
        /// Builds the grid states for the target with the default converters, then returns the text
        /// of the first mapping whose Value is 1 for true or 0 for false. It returns null when the
        /// target or the mappings are null, or when no mapping matches.
        /// </summary>
        public static string GetBoolTpgTextForValue(object target, bool value)
        {
            if (target != null)
            {
                var mappings = StateMappingsHelpersHmi.CreateTPGStatesForPropertyGridTarget<StateMapping>(target, StateMappingsHelpersHmi.DefaultStateDescriptionConverter, StateMappingsHelpersHmi.DefaultPersistentStateDescriptionConverter);
                if (mappings != null)
                {
                    return mappings.Where(m => m.Value == (value ? 1 : 0)).Select(m => m.Text).FirstOrDefault();
                }
            }

            return null;
        }
    }

    /// <summary>
    /// These definitions specify metadata used by the property grid to set up its appearance and behaviour.
    /// </summary>
    public static class HmiTemporaryPropertiesMetadata
    {
        /// <summary>
        /// A single-segment group path shared by every HMI row, so all rows appear together under
        /// "HMI".
        /// </summary>
        public static readonly PropertyPath HmiPropertiesPath = new PropertyPath { "HMI" };

        /// <summary>
        /// Grid orders run 1, 2, 4, 6, 7, then 10. TrueText and FalseText both use 10, so this code
        /// does not fix which of the two comes first.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_HmiImportMetadata = MetadataDefinition.Create(HmiTemporaryProperties.HmiImport,
            MetadataProperties.DisplayName, GT._("For HMI Import"),
            MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
            MetadataProperties.PropertyGridOrder, 1);
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_HmiUsedMetadata = MetadataDefinition.Create(HmiTemporaryProperties.HmiUsed,
            MetadataProperties.DisplayName, GT._("Used in HMI"),
            MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
            MetadataProperties.PropertyGridOrder, 2);
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DefaultDisplayNameLcdMetadata = MetadataDefinition.Create(HmiTemporaryProperties.DefaultDisplayNameLcd,
            MetadataProperties.DisplayName, GT._("Default DisplayName (LCD)"),
            MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
            MetadataProperties.PropertyGridOrder, 4);
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DefaultFormattingStringMetadata = MetadataDefinition.Create(HmiTemporaryProperties.DefaultFormattingString,
            MetadataProperties.DisplayName, GT._("Default Formatting String"),
            MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
            MetadataProperties.PropertyGridOrder, 6);
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DefaultStatesMappingMetadata = MetadataDefinition.Create(HmiTemporaryProperties.DefaultStatesMapping,
            MetadataProperties.DisplayName, GT._("Default States Mapping"),
            MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
            MetadataProperties.PropertyGridOrder, 7);
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_TrueTextMetadata = MetadataDefinition.Create(HmiTemporaryProperties.TrueText,
            MetadataProperties.DisplayName, GT._("True Text"),
            MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
            MetadataProperties.PropertyGridOrder, 10);
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_FalseTextMetadata = MetadataDefinition.Create(HmiTemporaryProperties.FalseText,
            MetadataProperties.DisplayName, GT._("False Text"),
            MetadataProperties.PropertyGridGroupPath, HmiPropertiesPath,
            MetadataProperties.PropertyGridOrder, 10);
    }
}
