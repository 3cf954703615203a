/*
 * Declares three HMI commissioning properties that apply to devices and factory prototypes, and
 * all of them default to null. The dataset and template references are writable, serializable and
 * prototype-level. The dependency bundle is prototype-level and serializable, but read-only and
 * selectable.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DevicePrototypePropertiesHmi
    {
        [ItemDefinition, Definition("device"), Definition(typeof(FactoryPrototype))]
        public static readonly SimplePropertyDefinition<ItemReference> CommissioningDataset =
            PropertyDefinitions.DefineSimple("DevicePrototype.HmiCommissioning.CommissioningDataset",
                (ItemReference)null,
                flags: PropertyFlags.Writable | PropertyFlags.Serializable | PropertyFlags.Prototype);

        /// <summary>
        /// This has the same flags and null default as the dataset reference, and it points to a
        /// commissioning template instead.
        /// </summary>
        [ItemDefinition, Definition("device"), Definition(typeof(FactoryPrototype))]
        public static readonly SimplePropertyDefinition<ItemReference> CommissioningTemplate =
            PropertyDefinitions.DefineSimple("DevicePrototype.HmiCommissioning.CommissioningTemplate",
                (ItemReference)null,
                flags: PropertyFlags.Writable | PropertyFlags.Serializable | PropertyFlags.Prototype);

        /// <summary>
        /// This is built with the constructor instead of DefineSimple so that it can be marked
        /// read-only. Unlike the two references, it carries Selectable and not Writable.
        /// </summary>
        [ItemDefinition, Definition("device"), Definition(typeof(FactoryPrototype))]
        public static readonly SimplePropertyDefinition<DependencyBundle> CopyPasteBundle =
            new SimplePropertyDefinition<DependencyBundle>(
                "DevicePrototype.HmiCommissioning.DependencyBundle",
                (DependencyBundle)null,
                isReadonly: true, flags: PropertyFlags.Prototype | PropertyFlags.Serializable | PropertyFlags.Selectable);
    }
}
