/*
 * Declares the typed property definitions that data points and groups in a data point table carry,
 * the SCADA display and alarm settings of a data point, and the property grid metadata for the
 * order index. Each static field pairs a string id with a default value and optional flags. The
 * [ItemDefinition]/[Definition] attributes tie each field to the "dpt_data_point" or "dpt_group"
 * item kind. Code reads and writes values through these fields, as DataPointTypeProperty does with
 * GadgetProperty.Get(x). Transient definitions hold runtime-only state, and DataPointTypeProperty
 * is derived from the gadget on each read rather than stored.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE;
using Gettext = RALROVO.Core.Gettext.GT;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using StateMappings = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.StateMappings;
using RALROVO.SCADA.Data.BasicDPCores;
using PropertyGridGroupPaths = RALROVO.SharkPLC.IDE.Definitions.PropertyGridGroupPaths;
using DataPointType = RALROVO.SharkPLC.IDE.Definitions.DataPointType;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    /// <summary>
    /// Describes parameters
    /// </summary>
    public static class DpTableItemProperties
    {
        /// <summary>
        /// Reuses the shared ItemProperties.NameProperty instance, so a data point or group name is
        /// the same definition every other item's name uses.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        [Definition("dpt_group")]
        public static readonly PropertyDefinitionBase<string> Name = ItemProperties.NameProperty;

        /// <summary>
        /// Position of the item in the table, defaulting to 0. It is transient, and its metadata
        /// further down hides it from the property grid.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        [Definition("dpt_group")]
        public static readonly PropertyDefinitionBase<int> OrderIndex =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.Item.OrderIndex",
                0, null, PropertyFlags.Transient);

        /// <summary>
        /// Typed link from an item to a DpTableTemplate, null until assigned. Being transient, it
        /// is runtime state and not part of the stored item.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        [Definition("dpt_group")]
        public static readonly PropertyDefinitionBase<DpTableTemplate> ParentTemplate =
            PropertyDefinitions.DefineSimple<DpTableTemplate>("ExportImport.Scada.Item.ParentTemplate", null, null, PropertyFlags.Transient);

        // The data point's gadget (its type and SCADA settings), the id its validation errors carry and its
        // type's definition, as the table's helpers, id generators, deploy platform and exports use them

        /// <summary>
        /// The data point's gadget: its type id and SCADA settings, saved with the table.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<DpTableGadget> GadgetProperty =
            PropertyDefinitions.DefineSimple<DpTableGadget>("ExportImport.Scada.DataPoint.Gadget", null, null, PropertyFlags.Normal);

        /// <summary>
        /// The id the deploy platform gives the point's validation errors (DeployPlatformsScada.GetCreateErrorId); not saved.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<int?> ErrorIdProperty =
            PropertyDefinitions.DefineSimple<int?>("ExportImport.Scada.DataPoint.ErrorId", null, null, PropertyFlags.Transient);

        /// <summary>
        /// Set when a deploy validation reports an error or a warning on the point (DeployPlatformsScada); a build's
        /// start clears them (DpTableTemplate.ClearErrorsAndWarnings). Not saved.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<bool> HasErrorProperty =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.HasError", false, null, PropertyFlags.Transient);

        /// <summary>
        /// The warning counterpart of HasErrorProperty, with its own id, default false and
        /// transient flag, so a point can be marked with a warning, an error, or both
        /// independently.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<bool> HasWarningProperty =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.HasWarning", false, null, PropertyFlags.Transient);

        /// <summary>
        /// The definition of the point's gadget type (its name names a point that has none).
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<DpTableGadgetDefinition> DataPointTypeProperty =
            PropertyDefinitions.DefineGet("ExportImport.Scada.DataPoint.DataPointType",
                x => GadgetProperty.Get(x) is DpTableGadget gadget
                    ? ScadaGadgetManager.Current.DpTableGadgetDefinitions?.FirstOrDefault(definition => definition.TypeId == gadget.TypeId)
                    : null,
                PropertyFlags.Transient);
    }

    /// <summary>
    /// SCADA settings of a data point, all on "dpt_data_point" only. These use DefineSimple without
    /// a flags argument, unlike the transient runtime flags above.
    /// </summary>
    public static class DataPointItemProperties
    {
        /// <summary>
        /// Link from the point to a device variable, null when the point is not linked.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<IHmiDeviceVariableLink> VariableLink =
            PropertyDefinitions.DefineSimple<IHmiDeviceVariableLink>("ExportImport.Scada.DataPoint.VariableLink", null);

        /// <summary>
        /// Defaults to NotSet. The type is written as Definitions.DataPointType because the field
        /// of the same name hides the type inside this class.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<DataPointType> DataPointType =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.DataPointType", Definitions.DataPointType.NotSet);

        /// <summary>
        /// Defaults to the default value of the StateMappings alias type imported at the top of the
        /// file.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<StateMappings> StateMappings =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.StateMappings",
                default(StateMappings));

        /// <summary>
        /// Minimum-alarm check, off by default; CheckAlarmMax below is its maximum pair.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<bool> CheckAlarmMin =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.CheckAlarmMin",
                false);

        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<bool> CheckAlarmMax =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.CheckAlarmMax",
                false);

        /// <summary>
        /// Defaults to PlusMinusInit. The enum is fully qualified because the field named
        /// AnalogOutputType hides the type here.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<AnalogOutputType> AnalogOutputType =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.AnalogOutputType",
                RALROVO.SharkPLC.IDE.Definitions.AnalogOutputType.PlusMinusInit);

        /// <summary>
        /// Low-limit check, off by default, paired with CheckHighLimit.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<bool> CheckLowLimit =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.CheckLowLimit",
                false);

        /// <summary>
        /// The id string reads "CheckHiLimit", not the field name. Lookups by id must use that
        /// spelling.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<bool> CheckHighLimit =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.CheckHiLimit",
                false);

        /// <summary>
        /// Step size for decrementing the value, default 0; Increment below is the matching step
        /// upward.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<double> Decrement =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Decrement",
                0D);

        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<double> Increment =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Increment",
                0D);

        /// <summary>
        /// Defaults to the default of the fully qualified LibraryModel.AnalogButtons type.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<AnalogButtons> AnalogButtons =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.AnalogButtons",
                default(RALROVO.SharkPLC.IDE.Definitions.LibraryModel.AnalogButtons));

        /// <summary>
        /// The (string)null cast is what lets DefineSimple infer string as the property type; a
        /// bare null would leave the type unknown.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<string> Unit =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Unit",
                (string)null);

        /// <summary>
        /// The (ushort)0 cast makes the definition ushort. A plain 0 would infer int and not match
        /// the declared field type.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<ushort> DecimalPlaces =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.DecimalPlaces",
                (ushort)0);

        /// <summary>
        /// Min and Max both default to 0, so a new point starts with the range 0..0. Nothing in
        /// these definitions keeps Min at or below Max.
        /// </summary>
        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<double> Min =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Min",
                (double)0);

        [ItemDefinition]
        [Definition("dpt_data_point")]
        public static readonly PropertyDefinitionBase<double> Max =
            PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Max",
                (double)0);
    }

 

    /// <summary>
    /// Property grid metadata for OrderIndex: display name, the SCADA group path and order 0.
    /// HideInPropertyGrid true keeps the index off the grid even though the definition exists.
    /// </summary>
    public static class DpTableItemPropertiesMetadata
    {
        /// <summary>
        /// Item.OrderIndex
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_OrderIndexMetadata =
            MetadataDefinition.Create(
                DpTableItemProperties.OrderIndex,
                MetadataProperties.DisplayName, Gettext._("Order Index"),
                MetadataProperties.PropertyGridGroupPath, PropertyGridGroupPaths.SCADAPropertinorvaTiaPath,
                MetadataProperties.PropertyGridOrder, 0,
                MetadataProperties.HideInPropertyGrid, true
                );
    }
}
