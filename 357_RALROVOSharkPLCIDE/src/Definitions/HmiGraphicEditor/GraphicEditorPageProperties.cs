/*
 * Defines the stored and view-state properties of a graphic editor page, along with the
 * property-grid metadata that labels, orders, locks or hides each one. Each public field is a
 * typed property definition with a dotted string identifier, a default value and a set of flags.
 * Each private field pairs one target with alternating key and value entries; the target is either
 * the GraphicEditorPage type or a property definition. Several metadata entries target properties
 * from GraphicEditorPageBaseProperties, so base and page-specific properties share one numbering
 * of grid order. All fields are static initializers, which C# runs in textual order.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	public static class GraphicEditorPageProperties
	{
		/// <summary>
		/// The text is looked up through GT._ on every read. m_GraphicPageMetadata reads it only
		/// once, during type initialization, so the group name stored there is whatever GT._
		/// returned at that moment.
		/// </summary>
		public static string PagePropertiesCategory
		{
			get
			{
				return RALROVO.Core.Gettext.GT._("Page Properties");
			}
		}

		/// <summary>
		/// Grid size defaults to 10. This definition and the five after it all pass Serializable,
		/// Persistable, SupportsSaveRestore and Undoable. The three view fields further down pass
		/// none of these flags.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(GraphicEditorPage))]
		public static readonly PropertyDefinitionBase<int> GridSizeProperty = PropertyDefinitions.DefineSimple<int>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.GridSize", 10, (Func<object, int>)null, PropertyFlags.Serializable | PropertyFlags.Persistable | PropertyFlags.SupportsSaveRestore | PropertyFlags.Undoable);
		
		/// <summary>
		/// Background defaults to Colors.White when a page has stored no other value.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(GraphicEditorPage))]
		public static readonly PropertyDefinitionBase<Color> BackgroundProperty = PropertyDefinitions.DefineSimple<Color>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.Background", Colors.White, (Func<object, Color>)null, PropertyFlags.Serializable | PropertyFlags.Persistable | PropertyFlags.SupportsSaveRestore | PropertyFlags.Undoable);
		
		/// <summary>
		/// Built with the SimplePropertyDefinition constructor directly rather than
		/// PropertyDefinitions.DefineSimple, which means it passes two extra false arguments. The
		/// default is a null reference, so no image source is set.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(GraphicEditorPage))]
		public static readonly SimplePropertyDefinition<ItemReference> BackgroundImageSourceProperty = new SimplePropertyDefinition<ItemReference>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.BackgroundImageSource", (ItemReference)null, (Func<object, ItemReference>)null, false, false, PropertyFlags.Serializable | PropertyFlags.Persistable | PropertyFlags.SupportsSaveRestore | PropertyFlags.Undoable);
		
		/// <summary>
		/// Defaults to GadgetImageStretch.Stretch, with the same flags and constructor form as the
		/// image source above.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(GraphicEditorPage))]
		public static readonly SimplePropertyDefinition<GadgetImageStretch> BackgroundImageStretchProperty = new SimplePropertyDefinition<GadgetImageStretch>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.BackgroundImageStretch", GadgetImageStretch.Stretch, (Func<object, GadgetImageStretch>)null, false, false, PropertyFlags.Serializable | PropertyFlags.Persistable | PropertyFlags.SupportsSaveRestore | PropertyFlags.Undoable);
		
		/// <summary>
		/// Defaults to GadgetStyleManager.DefaultStylesReference rather than null, so a page that
		/// has stored nothing reads that reference.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(GraphicEditorPage))]
		public static readonly SimplePropertyDefinition<ItemReference> GadgetStylesProperty = PropertyDefinitions.DefineSimple<ItemReference>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.GadgetStyles", GadgetStyleManager.DefaultStylesReference, (Func<object, ItemReference>)null, PropertyFlags.Serializable | PropertyFlags.Persistable | PropertyFlags.SupportsSaveRestore | PropertyFlags.Undoable);
		
		/// <summary>
		/// Kept apart from GadgetStyles and defaults to false. Its metadata at the end of the class
		/// turns editing off and sets the hide flag, so the grid gives no way to change it.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(GraphicEditorPage))]
		public static readonly SimplePropertyDefinition<bool> IsGadgetStylesSetProperty = PropertyDefinitions.DefineSimple<bool>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.IsGadgetStylesSet", false, (Func<object, bool>)null, PropertyFlags.Serializable | PropertyFlags.Persistable | PropertyFlags.SupportsSaveRestore | PropertyFlags.Undoable);
		
		/// <summary>
		/// ZoomLevel and both offsets carry only PropertyFlags.DefaultView, without the save,
		/// restore, undo or serialization flags used above. Zoom starts at 1.0 and both offsets
		/// start at 0.0.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(GraphicEditorPage))]
		public static readonly SimplePropertyDefinition<double> ZoomLevel = PropertyDefinitions.DefineSimple<double>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.ZoomLevel", 1.0, (Func<object, double>)null, PropertyFlags.DefaultView);
		
		[ItemDefinition]
		[Definition(typeof(GraphicEditorPage))]
		public static readonly SimplePropertyDefinition<double> HorizontalOffset = PropertyDefinitions.DefineSimple<double>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.HorizontalOffset", 0.0, (Func<object, double>)null, PropertyFlags.DefaultView);
		
		[ItemDefinition]
		[Definition(typeof(GraphicEditorPage))]
		public static readonly SimplePropertyDefinition<double> VerticalOffset = PropertyDefinitions.DefineSimple<double>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GraphicEditorPageProperties.VerticalOffset", 0.0, (Func<object, double>)null, PropertyFlags.DefaultView);

		/// <summary>
		/// Targets the GraphicEditorPage type object itself, hence [Definition(typeof(Type))].
		/// Every field below targets a property definition and uses typeof(PropertyDefinitionBase)
		/// instead. The array is read as key, value pairs, so its length is twice the pair count;
		/// the four entries here set the group name and the editable flag.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition m_GraphicPageMetadata = MetadataDefinition.Create((object)typeof(GraphicEditorPage), new object[4]
		{
			MetadataProperties.PropertyGridGroupName,
			(object)GraphicEditorPageProperties.PagePropertiesCategory,
			MetadataProperties.EditableInPropertyGrid,
			(object)true
		});
		
		/// <summary>
		/// Grid order numbers across these entries are 10 here, then 20, 30, 40, 45, 47, 50, 60, 70
		/// and 80. The new entry's number decides where it falls relative to those values. Title,
		/// Width, Height, Visible and UserGroup come from GraphicEditorPageBaseProperties, not from
		/// this class.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_TitlePropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageBaseProperties.TitleProperty, new object[6]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("Title"),
			MetadataProperties.PropertyGridOrder,
			(object)10,
			MetadataProperties.EditableInPropertyGrid,
			(object)true
		});
		
		/// <summary>
		/// Width gets four pairs in eight entries: a display name, order 20, editable false and
		/// read-only true. Height below repeats the same two locking settings with order 30.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_WidthPropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageBaseProperties.WidthProperty, new object[8]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("Width"),
			MetadataProperties.PropertyGridOrder,
			(object)20,
			MetadataProperties.EditableInPropertyGrid,
			(object)false,
			MetadataProperties.ReadOnlyInPropertyGrid,
			(object)true
		});
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_HeightPropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageBaseProperties.HeightProperty, new object[8]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("Height"),
			MetadataProperties.PropertyGridOrder,
			(object)30,
			MetadataProperties.EditableInPropertyGrid,
			(object)false,
			MetadataProperties.ReadOnlyInPropertyGrid,
			(object)true
		});
		
		/// <summary>
		/// BackgroundProperty is already assigned when this line runs, because static initializers
		/// execute in textual order. Moving any metadata field above the property it targets would
		/// pass null to MetadataDefinition.Create.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_BackgroundPropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageProperties.BackgroundProperty, new object[6]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("Background"),
			MetadataProperties.PropertyGridOrder,
			(object)40,
			MetadataProperties.EditableInPropertyGrid,
			(object)true
		});
		
		/// <summary>
		/// The image source and stretch rows use orders 45 and 47, which places them between
		/// Background at 40 and grid size at 50.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_BackgroundImageSourcePropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageProperties.BackgroundImageSourceProperty, new object[6]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("Background Image Source"),
			MetadataProperties.PropertyGridOrder,
			(object)45,
			MetadataProperties.EditableInPropertyGrid,
			(object)true
		});
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_BackgroundImageStretchPropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageProperties.BackgroundImageStretchProperty, new object[6]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("Background Image Stretch"),
			MetadataProperties.PropertyGridOrder,
			(object)47,
			MetadataProperties.EditableInPropertyGrid,
			(object)true
		});
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_GridSizePropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageProperties.GridSizeProperty, new object[6]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("Grid size"),
			MetadataProperties.PropertyGridOrder,
			(object)50,
			MetadataProperties.EditableInPropertyGrid,
			(object)true
		});
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_VisiblePropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageBaseProperties.VisibleProperty, new object[6]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("Visible"),
			MetadataProperties.PropertyGridOrder,
			(object)60,
			MetadataProperties.EditableInPropertyGrid,
			(object)true
		});
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_UserGroupsPropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageBaseProperties.UserGroupProperty, new object[6]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("User group"),
			MetadataProperties.PropertyGridOrder,
			(object)70,
			MetadataProperties.EditableInPropertyGrid,
			(object)true
		});
		
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_GadgetStylesPropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageProperties.GadgetStylesProperty, new object[6]
		{
			MetadataProperties.DisplayName,
			(object)RALROVO.Core.Gettext.GT._("Gadget Styles"),
			MetadataProperties.PropertyGridOrder,
			(object)80,
			MetadataProperties.EditableInPropertyGrid,
			(object)true
		});
		
		/// <summary>
		/// This entry has only two pairs, with no display name and no order. Editing is set to
		/// false and the hide flag to true.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_IsGadgetStylesSetPropertyMetadata = MetadataDefinition.Create((object)GraphicEditorPageProperties.IsGadgetStylesSetProperty, new object[4]
		{
			MetadataProperties.EditableInPropertyGrid,
			(object)false,
			MetadataProperties.HideInPropertyGrid,
			(object)true
		});
	}
}
