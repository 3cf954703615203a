using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using System.IO;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using static RALROVO.Core.Gettext.GT;
using CurrentContext = RALROVO.ApplicationModel.Infrastructure.CommandContext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
	/// <summary>
	/// Re-exports the shared HMI template property definitions and registers them, plus the
	/// overrides below, for the text template item type.
	/// </summary>
	public static class HmiTextTemplateItemProperties
	{
		/// <summary>
		/// The item type these definitions target: the text template's document key.
		/// </summary>
		static class Targets
		{
			public const string HmiTextTemplateItemType = SolutionItemKeysHmiText.HmiTextTemplate;
		}

		/// <summary>
		/// Gets the properties definition for the 'TypeProperty' property.
		/// Type of the template.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		public static readonly SimplePropertyDefinition<HmiTemplateType> TypeProperty = HmiTemplateItemProperties.TypeProperty;
		/// <summary>
		/// Gets the properties definition for the 'AssociatedFunctionBlockProperty' property.
		/// Associated function block.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		public static readonly SimplePropertyDefinition<LibraryElementReference> AssociatedFunctionBlockProperty = HmiTemplateItemProperties.AssociatedFunctionBlockProperty;
		/// <summary>
		/// Gets the properties definition for the 'AssociatedProgramProperty' property.
		/// Associated PLC program.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		public static readonly SimplePropertyDefinition<LibraryElementReference> AssociatedProgramProperty = HmiTemplateItemProperties.AssociatedProgramProperty;
		/// <summary>
		/// Gets the properties definition for the 'AssociatedPlcProperty' property.
		/// Associated PLC.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		public static readonly SimplePropertyDefinition<ItemReference> AssociatedPlcProperty = HmiTemplateItemProperties.AssociatedPlcProperty;
		/// <summary>
		/// Gets the properties definition for the 'AssociatedTerminalProperty' property.
		/// Associated Terminal.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		public static readonly SimplePropertyDefinition<ItemReference> AssociatedTerminalProperty = HmiTemplateItemProperties.AssociatedTerminalProperty;
		/// <summary>
		/// Gets the properties definition for the 'AssociatedUserDatasetProperty' property.
		/// Associated User Dataset.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		public static readonly SimplePropertyDefinition<ItemReference> AssociatedUserDatasetProperty = HmiTemplateItemProperties.AssociatedUserDatasetProperty;
		/// <summary>
		/// Gets the properties definition for the 'LastDeployPlatformKeyProperty' property.
		/// Last deploy platform key.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		public static readonly SimplePropertyDefinition<string> LastDeployPlatformKeyProperty = HmiTemplateItemProperties.LastDeployPlatformKeyProperty;
		/// <summary>
		/// Gets the properties definition for the 'LastDeployDeviceProperty' property.
		/// Last deploy device definition.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		public static readonly SimplePropertyDefinition<ItemReference> LastDeployDeviceProperty = HmiTemplateItemProperties.LastDeployDeviceProperty;

		/// <summary>
		/// This property can't be private since it is used to record usage in serializer. 
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		public static readonly SimplePropertyDefinition<bool> UseLazyLoadProperty =
				PropertyDefinitions.DefineSimple<bool>(typeof(HmiTextTemplateItemProperties).FullName, true,
					null,
					PropertyFlags.Hidden);


		/// <summary>
		/// Registering the shared definitions for this item type makes them apply to text template
		/// items; the fields themselves are not read here.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		private static readonly SimplePropertyDefinition<string> m_NameProperty
			= ItemProperties.NameProperty;

		/// <summary>
		/// Overrides the lazy document so each item creates its own HmiTextTemplate on first access
		/// rather than at item creation.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		private static PropertyDefinitionBase m_DocumentLazyProperty =
			PropertyDefinitions.Override(
				ItemProperties.DocumentLazyProperty,
				(Lazy<IDocument>)null,
				delegate (object x) { return new Lazy<IDocument>(() => new HmiTextTemplate((Item)x)); });


		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		private static readonly PropertyDefinitionBase<string> m_DocumentStreamPathProperty
			= ItemProperties.DocumentStreamPathProperty;

		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		private static readonly PropertyDefinitionBase<string> m_CopyPasteDocumentContentProperty =
				ItemProperties.CopyPasteDocumentContentProperty;

		/// <summary>
		/// Gets a bool value indicating whether a document can supports auto copy of its contents into the copy/paste stream when Item is deleted.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		private static readonly SimplePropertyDefinition<bool> m_SupportsAutoDocumentContentCopyProperty =
				PropertyDefinitions.Override(ItemProperties.SupportsAutoDocumentContentCopyProperty, true);

		/// <summary>
		/// Gets a bool value indicating whether a document can be directly activated in document host.
		/// </summary>
		[ItemDefinition]
		[Definition(Targets.HmiTextTemplateItemType)]
		private static readonly SimplePropertyDefinition<bool> m_SupportsEditProperty =
				PropertyDefinitions.Override(ItemProperties.SupportsEditProperty, true);
	}

	/// <summary>
	/// Property grid settings: orders 10 to 55 set display order, and the association properties
	/// are shown read-only.
	/// </summary>
	public static class HmiTextTemplateItemPropertiesMetadata
	{
		/// <summary>
		/// Gets the metadata definition for the 'TypePropertyMetadata' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TypePropertyMetadata
			= MetadataDefinition.Create(HmiTextTemplateItemProperties.TypeProperty, new object[]{
					MetadataProperties.DisplayName, _("HMI template type"),
					MetadataProperties.PropertyGridOrder, 10,
					MetadataProperties.ReadOnlyInPropertyGrid, true});
		/// <summary>
		/// Gets the metadata definition for the 'AssociatedFunctionBlockMetadata' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AssociatedFunctionBlockMetadata
			= MetadataDefinition.Create(
				HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty, new object[] {
					MetadataProperties.DisplayName, _("Associated function block"),
					MetadataProperties.ReadOnlyInPropertyGrid, true,
					MetadataProperties.PropertyGridOrder, 20});
		/// <summary>
		/// Gets the metadata definition for the 'AssociatedProgramMetadata' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AssociatedProgramMetadata
			= MetadataDefinition.Create(
				HmiTextTemplateItemProperties.AssociatedProgramProperty, new object[] {
					MetadataProperties.DisplayName, _("Associated program"),
					MetadataProperties.ReadOnlyInPropertyGrid, true,
					MetadataProperties.PropertyGridOrder, 30});
		/// <summary>
		/// Gets the metadata definition for the 'AssociatedPlcMetadata' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AssociatedPlcMetadata
			= MetadataDefinition.Create(
				HmiTextTemplateItemProperties.AssociatedPlcProperty, new object[] {
					MetadataProperties.DisplayName, _("Associated PLC"),
					MetadataProperties.ReadOnlyInPropertyGrid, true,
					MetadataProperties.PropertyGridOrder, 40});
		/// <summary>
		/// Gets the metadata definition for the 'AssociatedTerminalMetadata' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AssociatedTerminalMetadata
			= MetadataDefinition.Create(
				HmiTextTemplateItemProperties.AssociatedTerminalProperty, new object[] {
					MetadataProperties.DisplayName, _("Associated Terminal"),
					MetadataProperties.ReadOnlyInPropertyGrid, true,
					MetadataProperties.PropertyGridOrder, 50});



		/// <summary>
		/// Kept out of the property grid entirely since the flag is private state used by the
		/// serializer.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_UseLazyLoadMetadata
			= MetadataDefinition.Create(
				HmiTextTemplateItemProperties.UseLazyLoadProperty,
				new object[]
				{
					MetadataProperties.HideInPropertyGrid, true,
					MetadataProperties.SkipInPropertyGrid, true,
				});

		/// <summary>
		/// Gets the metadata definition for the 'AssociatedUserDatasetMetadata' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		internal static readonly MetadataDefinition s_AssociatedUserDatasetMetadata
			= MetadataDefinition.Create(
				HmiTextTemplateItemProperties.AssociatedUserDatasetProperty, new object[]{
					MetadataProperties.DisplayName, _("Associated User Dataset"),
					MetadataProperties.PropertyGridOrder, 55,
					MetadataProperties.ReadOnlyInPropertyGrid, true});


		/// <summary>
		/// Gets the metadata definition for the 'LastDeployPlatformKeyProperty' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		internal static readonly MetadataDefinition s_LastDeployPlatformKeyMetadata
			= MetadataDefinition.Create(
				HmiTextTemplateItemProperties.LastDeployPlatformKeyProperty,
				new object[] {
					MetadataProperties.SkipInPropertyGrid, true,
					MetadataProperties.HideInPropertyGrid, true
				});
		/// <summary>
		/// Gets the metadata definition for the 'LastDeployDeviceProperty' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		internal static readonly MetadataDefinition s_LastDeployDevice = MetadataDefinition.Create(
				HmiTextTemplateItemProperties.LastDeployDeviceProperty,
				new object[] {
					MetadataProperties.SkipInPropertyGrid, true,
					MetadataProperties.HideInPropertyGrid, true
				});
	}

	/// <summary>
	/// The serialization guid identifies this type in stored data; changing it makes existing
	/// stored links unreadable.
	/// </summary>
	[SerializationGuid("94C816B8-1AF1-4455-8E51-F2E62F7EFBF3")]
	public class TemplateLink : TemplateLinkBase
	{
		/// <summary>
		/// Left for the serializer, which needs a parameterless constructor.
		/// </summary>
		[Obsolete("Deserialization only constructor")]
		public TemplateLink() { }

		public TemplateLink(ItemReference templateReference) : base(templateReference) { }

		/// <summary>
		/// A link to the template's item.
		/// </summary>
		public TemplateLink(HmiTextTemplate template) : base(template.ParentItem.GetRef()) { }

		/// <summary>
		/// The names the editor's views and the export parts use for the reference and the linked template.
		/// </summary>
		public ItemReference TemplateRef => TemplateReference;

		public HmiTextTemplate Target => Template as HmiTextTemplate;

		public object TargetObject => Template;

		/// <summary>
		/// Returns null for a null reference instead of building an empty link.
		/// </summary>
		public static TemplateLink Create(ItemReference templateReference)
		{
			if (templateReference != null)
				return new TemplateLink(templateReference);

			return null;
		}
	}

	public static class HmiTemplateProcessorsText
	{
		/// <summary>
		/// Yields only the root menu entry, so traversal of a text template starts from its menu
		/// tree.
		/// </summary>
		internal static IEnumerable<object> TextTemplateTraverser(object arg)
		{
			HmiTextTemplate textTemplate = arg as HmiTextTemplate;
			if (textTemplate != null)
				yield return textTemplate.RootMenuEntry;
		}

		/// <summary>
		/// Yields the entry's gadget first, then its own children; non-menu-entry arguments yield
		/// nothing.
		/// </summary>
		internal static IEnumerable<object> TextMenuEntryTraverser(object arg)
		{
			var textMenuEntry = arg as HmiTextMenuEntry;
			if (textMenuEntry == null)
				yield break;

			if (textMenuEntry.Gadget != null)
				yield return textMenuEntry.Gadget;

			// Skip mirrored text menu entries since they are not actually owned by the template and should not be copied 
			// to it. Only the original text menu entry are used and all their links copied
			foreach (var child in textMenuEntry.ChildrenEx)
				if (!(child is HmiMirroredTextMenuEntry))
					yield return child;
		}

		/// <summary>
		/// Embeds the template information of the root entry into it before returning it, so a
		/// later restore can recreate linked templates; this mutates the live root entry of the
		/// template.
		/// </summary>
		internal static IRalrovoSerializable TextTemplateSerializer(IHmiTemplate arg)
		{
			HmiTextRootMenuEntry serializedEntry = ((HmiTextTemplate)arg).RootMenuEntry;

			serializedEntry.TemplateInformations = HmiTemplateManager.Current.ExtractTemplateInfo(new[] { serializedEntry }).ToArray();
			return serializedEntry;
		}

		/// <summary>
		/// Returns true only when the gadget has a template link whose guid appears in the map; the
		/// link is replaced with a new TemplateLink rather than changed in place.
		/// </summary>
		internal static bool UpdateTemplateGadget(object arg, Dictionary<Guid, ItemReference> guidChanges)
		{
			TemplateLink templateLinkGadget = HmiTextGadgetProperties.Template.Get(arg);
			if (templateLinkGadget != null)
			{
				Guid oldTemplateGuid = templateLinkGadget.TemplateId;
				ItemReference newTemplateReference;

				if (guidChanges.TryGetValue(oldTemplateGuid, out newTemplateReference))
				{
					HmiTextGadgetProperties.Template.Set(arg, new TemplateLink(newTemplateReference));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Yields at most one template: the one a gadget links to, skipping gadgets without a link
		/// or whose link resolves to no template.
		/// </summary>
		internal static IEnumerable<IHmiTemplate> TemplateGadgetToTemplate(object arg)
		{
			TemplateLink templateLinkGadget = HmiTextGadgetProperties.Template.Get(arg);
			if (templateLinkGadget != null)
			{
				IHmiTemplate template = templateLinkGadget.Template;
				if (template != null)
					yield return template;
			}
		}

		/// <summary>
		/// Async void: callers cannot await or catch failures. The restore runs on the command
		/// context when one exists, otherwise it is posted to the current or UI synchronization
		/// context. If either the new item's document is not an HmiTextTemplate or the serializer
		/// is not an HmiTextRootMenuEntry, nothing is restored.
		/// </summary>
		internal static async void RestoreTextTempalteFromSerializer(IRalrovoSerializable serializer, Item newItem, Item hmiProject)
		{
			HmiTextRootMenuEntry serializedEntry = serializer as HmiTextRootMenuEntry;

			HmiTextTemplate document = newItem.GetDocument() as HmiTextTemplate;

			if (document != null && serializedEntry != null)
			{
				CurrentContext navigationContext = CurrentContext.Current;
				if (navigationContext != null)
				{
					await navigationContext.AttachConfigureAwait();
					RestoreTextTempalteFromSerializerImpl(serializedEntry, document, newItem, hmiProject);
				}
				else
				{
					SynchronizationContext synContext = (SynchronizationContext.Current ?? GlobalContext.UIContext);
					synContext.PostInContext((ignored) =>
					{
						RestoreTextTempalteFromSerializerImpl(serializedEntry, document, newItem, hmiProject);
					}, null);
				}
			}
		}

		private static void RestoreTextTempalteFromSerializerImpl(HmiTextRootMenuEntry serializedEntry, HmiTextTemplate document, Item newItem, Item hmiProject)
		{
			// Touches Children before Clear so the existing entry tree is materialized first; the
			// read result is discarded on purpose.
			var children = document.RootMenuEntry.Children;

			// Undo stays off while the document is replaced wholesale, so the clear and the new
			// root do not become undoable steps; it is turned back on only after template
			// informations are applied.
			document.DisableUndo();
			document.Clear();
			document.RootMenuEntry = serializedEntry;
			document.RootMenuEntry.SetParentTemplate(document);

			//**NOTE: This call needs to arrive here when RootMenuEntry property is set on the serialized document
			ApplyTemplateInformations(newItem, serializedEntry.TemplateInformations, serializedEntry.ChildrenEx);

			document.EnableUndo();

			// After the restore the item holds its document in memory, so lazy loading is switched
			// off before the document is written to its stream file.
			HmiTextTemplateItemProperties.UseLazyLoadProperty.Set(newItem, false);

			// The stream file is resolved relative to the nearest definition stream directory of
			// the HMI project and opened with FileMode.Create and no sharing; a null stream means
			// the lock action could not provide one and the write is skipped.
			FileAccessLock.PerformActionSafe(
				new DirectoryInfo(Commands.SaveCommandContract.GetNearestDefinitionStreamDirectory(hmiProject))
					.GetFileInfo(ItemProperties.DocumentStreamPathProperty.Get(newItem)),
				fs =>
				{
					if (fs != null)
					{
						// Truncates and rewinds so no bytes from a longer previous content remain
						// after the new content.
						fs.SetLength(0);
						fs.Position = 0;
						((IPersistentDocument)document).StoreTo(fs);
					}
				}, FileMode.Create, FileAccess.ReadWrite, FileShare.None, null, null);

			//Need to clear to error in case it was a 'File Not Found' that is no longer valid
			if (ItemProperties.LoadExceptionProperty.Get(document) is FileNotFoundException)
				ItemProperties.LoadExceptionProperty.Set(document, null);
		}

		/// <summary>
		/// Recreates or reuses each template named in the informations inside the nearest
		/// "hmi_project" ancestor. Only templates that were replaced get an entry mapping their old
		/// guid to the new item reference, and only if at least one was replaced are the references
		/// in the entries rewritten. Does nothing for a null item, null informations or an empty
		/// sequence.
		/// </summary>
		internal static void ApplyTemplateInformations(Item nearestItem, IEnumerable<HmiTemplateInfo> templateInformations,
			IEnumerable<HmiTextMenuEntry> entries)
		{
			if (nearestItem == null || templateInformations == null || !templateInformations.Any())
				return;

			var configuration = nearestItem.ParentsAndSelfFirstOrDefault("hmi_project");

			Dictionary<Guid, ItemReference> guidChanges = new Dictionary<Guid, ItemReference>();

			foreach (HmiTemplateInfo info in templateInformations)
			{
				bool replaced = false;
				var newTemplateItem = HmiTemplateManager.Current.GetRecreateHmiTemplate(info, configuration, out replaced);

				// Dictionary.Add throws if two informations carry the same template guid and both
				// are replaced.
				if (replaced)
					guidChanges.Add(info.TemplateGuid, newTemplateItem.GetRefSafe());
			}

			if (guidChanges.Count > 0)
				HmiTemplateManager.Current.UpdateTemplateReferences(guidChanges, entries);
	  }

	}

	/// <summary>
	/// The serialization guid and namespace identify stored data; changing either breaks reading
	/// previously saved content.
	/// </summary>
	[SerializationGuid("4A0BA11D-522D-4E40-867E-77E860E713C9")]
	public class HmiTextTemplateSerializer : IRalrovoSerializable
	{
		private const string SerializationNamespace = "http://dev.vendor.example/shark-ide-2";

		public IEnumerable<HmiTextMenuEntry> RootChildren { get; set; }

		public IEnumerable<HmiTemplateInfo> TemplateInfo { get; set; }

		public string DefaultName => GetType().FullName;

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void ReadFrom(IReader reader)
		{
			// The extra null argument is passed through to the reader when it creates each menu
			// entry.
			RootChildren = reader.ReadListOfObjects<HmiTextMenuEntry>(SerializationNamespace, nameof(RootChildren), new object[] { null });
			TemplateInfo = reader.ReadListOfObjects<HmiTemplateInfo>(SerializationNamespace, nameof(TemplateInfo));
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteListOfObjects(SerializationNamespace, nameof(RootChildren), RootChildren);
			writer.WriteListOfObjects(SerializationNamespace, nameof(TemplateInfo), TemplateInfo);
		}
	}

	public static class HmiContextMenuPredicates
	{
		public static readonly MenuEnumerablePredicate AnyHmiTextMenuEntryView = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<HmiTextMenuEntryView>.All);

		public static readonly MenuEnumerablePredicate AnyHmiTemplateEditorView = MenuPredicateExtensions.Any(PredicateSources.Contexts, Extends<HmiTemplateEditorView>.All);

		/// <summary>
		/// Hides adding a template only in simple mode and only when the context is a keyboard
		/// template editor or a menu entry inside one; a menu entry view's parent editor takes
		/// precedence over the context object itself. Every other case allows it.
		/// </summary>
		public static readonly MenuEnumerablePredicate AddTemplateSimpleModePredicate = MenuPredicateExtensions.Any(PredicateSources.Contexts, (obj) =>
		 {
			 if (GuiModesSimpleMode.SimpleMode.IsCurrent())
			 {
				 HmiTemplateEditorView parentEditorView = obj as HmiTemplateEditorView;

				 HmiTextMenuEntryView textMenuEntryView = obj as HmiTextMenuEntryView;
				 if (textMenuEntryView != null)
					 parentEditorView = textMenuEntryView.ParentEditor;

				 if (parentEditorView != null)
				 {
					 HmiTextTemplate textTemplate = parentEditorView.Template;
					 if (textTemplate != null && textTemplate.TemplateType == HmiTemplateType.KeyboardTemplate)
						 return false;
				 }
			 }
			 return true;
		 });

	}

}
