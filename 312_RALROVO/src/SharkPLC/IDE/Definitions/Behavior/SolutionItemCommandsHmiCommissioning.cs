/*
 * Bundles HMI commissioning data with library devices and unpacks it again when those devices are
 * added. When a library is made, a compound command packs the device's commissioning dataset and
 * template into a dependency bundle stored on the device, and a finalizer clears that bundle
 * afterwards. When library devices are added, a finalizer collects the bundles from the added
 * items and clones their distinct dependencies. It checks each bundler's prerequisites, creates an
 * HMI project when the context asks for one, unbundles the clones, and finally unsets the bundle
 * on the items.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Presentation;
using RALROVO.Core.Extensions;
using RALROVO.Core.IO;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.ImageParser.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
	internal static class SolutionItemCommandsHmiCommissioning
	{
		#region "Assemble Library" Commands

		static SolutionItemCommandsHmiCommissioning()
		{
			// MakeLibraryCommand
			var command = SolutionItemCommands.MakeLibrary;

			var commandPart = new ItemCommandPartColl<Item, object>();
			commandPart.Add(RC.When(MakeLibraryCommandContract.OperationChecked));
			commandPart.Add(MakeLibraryCommandContract.DataPrepared);
			// Runs after the two contract parts. On cancellation, or when the operation is not
			// allowed, it returns early and no bundle is stored.
			commandPart.Add((Item device, object _) =>
			{
				// Nothing to do if the command is cancelled
				if (CommandContext.CurrentToken.IsCancellationRequested || !MakeLibraryCommandContract.IsOperationAllowed())
				{
					return;
				}

				var bundle = new DependencyBundle();
				// Either property may be absent, so each element can be null; both are still
				// handed to Bundle.
				var commissioningDataset = DevicePrototypePropertiesHmi.CommissioningDataset
					.Get(device)?.Element;
				var commissioningTemplate = DevicePrototypePropertiesHmi.CommissioningTemplate
					.Get(device)?.Element;

				BundlingManager.Instance.Bundle(bundle, commissioningDataset);
				BundlingManager.Instance.Bundle(bundle, commissioningTemplate);

				DevicePrototypePropertiesHmi.CopyPasteBundle.Set(device, bundle);
			});
			s_MakeLibraryCommand = ItemCommandDefinition.CreateCompound<Item, object>(command, commandPart, (_, __) => true);
			// Resets the bundle to null once the make-library command finishes, so it does not
			// stay on the device.
			s_MakeLibraryFinalizer = ItemCommandDefinition.CreateFinalizer<Item, object>(SolutionItemCommands.MakeLibrary, (device, _) =>
			{
				DevicePrototypePropertiesHmi.CopyPasteBundle.Set(device, null);
			});

			// AddLibraryDeviceFinalizer
			s_AddLibraryDeviceFinalizer = ItemCommandDefinition.CreateFinalizer<Item, object>(SolutionItemCommands.AddLibraryDevice, async (channel, _) =>
			{
				// A missing or empty result list means nothing is unbundled and nothing is reset.
				var items = AddCommandContract.TryGetResult<List<Item>>(channel);

				if (items != null && items.Count > 0)
				{
					// Only items with a non-null bundle contribute, and a dependency shared by
					// several items is kept once by Id. For example, two devices that both bundle
					// a dataset with the same Id yield a single clone.
					var bundledDependencies = items
						.Where(DevicePrototypePropertiesHmi.CopyPasteBundle.IsDefinedFor)
						.Select(DevicePrototypePropertiesHmi.CopyPasteBundle.Get)
						.Where(bundle => bundle != null)
						.SelectMany(bundle => bundle.Dependencies)
						.DistinctBy(dependency => dependency.Id);

					var dependencies = bundledDependencies
						.Select(dep => dep.CloneFromPrototype())
						.ToList();

					var unbundleContext = new UnbundleContext()
					{
						Solution = Enumerable.OfType<SolutionDocument>(GlobalContext.LookupManager.GlobalLookup["IDocument"]).First()
					};

					try
					{
						// Every prerequisite is checked before anything is created, so a failing
						// check stops the run before the project is created or anything is
						// unbundled.
						foreach (var dependency in dependencies)
						{
							var unused = BundlingManager.Instance.TryGetBundler(dependency.Item.TypeId, out var bundler);
							await bundler.CheckPrerequisites(unbundleContext).AsActivity().ConfigureAwait().Post();
						}

						// Reads ProjectCreationInfo from the same context that the prerequisite
						// checks received.
						await CreateHmiProjectIfNecessary(unbundleContext);

						foreach (var dependency in dependencies)
						{
							BundlingManager.Instance.Unbundle(dependency, unbundleContext);
							var unused = ItemReference.Create(dependency.Item);
						}
					}
					finally
					{
						// The finally block clears the bundle with UnsetValue even if a check or
						// an unbundle throws.
						foreach (var item in items.Where(DevicePrototypePropertiesHmi.CopyPasteBundle.IsDefinedFor))
						{
							DevicePrototypePropertiesHmi.CopyPasteBundle.Set(item, PropertyDefinitionBase.UnsetValue);
						}
					}
				}
			});
		}

		/// <summary>
		/// Copies the item's document into its copy-paste property as a compressed Base64 string,
		/// but only when auto copy is supported and that property is defined for the item.
		/// </summary>
		private static void EnsureCopyPasteDocumentContentSet(Item item)
		{
			if (!ItemProperties.SupportsAutoDocumentContentCopyProperty.Get(item) || !ItemProperties.CopyPasteDocumentContentProperty.IsDefinedFor(item))
			{
				return;
			}

			// The cast throws if the document is not an IPersistentDocument.
			var doc = (IPersistentDocument)item.GetDocument();
			item.Set(ItemProperties.CopyPasteDocumentContentProperty, doc.SaveToCompressedBase64String());
		}

		#region Definitions

		[Definition(new[] { "device" })]
		[ItemDefinition]
		private static readonly IDefinitionChunk s_MakeLibraryCommand;

		[Definition(new[] { "device" })]
		[ItemDefinition]
		private static readonly IDefinitionChunk s_MakeLibraryFinalizer;

		[Definition(new[] { "channel" })]
		[ItemDefinition]
		private static readonly IDefinitionChunk s_AddLibraryDeviceFinalizer;

		async static System.Threading.Tasks.Task CreateHmiProjectIfNecessary(UnbundleContext context)
		{
            if (context.ProjectCreationInfo is { } info)
            {
                // Builds a project-kind HMI item from the info's name and path, adds it to the
                // solution, then saves only that project with no cancellation.
                var hmiProject = (Item)Factory.Current.Create(
                    "hmi_project",
                    HmiProjectProperties.HmiProjectKindProperty, HmiProjectKind.Project,
                    HmiProjectProperties.NameProperty, info.Name,
                    HmiProjectProperties.DefinitionStreamPathProperty, info.Path);

                context.Solution.Children.Add(hmiProject);

                await SaveTask.InvokeSaveMany(System.Threading.CancellationToken.None, hmiProject).AsActivity();
            }
        }

		#endregion

		#endregion
	}
}
