/*
 * Defines a compound device prototype whose data lives in property definitions registered for its
 * type rather than in fields. CompoundDevicePrototype passes itself to PropertySerializer for
 * reading and writing. CompoundDevicePrototypeProperties declares those definitions, mostly
 * reusing the device prototype's own, and adds a prototype id, a protocol id and a list of child
 * prototype setters.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// TypeId reads this GUID back through SerializationGuidAttribute.
    /// </summary>
    [SerializationGuid("0E92E0FC-9D46-4462-AF78-D1F67C29ABEB")]
    public class CompoundDevicePrototype : IRalrovoSerializable
    {
        string IRalrovoSerializable.DefaultName
        {
            get { return this.GetType().Name; }
        }

        Guid IRalrovoSerializable.TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            // The class has no fields, so everything is read and written as properties attached to
            // the instance through the definitions below.
            PropertySerializer.ReadProperties(reader, this);
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            PropertySerializer.WriteProperties(writer, this);
        }

    }

    internal static class CompoundDevicePrototypeProperties
    {
        #region  Node Serializables

        /// <summary>
        /// PrototypeId is a new definition, unlike most below, and defaults to null.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<string> PrototypeIdProperty = new SimplePropertyDefinition<string>(
            "CompoundDevicePrototype.PrototypeId",
            default(string),
            flags: PropertyFlags.Default);

        /// <summary>
        /// These entries reuse the DevicePrototypeProperties definitions, so a compound prototype
        /// shares the very same definitions with a plain device prototype.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<string> VersionIdProperty = DevicePrototypeProperties.VersionIdProperty;

        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<CodeVersion> PrototypeVersionIdProperty = DevicePrototypeProperties.PrototypeVersionIdProperty;

        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<string> ManufacturerIdProperty = DevicePrototypeProperties.ManufacturerIdProperty;

        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<LibraryElementStatus> StatusProperty = DevicePrototypeProperties.StatusProperty;

        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<string> ManufacturerDisplayNameProperty = DevicePrototypeProperties.ManufacturerDisplayNameProperty;

        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<string> ModelDisplayNameProperty = DevicePrototypeProperties.ModelDisplayNameProperty;

        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<string> CategoryPathProperty = DevicePrototypeProperties.CategoryPathProperty;

        /// <summary>
        /// ProtocolId is also declared afresh here rather than borrowed, with a null default.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<string> ProtocolIdProperty = new SimplePropertyDefinition<string>(
            "CompoundDevicePrototype.ProtocolId",
            default(string),
            flags: PropertyFlags.Default);

        /// <summary>
        /// Defaults to an empty array, so a prototype with no child setters stored yields no
        /// children rather than null. Each entry describes one child prototype and its setters.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(CompoundDevicePrototype))]
        public static readonly PropertyDefinitionBase<ChildPrototypeSetter[]> ChildPrototypesProperty = new SimplePropertyDefinition<ChildPrototypeSetter[]>(
            "CompoundDevicePrototype.ChildPrototypes",
            new ChildPrototypeSetter[0],
            flags: PropertyFlags.Default);
        #endregion
    }

}
