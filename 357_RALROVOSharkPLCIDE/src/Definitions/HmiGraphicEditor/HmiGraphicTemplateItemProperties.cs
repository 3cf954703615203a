/*
 * Declares the property set for items of type "hmi_graphic_template". Most definitions reuse
 * shared item or HMI template properties, and a few add GUID, gadget-style and header settings.
 * The page width, height and header height are temporary properties computed from the stored
 * PageResolution: width and height fall back to GraphicEditorPageResolutionDefinition.Default and
 * are written back as a new editable resolution, while the header height is derived from
 * PageHeight and the clamped header percentage. GetDefaultPageResolution supplies hardware page
 * dimensions from the item's HmiGraphicTemplate document as a non-editable resolution. The
 * metadata region sets grid grouping, display names, ordering, and read-only or hidden flags.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public static class HmiGraphicTemplateItemProperties
	{
		/// <summary>
		/// Shares the definition object from ItemProperties, so reads and writes of a template's
		/// name go through the same property other item types use.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<string> NameProperty = ItemProperties.NameProperty;

		/// <summary>
		/// This and the following association and last-deploy definitions are the
		/// HmiTemplateItemProperties objects themselves, registered again under the graphic
		/// template type id.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<HmiTemplateType> TypeProperty = HmiTemplateItemProperties.TypeProperty;

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<ItemReference> AssociatedPlcProperty = HmiTemplateItemProperties.AssociatedPlcProperty;

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<ItemReference> AssociatedTerminalProperty = HmiTemplateItemProperties.AssociatedTerminalProperty;

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<LibraryElementReference> AssociatedProgramProperty = HmiTemplateItemProperties.AssociatedProgramProperty;

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<LibraryElementReference> AssociatedFunctionBlockProperty = HmiTemplateItemProperties.AssociatedFunctionBlockProperty;

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<ItemReference> AssociatedUserDatasetProperty = HmiTemplateItemProperties.AssociatedUserDatasetProperty;

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<string> LastDeployPlatformKeyProperty = HmiTemplateItemProperties.LastDeployPlatformKeyProperty;

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<ItemReference> LastDeployDeviceProperty = HmiTemplateItemProperties.LastDeployDeviceProperty;

		/// <summary>
		/// Defaults to Guid.Empty. The flags make the value stored, cloned and undoable but leave
		/// it out of unattended project comparison, and the metadata region hides it in the
		/// property grid; ConnectionProfileGuidProperty below follows the same pattern.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<Guid> UserGroupGuidProperty = new SimplePropertyDefinition<Guid>("HmiGraphicTemplate.UserGroupGuid", Guid.Empty, null, false, false, PropertyFlags.Storable | PropertyFlags.Clonable | PropertyFlags.Undoable | PropertyFlags.ExcludeFromUnattendedProjectComparison);

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<Guid> ConnectionProfileGuidProperty = new SimplePropertyDefinition<Guid>("HmiGraphicTemplate.ConnectionProfileGuid", Guid.Empty, null, false, false, PropertyFlags.Storable | PropertyFlags.Clonable | PropertyFlags.Undoable | PropertyFlags.ExcludeFromUnattendedProjectComparison);

		/// <summary>
		/// GetDefaultPageResolution is the callback given for this property; it returns either the
		/// hardware page size as a non-editable resolution or one built from the Default
		/// definition.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<GraphicEditorPageResolution> PageResolution = PropertyDefinitions.DefineSimple<GraphicEditorPageResolution>("HmiGraphicTemplate.PageResolution", null, GetDefaultPageResolution, PropertyFlags.Storable | PropertyFlags.Clonable | PropertyFlags.Undoable | PropertyFlags.ExcludeFromUnattendedProjectComparison);

		/// <summary>
		/// Width view over PageResolution: both the getter and the setter go through that property
		/// rather than holding a value of their own.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly TemporaryPropertyDefinition<int, Item> PageWidth = new TemporaryPropertyDefinition<int, Item>("Temporary.HmiGraphicTemplate.PageWidth",
			obj =>
			{
				var propValue = PageResolution.Get(obj);
				// With no resolution set, the getter reports the default width instead of
				// dereferencing null.
				if (propValue != null)
					return propValue.Width;
				return GraphicEditorPageResolutionDefinition.Default.Width;
			},
			(obj, value) =>
			{
				var propValue = PageResolution.Get(obj);
				// A write replaces the resolution with a new editable one that keeps the current
				// height. For example, an editable 800x480 with width set to 1024 becomes
				// 1024x480. If the current resolution is non-editable, as GetDefaultPageResolution
				// produces, neither branch runs and the write is dropped. With no resolution set,
				// the default height is used.
				if (propValue != null && propValue.Editable)
					PageResolution.Set(obj, new GraphicEditorPageResolution(value, propValue.Height, true));
				else if (propValue == null)
					PageResolution.Set(obj, new GraphicEditorPageResolution(value, GraphicEditorPageResolutionDefinition.Default.Height, true));
			});

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly TemporaryPropertyDefinition<int, Item> PageHeight = new TemporaryPropertyDefinition<int, Item>("Temporary.HmiGraphicTemplate.PageHeight",
			obj =>
			{
				var propValue = PageResolution.Get(obj);
				if (propValue != null)
					return propValue.Height;
				return GraphicEditorPageResolutionDefinition.Default.Height;
			},
			(obj, value) =>
			{
				var propValue = PageResolution.Get(obj);
				// Mirrors the PageWidth setter: the new value keeps the current width, writes to a
				// non-editable resolution are dropped, and a missing resolution takes the default
				// width.
				if (propValue != null && propValue.Editable)
					PageResolution.Set(obj, new GraphicEditorPageResolution(propValue.Width, value, true));
				else if (propValue == null)
					PageResolution.Set(obj, new GraphicEditorPageResolution(GraphicEditorPageResolutionDefinition.Default.Width, value, true));
			});

		/// <summary>
		/// Header height in pixels, derived from PageHeight and HeaderHeightPctProperty; the setter
		/// does nothing, so writes are discarded.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly TemporaryPropertyDefinition<int, Item> PageHeaderHeight = new TemporaryPropertyDefinition<int, Item>(
			"Temporary.HmiGraphicTemplate.PageHeaderHeight",
			obj => {
				int pageHeight = PageHeight.Get(obj);
				// The percentage is clamped to 0..1 before scaling, and the int cast truncates
				// toward zero. On a page height of 480, 0.1 gives 48, 1.5 gives 480 and -0.2 gives
				// 0.
				double percentage = Math.Min(1.0, Math.Max(0.0, HeaderHeightPctProperty.Get(obj)));
				return (int)(pageHeight * percentage);
			},
			(obj, value) => { }
		);

		/// <summary>
		/// Overrides the shared lazy document property so that each item gets an HmiGraphicTemplate
		/// wrapping it, built only when the Lazy value is first read.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		private static PropertyDefinitionBase m_DocumentLazyProperty = PropertyDefinitions.Override<Lazy<IDocument>>(ItemProperties.DocumentLazyProperty, null,
			(arg) => new Lazy<IDocument>(() => new HmiGraphicTemplate((Item)arg))
		);

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		private static readonly PropertyDefinitionBase<string> m_DocumentStreamPathProperty = ItemProperties.DocumentStreamPathProperty;

		/// <summary>
		/// This item type reports that it supports editing and automatic document content copy;
		/// both overrides are the constant true.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		private static readonly SimplePropertyDefinition<bool> m_SupportsEditProperty = PropertyDefinitions.Override<bool>(ItemProperties.SupportsEditProperty, true);

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		private static readonly PropertyDefinitionBase<string> m_CopyPasteDocumentContentProperty = ItemProperties.CopyPasteDocumentContentProperty;

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		private static readonly SimplePropertyDefinition<bool> m_SupportsAutoDocumentContentCopyProperty = PropertyDefinitions.Override<bool>(ItemProperties.SupportsAutoDocumentContentCopyProperty, true);

		/// <summary>
		/// Defaults to GadgetStyleManager.DefaultStylesReference. Its metadata sets no read-only
		/// flag, so unlike the association properties it stays editable in the grid.
		/// </summary>
		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly PropertyDefinitionBase<ItemReference> GadgetStylesProperty = PropertyDefinitions.DefineSimple<ItemReference>("HmiGraphicTemplate.GadgetStyles", GadgetStyleManager.DefaultStylesReference, null, PropertyFlags.Storable | PropertyFlags.Clonable | PropertyFlags.Undoable | PropertyFlags.ExcludeFromUnattendedProjectComparison);

		[ItemDefinition]
		[Definition("hmi_graphic_template")]
		public static readonly SimplePropertyDefinition<double> HeaderHeightPctProperty = PropertyDefinitions.DefineSimple<double>("HmiGraphicTemplate.HeaderHeightPct", 0, x =>
		{
			// The literal default is 0, but this callback picks by template type: GIAEditor and
			// UserDialog get 0.1, a header a tenth of the page height, and every other type gets
			// 0.0, meaning no header.
			var templateType = TypeProperty.Get(x);
			if (templateType == HmiTemplateType.GIAEditor || templateType == HmiTemplateType.UserDialog)
				return 0.1;
			else
				return 0.0;
		}, PropertyFlags.Storable | PropertyFlags.Clonable | PropertyFlags.Undoable | PropertyFlags.ExcludeFromUnattendedProjectComparison);

		/// <summary>
		/// Returns the hardware page size of the item's HmiGraphicTemplate document, marked
		/// non-editable so that the PageWidth and PageHeight setters ignore writes against it. Any
		/// other object, item type or document falls back to a resolution built from the Default
		/// definition.
		/// </summary>
		private static GraphicEditorPageResolution GetDefaultPageResolution(object obj)
		{
			var item = obj as Item;
			// The TypeId check keeps GetDocument from being called for items of other types.
			if (item != null && item.TypeId == "hmi_graphic_template")
			{
				var template = item.GetDocument() as HmiGraphicTemplate;
				if (template != null)
					return new GraphicEditorPageResolution(template.HwCapsPageWidth, template.HwCapsPageHeight, false);
			}
			return new GraphicEditorPageResolution(GraphicEditorPageResolutionDefinition.Default);
		}

		#region Property metadata

		/// <summary>
		/// Places the HmiGraphicTemplate type's properties under one property grid heading and
		/// marks them editable in the grid.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_GroupPropertyMetadata = MetadataDefinition.Create(typeof(HmiGraphicTemplate),
			MetadataProperties.PropertyGridGroupName, GT._("HMI Graphic Template Properties"),
			MetadataProperties.EditableInPropertyGrid, true
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_UserGroupGuidPropertyMetadata = MetadataDefinition.Create(UserGroupGuidProperty,
			MetadataProperties.HideInPropertyGrid, true
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_CoonnectionProfileGuidPropertyMetadata = MetadataDefinition.Create(ConnectionProfileGuidProperty,
			MetadataProperties.HideInPropertyGrid, true
		);

		/// <summary>
		/// PropertyGridOrder values set row order: type 10, PLC 20, terminal 30, function block 40,
		/// program 50, user dataset 55, gadget styles 60, header 70. Type and all associations are
		/// read-only in the grid.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TypePropertyMetadata = MetadataDefinition.Create(TypeProperty,
			MetadataProperties.DisplayName, GT._("HMI template type"),
			MetadataProperties.PropertyGridOrder, 10,
			MetadataProperties.ReadOnlyInPropertyGrid, true
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AssociatedPlcMetadata = MetadataDefinition.Create(AssociatedPlcProperty,
			MetadataProperties.DisplayName, GT._("Associated PLC"),
			MetadataProperties.PropertyGridOrder, 20,
			MetadataProperties.ReadOnlyInPropertyGrid, true
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AssociatedTerminalMetadata = MetadataDefinition.Create(AssociatedTerminalProperty,
			MetadataProperties.DisplayName, GT._("Associated Terminal"),
			MetadataProperties.PropertyGridOrder, 30,
			MetadataProperties.ReadOnlyInPropertyGrid, true
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AssociatedFunctionBlockMetadata = MetadataDefinition.Create(AssociatedFunctionBlockProperty,
			MetadataProperties.DisplayName, GT._("Associated FunctionBlock"),
			MetadataProperties.PropertyGridOrder, 40,
			MetadataProperties.ReadOnlyInPropertyGrid, true
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_AssociatedProgramMetadata = MetadataDefinition.Create(AssociatedProgramProperty,
			MetadataProperties.DisplayName, GT._("Associated Program"),
			MetadataProperties.PropertyGridOrder, 50,
			MetadataProperties.ReadOnlyInPropertyGrid, true
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_GadgetStylesMetadata = MetadataDefinition.Create(GadgetStylesProperty,
			MetadataProperties.DisplayName, GT._("Gadget Styles"),
			MetadataProperties.PropertyGridOrder, 60
		);

		/// <summary>
		/// The label reads "Header Visible", but the underlying value is a double fraction of page
		/// height, not a bool.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_HeaderHeightPctMetadata = MetadataDefinition.Create(HeaderHeightPctProperty,
			MetadataProperties.DisplayName, GT._("Header Visible"),
			MetadataProperties.PropertyGridOrder, 70
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		internal static readonly MetadataDefinition s_AssociatedUserDatasetMetadata = MetadataDefinition.Create(AssociatedUserDatasetProperty,
			MetadataProperties.DisplayName, GT._("Associated User Dataset"),
			MetadataProperties.PropertyGridOrder, 55,
			MetadataProperties.ReadOnlyInPropertyGrid, true
		);

		/// <summary>
		/// Last-deploy platform key and device are both skipped and hidden, so they never appear in
		/// the property grid.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		internal static readonly MetadataDefinition s_LastDeployPlatformKeyMetadata = MetadataDefinition.Create(LastDeployPlatformKeyProperty,
			MetadataProperties.SkipInPropertyGrid, true,
			MetadataProperties.HideInPropertyGrid, true
		);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		internal static readonly MetadataDefinition s_LastDeployDevice = MetadataDefinition.Create(LastDeployDeviceProperty,
			MetadataProperties.SkipInPropertyGrid, true,
			MetadataProperties.HideInPropertyGrid, true
		);

		#endregion
	}
}
