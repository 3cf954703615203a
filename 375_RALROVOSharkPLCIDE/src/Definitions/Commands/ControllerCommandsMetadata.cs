/*
 * Attaches metadata to the controller commands that change the PLC's run state: the three start
 * variants, commissioning mode and stop. Each private field pairs one command with the
 * CommandCategories property set to ControllerCommandsCategory.SetStateChange. The fields are
 * never read here, and the ItemDefinition and Definition attributes are what make the definitions
 * available. Commands that are not listed, such as RebootPlc, get no category from this class.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{

	internal static class ControllerCommandsMetadata
	{
		/// <summary>
		/// The object array is a flat list of key/value pairs, here a single pair: the
		/// CommandCategories key followed by the category array.
		/// </summary>
		[ItemDefinition, Definition(typeof(RoutedCommand))]
		private static readonly MetadataDefinition m_StartPlcApplicationCommCommandMetadata = MetadataDefinition.Create(ControllerCommands.StartPlcApplicationCommunicationOnly, new object[] { MetadataProperties.CommandCategories, ControllerCommandsCategory.SetStateChange });


		[ItemDefinition, Definition(typeof(RoutedCommand))]
		private static readonly MetadataDefinition m_StartPlcApplicationEvalCommandMetadata = MetadataDefinition.Create(ControllerCommands.StartPlcApplicationEvaluationOnly, new object[] { MetadataProperties.CommandCategories, ControllerCommandsCategory.SetStateChange });
			

		[ItemDefinition, Definition(typeof(RoutedCommand))]
		private static readonly MetadataDefinition m_StartPlcApplicationFullMetadata = MetadataDefinition.Create(ControllerCommands.StartPlcApplicationFullRun, new object[] { MetadataProperties.CommandCategories, ControllerCommandsCategory.SetStateChange });


		[ItemDefinition, Definition(typeof(RoutedCommand))]
		private static readonly MetadataDefinition m_StartPlcCommissiongModeCommandMetadata = MetadataDefinition.Create(ControllerCommands.StartPlcCommissiongMode, new object[] { MetadataProperties.CommandCategories, ControllerCommandsCategory.SetStateChange });


		[ItemDefinition, Definition(typeof(RoutedCommand))]
		private static readonly MetadataDefinition m_StopPlcApplicationCommandMetadata = MetadataDefinition.Create(ControllerCommands.StopPlcApplication, new object[] { MetadataProperties.CommandCategories, ControllerCommandsCategory.SetStateChange });
	}
}
