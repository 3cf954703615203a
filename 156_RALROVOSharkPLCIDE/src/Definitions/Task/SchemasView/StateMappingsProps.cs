/*
 * Declares two read-only item properties and attaches them through Definition attributes to
 * specific SCADA view types. One holds updated state mappings for the digital indicator and setter
 * views. The other holds schedule state descriptions for the bool and int Tpg views. Both are
 * simple properties registered under a string key, with a null default and no conversion function.
 */
using System;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.LibraryEditor.Task.Scada;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
	public static class StateMappingsProps
	{
		/// <summary>
		/// Only the four digital views listed below carry this property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(DigitalIndicatorScadaView))]
		[Definition(typeof(DigitalSetterScadaView))]
		[Definition(typeof(DigitalSetterComboScadaView))]
		[Definition(typeof(DigitalSetterButtonsView))]
		public static readonly PropertyDefinitionBase<HmiGraphicStateMappings> UpdatedStateMappingsProperty =
			PropertyDefinitions.DefineSimple<HmiGraphicStateMappings>(
				"ExportImport.Scada.SchemasGadgetProperties.UpdateStateMappings",
				(HmiGraphicStateMappings)null,
				(Func<object, HmiGraphicStateMappings>)null,
				PropertyFlags.ReadOnly);

		/// <summary>
		/// Only the bool and int Tpg views carry this property; its value is an array that may stay
		/// null.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(BoolTpgScadaView))]
		[Definition(typeof(IntTpgScadaView))]
		public static readonly PropertyDefinitionBase<SchedulePersistentStateDescription[]> StateDescriptionsProperty =
			PropertyDefinitions.DefineSimple<SchedulePersistentStateDescription[]>(
				"ExportImport.Scada.SchemasGadgetProperties.StateDescriptions",
				(SchedulePersistentStateDescription[])null,
				(Func<object, SchedulePersistentStateDescription[]>)null,
				PropertyFlags.ReadOnly);
	}
}
