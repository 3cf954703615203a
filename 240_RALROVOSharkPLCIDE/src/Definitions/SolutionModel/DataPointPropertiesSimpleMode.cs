/*
 * Declares the variable-generation settings shared by "datapoint" and "dpcouple" items, with
 * CoupleReferenceProperty added on datapoints only. The generated name and the generated variable
 * reference each come as a pair: a stored "Set" property and a getter-defined read property built
 * on it. Fields marked with the "DataPointAutogenPropertyTriggerKey" export are published through
 * MEF composition under that contract name. GenerateVariables, GeneratedVariablesName and the
 * generated variable pair carry no such export.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Data;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DataPointPropertiesSimpleMode
    {
        [ItemDefinition, Definition("datapoint"), Definition("dpcouple")]
        public static readonly PropertyDefinitionBase<bool> GenerateVariables = PropertyDefinitions.DefineSimple<bool>("Channel.SimpleModel.GenerateVariables", flags: PropertyFlags.Serializable | PropertyFlags.Copyable | PropertyFlags.CategoryInternal);

        [ItemDefinition, Definition("datapoint"), Definition("dpcouple"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<bool> GenerateVariablesRetain = PropertyDefinitions.DefineSimple<bool>("Channel.SimpleModel.GenerateVariablesRetain", flags: PropertyFlags.Serializable | PropertyFlags.Copyable | PropertyFlags.CategoryInternal);

        [ItemDefinition, Definition("datapoint"), Definition("dpcouple"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<ItemReference> GeneratedVariablesTargetProject = PropertyDefinitions.DefineSimple<ItemReference>("Channel.SimpleModel.GeneratedVariablesTargetProject", flags: PropertyFlags.Serializable | PropertyFlags.Copyable | PropertyFlags.CategoryInternal);

        [ItemDefinition, Definition("datapoint"), Definition("dpcouple")]
        public static readonly PropertyDefinitionBase<string> GeneratedVariablesName = PropertyDefinitions.DefineGet<string>("Channel.SimpleModel.GenerateVariablesName.Read",
            x => x.Get(GeneratedVariablesNameSet) ?? x.Get((PropertyDefinitionBase<string>)ItemProperties.NameProperty), flags: PropertyFlags.Serializable | PropertyFlags.Copyable | PropertyFlags.CategoryInternal);

        [ItemDefinition, Definition("datapoint"), Definition("dpcouple"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<string> GeneratedVariablesNameSet = PropertyDefinitions.DefineSimple<string>("Channel.SimpleModel.GenerateVariablesName", flags: PropertyFlags.Serializable | PropertyFlags.Copyable | PropertyFlags.CategoryInternal);

        [ItemDefinition, Definition("datapoint"), Definition("dpcouple")]
        public static readonly PropertyDefinitionBase<LibraryElementReference> GeneratedVariable = PropertyDefinitions.DefineGet<LibraryElementReference>("Channel.SimpleModel.GeneratedVariableReference.Read",
            x => x.Get(GeneratedVariableSet), PropertyFlags.Serializable | PropertyFlags.Copyable | PropertyFlags.CategoryInternal);

        [ItemDefinition, Definition("datapoint"), Definition("dpcouple")]
        public static readonly PropertyDefinitionBase<LibraryElementReference> GeneratedVariableSet = PropertyDefinitions.DefineSimple<LibraryElementReference>("Channel.SimpleModel.GeneratedVariableReference", flags: PropertyFlags.Serializable | PropertyFlags.CategoryInternal);

        [ItemDefinition, Definition("datapoint"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<WeakReferenceKey<object>> CoupleReferenceProperty = PropertyDefinitions.DefineSimple<WeakReferenceKey<object>>(
            "CoupleReferenceProperty");
    }
}
