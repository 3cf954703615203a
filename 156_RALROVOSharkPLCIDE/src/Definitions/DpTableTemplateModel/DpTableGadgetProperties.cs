/*
 * Declares the property definitions that data point table gadgets carry through SCADA export and
 * import. Each static field pairs a dotted key with a default value and, for links and the Id,
 * with MountingPropertyFlags. The Definition attributes attach a property either to every
 * DpTableGadget, by type, or to specific data point kinds named by strings such as
 * "dp_analogInput". Id and PropertyInheritanceInfo reuse definitions declared elsewhere rather
 * than defining new ones. The fields marked Temporary are not meant to be saved.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.PropertyDefModelComplex;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    public static class DpTableGadgetProperties
    {
        #region Properties

		/// <summary>
		/// Holds the shared ItemProperties.IdProperty under a private name so that IdProperty below
		/// can read through it.
		/// </summary>
		[ItemDefinitionAttribute]
		[Definition(typeof(DpTableGadget))]
		internal static readonly PropertyDefinitionBase<Guid> m_IdProperty = RALROVO.SharkPLC.IDE.Definitions.ItemProperties.IdProperty;

		/// <summary>
		/// IdProperty is read-only (DefineGet) and exposes the shared Id under the data point key.
		/// The lambda reads m_IdProperty when it is called, not when it is defined, so the two
		/// properties always report the same Guid.
		/// </summary>
		[ItemDefinitionAttribute]
		[Definition(typeof(DpTableGadget))]
		internal static readonly PropertyDefinitionBase<Guid> IdProperty
			= PropertyDefinitions.DefineGet<Guid>("ExportImport.Scada.DataPoint.DataPointId",
				x => m_IdProperty.Get(x),
				PropertyFlags.MountingPropertyFlags);

		/// <summary>
		/// The variable link applies to every table gadget. The alarm-status links below are
		/// limited to the dp_alarmStatus kind.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(DpTableGadget))]
		public static readonly PropertyDefinitionBase<IHmiLinkBase> VariableLinkProperty
			= PropertyDefinitions.DefineSimple<IHmiLinkBase>("ExportImport.Scada.DataPoint.VariableLink", null, null, PropertyFlags.MountingPropertyFlags);

		/// <summary>
		/// The acknowledge, reset and alarm-status links are declared only for dp_alarmStatus, so
		/// other kinds do not carry them.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_alarmStatus")]
		public static readonly PropertyDefinitionBase<IHmiLinkBase> AcknowledgeVariableLinkProperty
			= PropertyDefinitions.DefineSimple<IHmiLinkBase>("ExportImport.Scada.DataPoint.AcknowledgeVariableLink", null, null, PropertyFlags.MountingPropertyFlags);

		[ItemDefinition]
		[Definition("dp_alarmStatus")]
		public static readonly PropertyDefinitionBase<IHmiLinkBase> ResetVariableLinkProperty
			= PropertyDefinitions.DefineSimple<IHmiLinkBase>("ExportImport.Scada.DataPoint.ResetVariableLink", null, null, PropertyFlags.MountingPropertyFlags);


		[ItemDefinition]
		[Definition("dp_alarmStatus")]
		public static readonly PropertyDefinitionBase<IHmiLinkBase> AlarmStatusVariableLinkProperty
			= PropertyDefinitions.DefineSimple<IHmiLinkBase>("ExportImport.Scada.DataPoint.AlarmStatusVariableLink", null, null, PropertyFlags.MountingPropertyFlags);


		/// <summary>
		/// StateMappings covers the five discrete kinds. Analog input, analog output and dp_tpg are
		/// not among them, and dp_tpg uses TpgStateMappings with its own mapping type instead.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_alarmPoint")]
		[Definition("dp_alarmStatus")]
		[Definition("dp_digitalInput")]
		[Definition("dp_digitalOutput")]
		[Definition("dp_controllerConnectionStatus")]
		public static readonly PropertyDefinitionBase<StateMappings<ScadaStateMapping>> StateMappings
			= PropertyDefinitions.DefineSimple<StateMappings<ScadaStateMapping>>("ExportImport.Scada.DataPoint.StateMappings", null, null, PropertyFlags.MountingPropertyFlags);

		/// <summary>
		/// Used only by dp_tpg, and kept separate from StateMappings because its element type is
		/// ScadaTpgStateMapping.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_tpg")]
		public static readonly PropertyDefinitionBase<StateMappings<ScadaTpgStateMapping>> TpgStateMappings
			= PropertyDefinitions.DefineSimple<StateMappings<ScadaTpgStateMapping>>("ExportImport.Scada.DataPoint.TpgStateMappings", null, null, PropertyFlags.MountingPropertyFlags);


		/// <summary>
		/// Minimum and maximum alarm checks exist only for analog input and are off (false) by
		/// default.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_analogInput")]
		public static readonly PropertyDefinitionBase<bool> CheckAlarmMin
			= PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.CheckAlarmMin", false);


		[ItemDefinition]
		[Definition("dp_analogInput")]
		public static readonly PropertyDefinitionBase<bool> CheckAlarmMax
			= PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.CheckAlarmMax", false);


		/// <summary>
		/// Alarm memory is on by default for every kind listed here. Analog output and dp_tpg do
		/// not carry it.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_alarmPoint")]
		[Definition("dp_alarmStatus")]
		[Definition("dp_analogInput")]
		[Definition("dp_digitalInput")]
		[Definition("dp_digitalOutput")]
		[Definition("dp_controllerConnectionStatus")]
		public static readonly PropertyDefinitionBase<bool> AlarmMemoryEnabled =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.AlarmMemoryEnabled", true);


		/// <summary>
		/// Shares its kind list with AlarmMemoryEnabled. A default of TimeSpan.Zero means no delay
		/// is set.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_alarmPoint")]
		[Definition("dp_alarmStatus")]
		[Definition("dp_analogInput")]
		[Definition("dp_digitalInput")]
		[Definition("dp_digitalOutput")]
		[Definition("dp_controllerConnectionStatus")]
		public static readonly PropertyDefinitionBase<TimeSpan> AlarmDelay =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.AlarmDelay", TimeSpan.Zero);

		/// <summary>
		/// The default is spelled with its full namespace because the field shares its name with
		/// the AnalogOutputType enum.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_analogOutput")]
		public static readonly PropertyDefinitionBase<AnalogOutputType> AnalogOutputType =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.AnalogOutputType", RALROVO.SharkPLC.IDE.Definitions.AnalogOutputType.PlusMinusInit);

		/// <summary>
		/// Analog output limit checks default to true, while the analog input alarm checks above
		/// default to false.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_analogOutput")]
		public static readonly PropertyDefinitionBase<bool> CheckLowLimit
			= PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.CheckLowLimit", true);


		/// <summary>
		/// The key ends in CheckHiLimit, which differs from the field name CheckHighLimit. Matching
		/// by key needs the string exactly as written here.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_analogOutput")]
		public static readonly PropertyDefinitionBase<bool> CheckHighLimit
			= PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.CheckHiLimit", true);


		/// <summary>
		/// Decrement and Increment both default to 0.0 and exist only for analog output.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_analogOutput")]
		public static readonly PropertyDefinitionBase<double> Decrement =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Decrement", 0.0);

		[ItemDefinition]
		[Definition("dp_analogOutput")]
		public static readonly PropertyDefinitionBase<double> Increment =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Increment", 0.0);

		/// <summary>
		/// The default AnalogButtons instance is created once, when this class is initialized.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_analogOutput")]
		public static readonly PropertyDefinitionBase<AnalogButtons> AnalogButtons =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.AnalogButtons", new AnalogButtons());


		/// <summary>
		/// Unit is given no default and applies to every table gadget.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(DpTableGadget))]
		public static readonly PropertyDefinitionBase<string> Unit = PropertyDefinitions.DefineSimple<string>("ExportImport.Scada.DataPoint.Unit");

		/// <summary>
		/// The (ushort) cast makes DefineSimple infer ushort; a plain 0 would infer int and would
		/// not match the declared PropertyDefinitionBase&lt;ushort&gt;.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_analogOutput")]
		[Definition("dp_analogInput")]
		public static readonly PropertyDefinitionBase<ushort> DecimalPlaces =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.DecimalPlaces", (ushort)0);


		/// <summary>
		/// Min and Max both default to 0.0, so the range is zero wide until values are set. They
		/// apply to analog input, analog output and dp_tpg.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_analogOutput")]
		[Definition("dp_analogInput")]
		[Definition("dp_tpg")]
		public static readonly PropertyDefinitionBase<double> Min =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Min", 0.0);


		[ItemDefinition]
		[Definition("dp_analogOutput")]
		[Definition("dp_analogInput")]
		[Definition("dp_tpg")]
		public static readonly PropertyDefinitionBase<double> Max =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Max", 0.0);


		/// <summary>
		/// Step applies only to dp_tpg and defaults to 0.0.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_tpg")]
		public static readonly PropertyDefinitionBase<double> Step =
			PropertyDefinitions.DefineSimple("ExportImport.Scada.DataPoint.Step", 0.0);


		/// <summary>
		/// Defaults to an empty Guid sequence, so a gadget with no history profiles yields an empty
		/// enumeration rather than null.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(DpTableGadget))]
		public static readonly PropertyDefinitionBase<IEnumerable<Guid>> HistoryProfileIds
			= PropertyDefinitions.DefineSimple<IEnumerable<Guid>>("ExportImport.Scada.DataPoint.HistoryProfileIds", Array.Empty<Guid>());

		/// <summary>
		/// This applies only to digital output and is off (false) by default.
		/// </summary>
		[ItemDefinition]
		[Definition("dp_digitalOutput")]
		public static readonly PropertyDefinitionBase<bool> GenerateUnsetMaskActionProperties
			= PropertyDefinitions.DefineSimple<bool>("ExportImport.Scada.DataPoint.GenerateUnsetMaskActionProperties", false);


		/// <summary>
		/// Reuses the HmiGadgetBaseProperties definition rather than defining a new one, so table
		/// gadgets share one key and behaviour with other HMI gadgets.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(DpTableGadget))]
		public static readonly PropertyDefinitionBase<HmiPropertyInheritanceInfo> PropertyInheritanceInfo =
			HmiGadgetBaseProperties.PropertyInheritanceInfo;

		#endregion Properties

		#region TemporaryProperties

		/// <summary>
		/// A gadget's lifetime mark in a data point import (DataPointStorage clears it on a gadget the import
		/// meets again); not saved.
		/// </summary>
		[ItemDefinitionAttribute]
		[Definition(typeof(DpTableGadget))]
		public static readonly PropertyDefinitionBase<object> TemporaryTTLProperty =
			PropertyDefinitions.DefineSimple<object>("Temporary.ExportImport.Scada.DataPoint.TTL", null, null, PropertyFlags.Transient);

		/// <summary>
		/// These link properties carry no ItemDefinition or Definition attribute, unlike the fields
		/// above. They are also typed on HmiLinkBase, with object values, rather than on a gadget.
		/// </summary>
		public static TemporaryPropertyDefinition<HmiLinkBase, object> TpgExceptionsLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.ExportImport.Scada.DataPoint.TpgExceptionsLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());

        public static TemporaryPropertyDefinition<HmiLinkBase, object> TpgValueLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.ExportImport.Scada.DataPoint.TpgValueLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());

        public static TemporaryPropertyDefinition<HmiLinkBase, object> TpgDefaultValueLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.ExportImport.Scada.DataPoint.TpgDefaultValueLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());


        public static TemporaryPropertyDefinition<HmiLinkBase, object> AlarmPointStateLinkProperty = new TemporaryPropertyDefinition<HmiLinkBase, object>("Temporary.ExportImport.Scada.DataPoint.AlarmPointStateLink", getter: target => throw new NotImplementedException(), setter: (target, value) => throw new NotImplementedException());


        #endregion TemporaryProperties

    }
}
