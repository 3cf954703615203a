/*
 * Declares the property definitions that datapoint, group and hw.server.datapoint items carry,
 * each registered for its item kinds through the attributes on its static field. The two parameter
 * properties have initializers that build their value from the owning protocol: a datapoint uses
 * the protocol of its nearest channel ancestor, and a group uses the defining protocol of its
 * direct parent's device parameters. Private overrides replace the generic, removable, paste and
 * copy getters for these items with values derived from the datapoint role and from the nearest
 * device. A single interval definition instance is also registered for groups, devices and
 * channels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DataPointProperties
    {
        /// <summary>
        /// The initializer yields null for any item that is not a datapoint or hw.server.datapoint
        /// and for one that has no parent yet.
        /// </summary>
        [ItemDefinition, Definition("datapoint"), Definition("hw.server.datapoint")]
        public static readonly PropertyDefinitionBase<DataPointParameters> DataPointParameters = PropertyDefinitions.DefineSimple<DataPointParameters>(
            name: "DataPoint.DataPointParameters",
            defaultValue: null,
            initializer: (x =>
            {
                if (x.IsItem("datapoint") || x.IsItem("hw.server.datapoint"))
                {
                    var datapoint = (Item)x;
                    // When the item has a parent but none of its ancestors is a channel or
                    // hw.server.channel, LINQ First throws InvalidOperationException rather than
                    // returning null.
                    if (datapoint.Parent != null)
                    {
                        return DevicePrototypeFactory.Current.GetNewDataPointParams(
                            ChannelProperties.CommunicationProtocol.Get(
                                datapoint.Parents().First(parent => parent.IsItem("channel") || parent.IsItem("hw.server.channel"))));
                    }
                }
                return null;
            }),
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile);

        /// <summary>
        /// Unlike the datapoint case, the protocol is read from the direct parent's
        /// DeviceParameters and not from the nearest device ancestor.
        /// </summary>
        [ItemDefinition, Definition("group")]
        public static readonly PropertyDefinitionBase<GroupParameters> GroupParameters = PropertyDefinitions.DefineSimple<GroupParameters>(
            name: "DataPoint.GroupParameters",
            defaultValue: null,
            initializer: (x =>
            {
                if (x.IsItem("group"))
                {
                    var group = (Item)x;
                    if (group.Parent != null)
                    {
                        return DevicePrototypeFactory.Current.GetNewGroupParams(
                            DeviceProperties.DeviceParameters.Get(group.Parent).DefiningProtocol);
                    }
                }
                return null;
            }),
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile);

        /// <summary>
        /// Replaces the getter of DeviceProperties.IsGeneric for groups and datapoints so that they
        /// report the value of their nearest device ancestor.
        /// </summary>
        [ItemDefinition, Definition("group"), Definition("datapoint")]
        private static readonly PropertyDefinitionBase<bool> m_IsGeneric = PropertyDefinitions.OverrideGet(
            def: DeviceProperties.IsGeneric,
            getter: x =>
            {
                if (x.IsItem("datapoint") || x.IsItem("group"))  // The Settings folder, for example, is neither a group nor datapoint.
                {
                    var device = ((Item)x).Parents().WhereIsItem("device").FirstOrDefault();
                    // An item with no device among its ancestors counts as generic.
                    if (device == null)
                    {
                        return true;
                    }
                    return DeviceProperties.IsGeneric.Get(device);
                }
                return false;
            });

        /// <summary>
        /// The item is non-removable unless it has the Data role and is generic. For example, a
        /// Data datapoint under a generic device yields false and can be removed, while an
        /// Attribute datapoint yields true either way.
        /// </summary>
        [ItemDefinition, Definition("group"), Definition("datapoint")]
        private static readonly PropertyDefinitionBase<bool> m_NotRemovableProperty = PropertyDefinitions.OverrideGet(ItemProperties.NotRemovableProperty,
            x => (RoleProperty.Get(x) != DataPointRole.Data) || (!DeviceProperties.IsGeneric.Get(x)));

        /// <summary>
        /// Paste is reported as unsupported for every group and datapoint.
        /// </summary>
        [ItemDefinition, Definition("group"), Definition("datapoint")]
        private static readonly PropertyDefinitionBase<bool> m_SupportsPasteProperty = PropertyDefinitions.OverrideGet(ItemProperties.SupportsPasteProperty,
            x => false);

        /// <summary>
        /// Copy is offered for datapoints of every role except Attribute.
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        private static readonly PropertyDefinitionBase<bool> m_SupportsCopyProperty = PropertyDefinitions.OverrideGet(ItemProperties.SupportsCopyProperty,
            x => (RoleProperty.Get(x) != DataPointRole.Attribute));

        /// <summary>
        /// Both mapping lists default to an empty array, so readers get an empty sequence and not
        /// null when nothing is mapped.
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        public static readonly PropertyDefinitionBase<IEnumerable<string>> MappingDefinition = PropertyDefinitions.DefineSimple<IEnumerable<string>>(
            name: "DataPoint.MappingDefinition",
            defaultValue: new string[0],
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile);

        [ItemDefinition, Definition("datapoint")]
        public static readonly PropertyDefinitionBase<IEnumerable<string>> RevMappingDefinition = PropertyDefinitions.DefineSimple<IEnumerable<string>>(
            name: "DataPoint.RevMappingDefinition",
            defaultValue: new string[0],
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile);

        /// <summary>
        /// The export name "DataPointAutogenPropertyTriggerKey" is shared with TypeProperty,
        /// GroupProperty, CommValueTypeProperty, ArrayTypeLength and GroupTypeProperty.
        /// </summary>
        [ItemDefinition, Definition("datapoint"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<TransformParameters> TransformParametersProperty = PropertyDefinitions.DefineSimple<TransformParameters>(
            name: "DataPoint.TransformFB.ParametersFB",
            defaultValue: new TransformParameters(),
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile | PropertyFlags.Locked);

        [ItemDefinition, Definition("datapoint"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<LibraryElementReference> TypeProperty = PropertyDefinitions.DefineSimple<LibraryElementReference>(
            name: "DataPoint.DataPointType",
            defaultValue: null,
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile | PropertyFlags.Locked);

        /// <summary>
        /// The role defaults to Data, and the NotRemovable and SupportsCopy overrides above depend
        /// on its value.
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        public static readonly PropertyDefinitionBase<DataPointRole> RoleProperty = PropertyDefinitions.DefineSimple<DataPointRole>(
            name: "DataPoint.DataPointRole",
            defaultValue: DataPointRole.Data,
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile);

        /// <summary>
        /// Error is the default attribute role.
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        public static readonly PropertyDefinitionBase<DataPointAttributeRole> AttributeRoleProperty = PropertyDefinitions.DefineSimple<DataPointAttributeRole>(
            name: "DataPoint.DataPointAttributeRole",
            defaultValue: DataPointAttributeRole.Error,
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile);

        [ItemDefinition, Definition("datapoint"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<string> GroupProperty = PropertyDefinitions.DefineSimple<string>(
            name: "DataPoint.Group",
            defaultValue: null,
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile);

        /// <summary>
        /// This property carries only the ReadOnly flag, unlike the undoable, serializable
        /// properties around it.
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        public static readonly PropertyDefinitionBase<WeakReferenceKey<object>> GroupReferenceProperty = PropertyDefinitions.DefineSimple<WeakReferenceKey<object>>(
            name: "GroupReference",
            defaultValue: default(WeakReferenceKey<object>),
            flags: PropertyFlags.ReadOnly);

        [ItemDefinition, Definition("datapoint"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType> CommValueTypeProperty = PropertyDefinitions.DefineSimple<RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType>(
            name: "DataPoint.CommValueType",
            defaultValue: ExecutableImage.IOBinaryParsingBaseParameters.VariableType.VarUnknown,
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile | PropertyFlags.Locked);

        /// <summary>
        /// The default length is 0.
        /// </summary>
        [ItemDefinition, Definition("datapoint"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<uint> ArrayTypeLength = PropertyDefinitions.DefineSimple<uint>(
            name: "DataPoint.ArrayTypeLength",
            defaultValue: 0,
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile | PropertyFlags.Locked);

        /// <summary>
        /// Registered for both datapoints and groups, with ReadOnly as the default.
        /// </summary>
        [ItemDefinition, Definition("datapoint"), Definition("group"), Export("DataPointAutogenPropertyTriggerKey")]
        public static readonly PropertyDefinitionBase<GroupTypeEnum> GroupTypeProperty = PropertyDefinitions.DefineSimple<GroupTypeEnum>(
            name: "DataPoint.GroupType",
            defaultValue: GroupTypeEnum.ReadOnly,
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile | PropertyFlags.Locked);

        /// <summary>
        /// The default interval is TimeSpan.Zero.
        /// </summary>
        [ItemDefinition, Definition("datapoint")]
        public static readonly PropertyDefinitionBase<TimeSpan> IntervalDataPointProperty = PropertyDefinitions.DefineSimple<TimeSpan>(
            name: "DataPoint.Interval",
            defaultValue: default(TimeSpan),
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile | PropertyFlags.Locked);

        /// <summary>
        /// The existing comment explains why Locked is not among these flags.
        /// </summary>
        [ItemDefinition, Definition("datapoint"), Definition("group"), Definition("hw.server.datapoint")]
        public static readonly PropertyDefinitionBase<int> SortOrderProperty = PropertyDefinitions.DefineSimple<int>(
            name: "DataPoint.SortOrder",
            defaultValue: 0,
            flags: PropertyFlags.Undoable | PropertyFlags.Serializable | Persistence.ExternalFile);  // If we add the locked flag, some issues will appear when dragging and dropping groups.

        /// <summary>
        /// HasWarning and HasError are given no flags. HasWarning is also registered for
        /// hw.server.datapoint, but HasError is not.
        /// </summary>
        [ItemDefinition, Definition("datapoint"), Definition("group"), Definition("hw.server.datapoint")]
        public static readonly PropertyDefinitionBase<bool> HasWarningProperty = PropertyDefinitions.DefineSimple<bool>(
            name: "DataPoint.HasWarning",
            defaultValue: false);

        [ItemDefinition, Definition("datapoint"), Definition("group")]
        public static readonly PropertyDefinitionBase<bool> HasErrorProperty = PropertyDefinitions.DefineSimple<bool>(
            name: "DataPoint.HasError",
            defaultValue: false);

        /// <summary>
        /// This is the same definition instance as IntervalDataPointProperty, so a group's interval
        /// is read and written under the name "DataPoint.Interval".
        /// </summary>
        [ItemDefinition, Definition("group")]
        public static readonly PropertyDefinitionBase<TimeSpan> IntervalProperty = IntervalDataPointProperty;

        /// <summary>
        /// A device shares the same interval definition instance.
        /// </summary>
        [ItemDefinition, Definition("device")]
        public static readonly PropertyDefinitionBase<TimeSpan> DeviceIntervalProperty = IntervalDataPointProperty;

        /// <summary>
        /// A channel shares it as well, so one definition serves all four item kinds.
        /// </summary>
        [ItemDefinition, Definition("channel")]
        public static readonly PropertyDefinitionBase<TimeSpan> ChannelIntervalProperty = IntervalDataPointProperty;
    }
}
