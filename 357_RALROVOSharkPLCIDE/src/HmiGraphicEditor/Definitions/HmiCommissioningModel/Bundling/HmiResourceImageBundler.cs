/*
 * Packs HMI image resources into a dependency bundle and rebuilds them when unbundling. The
 * exported outer class only bundles. For an item HmiResourceInfo accepts, it adds a
 * serializer-kind item carrying the item's id, deep-copies the item into it and stores the
 * original id and a snapshot of the resource file. The nested serializer class only unbundles such
 * items. It writes the stored bytes to a new file, creates a new image resource with a
 * non-colliding name and records the old-to-new id mapping on the resource root folder. Both check
 * prerequisites through HmiGraphicTemplateBundler.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.HmiCommissioningModel.Bundling
{
	[DependencyBundlerExport("hmi_resources_image")]
	public sealed class HmiResourceImageBundler
			: IDependencyBundler
	{
		/// <summary>
		/// Kind of the bundled copy items; it names the definitions below and the nested bundler's
		/// export, tying the two directions together.
		/// </summary>
		internal const string HmiResourceImageSerializer = "hmi_resources_image_serializer";

		Task IDependencyBundler.CheckPrerequisites(
			UnbundleContext context)
		{
			return HmiGraphicTemplateBundler.CheckPrerequires(context);
		}

		/// <summary>
		/// Bundled entries carry the serializer kind, so restoring them is left to the nested
		/// class.
		/// </summary>
		void IDependencyBundler.Unbundle(
			DependencyItem dependency,
			UnbundleContext context)
		{
			throw new NotSupportedException();
		}

		#region Definitions

		/// <summary>
		/// Both properties are registered for the serializer kind: the id of the source resource
		/// and its file content.
		/// </summary>
		[ItemDefinition]
		[Definition(
			HmiResourceImageSerializer)]
		static readonly SimplePropertyDefinition<Guid>
			OriginalGuidProperty = new(
				"HmiResourceImage.OriginalGuid");


		[ItemDefinition]
		[Definition(
			HmiResourceImageSerializer)]
		static readonly PropertyDefinitionBase<
			string>
			CopyPasteDocumentContent = ItemProperties.CopyPasteDocumentContentProperty;

		#endregion

		public void Bundle(
			DependencyBundle bundle,
			Item item)
		{
			if (HmiResourceInfo.TryCreate(item, out var template))
			{
				var reference = new Item(HmiResourceImageSerializer);

				var id = item.GetId();

				ItemProperties.IdProperty.Set(reference, id);

				// The copy is filled only when TryAdd succeeds; otherwise bundling stops here.
				if (bundle.TryAdd(reference))
				{
					// The properties below are set on the dependency found in the bundle with the
					// same id. If none is found, nothing more is written.
					reference = bundle.Dependencies.FirstOrDefault(d => d.Item.GetId() == id)?.Item as Item;

					if (reference is null)
					{
						return;
					}

					// AbsolutePath keeps percent-escapes, so an escaped space such as %20 becomes
					// a real space before the file is read.
					var path = Uri.UnescapeDataString(template.ResourcePath.AbsolutePath);

					// The original id and content are set after the deep copy, so these two values
					// end up as set here.
					Factory.Current.DeepInto(item, reference);

					OriginalGuidProperty.Set(reference, id);
					ItemProperties.CopyPasteDocumentContentProperty.Set(reference, HmiResourceInfo.CreateResourceSnapshot(path));
				}
			}
		}


		[DependencyBundlerExport(HmiResourceImageSerializer)]
		private sealed class HmiResourceImageSerializerBundler
				: IDependencyBundler
		{
			Task IDependencyBundler.CheckPrerequisites(
				UnbundleContext context)
			{
				return HmiGraphicTemplateBundler.CheckPrerequires(context);
			}

			void IDependencyBundler.Bundle(
				DependencyBundle bundle,
				Item item)
			{
				throw new NotSupportedException();
			}

			public void Unbundle(
				DependencyItem dependency,
				UnbundleContext context)
			{
				var item = dependency.Item;

				var collection = 	GlobalContext
									.LookupManager
									.GlobalLookup["solution_items"]
									.WhereIsItem("hmi_resources_root_directory")
									.FirstOrDefault();

				var resourceFolder = collection as Item;

				// The source resource's id is the key that detects an earlier recreation of the
				// same resource.
				var oldId = HmiResourceImageBundler.OriginalGuidProperty.Get(item);

				using (HmiResourcesManager.Current.ResourceRecreationTransaction(
					resourceFolder,
					out var recreatedResourcesTable))
				{
					// A duplicate of an already restored resource creates nothing; the transaction
					// is still disposed by the using block.
					if (recreatedResourcesTable.ContainsKey(oldId))
					{
						// already recreated resource

						return;
					}

					// Builds a new table from the one received and stores it on the folder further
					// down, instead of adding to the received table in place.
					recreatedResourcesTable = new(recreatedResourcesTable);

					// copy resource source

					var savePath = resourceFolder.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty);

					var resources = HmiResourcesManager
									.Current
									.GetCreateResourcesDirectory(savePath);

					// copy content

					var content = SolutionRules.GetCopyPasteDocumentContent(
						item,
						ArrayPool<byte>.Shared,
						out var contentSize);

					// The buffer comes from ArrayPool<byte>.Shared and may be longer than the
					// data. Only contentSize bytes are written, and the finally block returns the
					// array to the pool even when recreation throws. With null content nothing is
					// created.
					if (content is not null)
					{
						try
						{
							// recreate resource item

							var name = item.GetName();

							var resource = Factory.Current.Create(
								"hmi_resources_image",
								ItemProperties.NameProperty,
								name) as Item;

							// The item is first created under the bundled name, then renamed to a
							// name that does not collide with the folder's existing resources.
							var resourceName = HmiResourcesManager
												.Current
												.DetermineNonCollidingNewName(resourceFolder, name);

							ItemProperties.NameProperty.Set(resource, resourceName);

							// set resource path

							var newId = resource.GetId();

							// Prefixing the new id keeps file names distinct even for equal
							// resource names.
							var fileName = $"{newId}_{resourceName}";

							var saveFile = resources.GetFileInfo(fileName);

							// FileMode.Create replaces an existing file of that name, and
							// FileShare.None blocks other access while writing.
							FileAccessLock.PerformActionSafe(
								saveFile,
								fs => fs.Write(content, 0, contentSize),
								FileMode.Create,
								FileAccess.Write,
								FileShare.None);

							// The path is stored relative to the folder's stream directory.
							HmiResourceItemProperties.RelativeSourceProperty.Set(resource, saveFile.FullName.CreateRelativeUri(savePath));

							// store mapping

							recreatedResourcesTable.Add(
								oldId,
								ItemReference.Create(newId));

							HmiResourceItemProperties.RecreatedResourcesProperty.Set(
								resourceFolder,
								recreatedResourcesTable);

							// The resource joins the folder only after its file is written and its
							// mapping is stored.
							resourceFolder.Children.Add(resource);
						}
						finally
						{
							ArrayPool<byte>.Shared.Return(content);
						}
					}
				}
			}
		}
	}
}
