/*
 * Registers a command that imports simple parser datapoint definitions from a CSV file into a
 * channel item. Also defines a module whose initialization fills the XML serializer's abstract
 * object identification table.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	using System;
	using System.ComponentModel.Composition;
	using System.Windows.Input;
	using ApplicationModel;
	using ApplicationModel.Definitions.CompositionAttributes;
	using ApplicationModel.Infrastructure;
	using ApplicationModel.View;
	using ApplicationModel.View.SimplePropertyGrid;
	using Core.Extensions;
	using Core.Gettext;
	using Core.Persistence;
	using Core.Persistence.Xml;
	using ApplicationModel.Infrastructure.Document;
	using Microsoft.Win32;
	using System.IO;
	using RALROVO.SharkPLC.IDE.Definitions.Tasks.SimpleParser;
	using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;
	using RALROVO.SharkPLC.IDE.Definitions.Tasks;

	internal static class SimpleParserCommandImpl
	{
		private static ApplicationModel.Infrastructure.Document.Factory m_Factory = ApplicationModel.Infrastructure.Document.Factory.Current;
		/// <summary>
		/// Command for channel items: the first lambda asks for a file and starts the import task.
		/// The second enables the command only in the default editing mode, and only while no
		/// routed-command activity is running or an internal activity is active.
		/// </summary>
		[ItemDefinition, Definition("channel")]
		private static IDefinitionChunk m_ImportDefinitionCommandImplementation =
		ItemCommandDefinition.Create<Item, object>(
		Commands.SimpleParserCommands.ImportDefinition,
		async (x, par) =>
		 {
			 var dlg = new OpenFileDialog()
			 {
				 Filter = GT._("Simple parser datapoints definition (*.csv)|*.csv|All Files (*.*)|*.*"),
				 Title=GT._("Select csv file")
			 };
			 await dlg.ShowAsync().OnResult();
			 // The chosen file name and a comma separator go to the import task, together with the
			 // item and the current command token.
			 var bundleOpenParams = new ImportDeviceDefinitionParams(CommandContext.CurrentToken, x, dlg.FileName, ',');
			 ImportDeviceDefinitionTask.Bundle.Invoke(CommandContext.CurrentToken, bundleOpenParams);
		 },
		 (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() ||
		 InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());
	}

	internal class Module : IModule
	{

		public void Initialize()
		{
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
		}
	}
}
