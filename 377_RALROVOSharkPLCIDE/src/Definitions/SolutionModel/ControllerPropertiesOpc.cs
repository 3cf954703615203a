/*
 * Adds two OPC settings to each controller item: a refresh timeout that defaults to 1000 ms and a
 * max data flow that defaults to 100. It also registers metadata that shows both settings under an
 * "OPC Parameters" group in the property grid. The first class holds the values. The second class
 * only attaches display names, the group and the ordering to those same static fields.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Task;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

using RALROVO.Core.Gettext;


namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	/// <summary>
	/// Additional properties for PLC controller element.
	/// </summary>
	static class ControllerPropertiesOpc
	{
		/// <summary>
		/// The OPC export reads this value for each PLC and writes it into that PLC's communication
		/// item.
		/// </summary>
		[ItemDefinition]
		[Definition("controller")]
		public static readonly PropertyDefinitionBase<UInt32> RefreshTimeout = PropertyDefinitions.DefineAggregable("Controller.Opc.RefreshTimeout", 1000u);

		[ItemDefinition]
		[Definition("controller")]
		public static readonly PropertyDefinitionBase<UInt32> MaxDataFlow = PropertyDefinitions.DefineAggregable("Controller.Opc.MaxDataFlow", 100u);
	}

	static class ControllerPropertiesMetadataOpc
	{
		static readonly PropertyPath OpcParameters = new PropertyPath()
		{
			GT._("OPC Parameters")
		};

		/// <summary>
		/// Order values 1 and 2 place the refresh timeout above the max data flow within the group.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_RefreshTimeout = MetadataDefinition.Create(ControllerPropertiesOpc.RefreshTimeout,
			MetadataProperties.DisplayName, GT._("Refresh timeout [ms]"),
			MetadataProperties.PropertyGridGroupPath, OpcParameters,
			MetadataProperties.PropertyGridOrder, 1
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_MaxDataFlow = MetadataDefinition.Create(ControllerPropertiesOpc.MaxDataFlow,
			MetadataProperties.DisplayName, GT._("Max data flow [kb/s]"),
			MetadataProperties.PropertyGridGroupPath, OpcParameters,
			MetadataProperties.PropertyGridOrder, 2
		);
	}
}
