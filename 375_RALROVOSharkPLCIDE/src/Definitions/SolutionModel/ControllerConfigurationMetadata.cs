/*
 * Registers how controller configuration parameters look in the property grid. The
 * ControllerConfigurationParameters type and four parameter type ids, "config.param.Emulator",
 * "config.param.Shark", "config.param.Winruntime" and "config.param.Freertos", all get the group
 * "Configuration Parameters" and the same hint text. The type ids are the values the parameters
 * class receives as its typeid, with "config.param.Shark" as its default. The ConfigurationType
 * property gets a display name but is hidden from the grid. The texts pass through GT._ for
 * translation. A new configuration type id would need its own entry here to show this group and
 * hint.
 */
using System;
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	internal static class ControllerConfigurationMetadata
	{
		/// <summary>
		/// The first definition targets the parameters type itself, and the later ones target each
		/// configuration type id, all with the same group and hint.
		/// </summary>
		[ItemDefinition, Definition(typeof(Type))]
		static readonly MetadataDefinition typeids = MetadataDefinition.Create(typeof(ControllerConfigurationParameters), new object[]
		{
			MetadataProperties.PropertyGridGroupName, GT._("Configuration Parameters"),
			MetadataProperties.Hint, GT._("Parameters stored in controller independent on uploaded user application. For upload use command in PLC Operation menu.")
		});

		
		/// <summary>
		/// Each entry's key must equal the typeid of a ControllerConfigurationParameters instance
		/// for that metadata to apply to it.
		/// </summary>
		[ItemDefinition, Definition(typeof(ItemParameters))]
		static readonly MetadataDefinition configEmulatorParamsMeta = MetadataDefinition.Create("config.param.Emulator", new object[] 
		{
			MetadataProperties.PropertyGridGroupName, GT._("Configuration Parameters"),
			MetadataProperties.Hint, GT._("Parameters stored in controller independent on uploaded user application. For upload use command in PLC Operation menu.")
		});

		[ItemDefinition, Definition(typeof(ItemParameters))]
		static readonly MetadataDefinition configSharkParamsMeta = MetadataDefinition.Create("config.param.Shark", new object[] 
		{
			MetadataProperties.PropertyGridGroupName, GT._("Configuration Parameters"),
			MetadataProperties.Hint, GT._("Parameters stored in controller independent on uploaded user application. For upload use command in PLC Operation menu.")
		});

		[ItemDefinition, Definition(typeof(ItemParameters))]
		static readonly MetadataDefinition configWindowsParamsMeta = MetadataDefinition.Create("config.param.Winruntime", new object[] 
		{
			MetadataProperties.PropertyGridGroupName, GT._("Configuration Parameters"),
			MetadataProperties.Hint, GT._("Parameters stored in controller independent on uploaded user application. For upload use command in PLC Operation menu.")
		});

		[ItemDefinition, Definition(typeof(ItemParameters))]
		static readonly MetadataDefinition configFreertosParamsMeta = MetadataDefinition.Create("config.param.Freertos", new object[]
		{
			MetadataProperties.PropertyGridGroupName, GT._("Configuration Parameters"),
			MetadataProperties.Hint, GT._("Parameters stored in controller independent on uploaded user application. For upload use command in PLC Operation menu.")
		});

		/// <summary>
		/// The ConfigurationType property is hidden from the grid. Its value selects which
		/// parameter type id the controller's Configuration holds, as set in
		/// SolutionModelRulesControllerHwTools.
		/// </summary>
		[ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ConfigurationType = MetadataDefinition.Create(ControllerProperties_Configuration.ConfigurationType, new object[]
		{
			MetadataProperties.DisplayName, GT._("Configuration Type"),
			MetadataProperties.HideInPropertyGrid, true
		});
	}
}
