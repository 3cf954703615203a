/*
 * Builds the property-grid metadata for the HMI graphic editor's gadgets once, in a static
 * constructor, and stores each result in a private static readonly field. Each field is tagged
 * with ItemDefinition and with a Definition attribute naming either Type or
 * PropertyDefinitionBase. Nothing in this class reads those fields after assigning them, so code
 * outside it can reach them only by reflection. The constructor first creates four one-segment
 * PropertyPath groups, then caption dictionaries for seven types, then one entry per gadget
 * property. A property entry either sets a display name, group path, sort order and editability,
 * or just hides the property. Every MetadataDefinition.Create call takes its target first and then
 * alternating metadata keys and values.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Collections.Generic;
using System.Windows;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.Core.Gettext;
using PropertyPath = RALROVO.ApplicationModel.Infrastructure.Document.PropertyPath;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	/// <summary>
	/// Has no instance members. Because it declares a static constructor, the runtime runs that
	/// constructor before the first access to any static field or the first instance creation, so
	/// none of the metadata objects exist before the class is first touched.
	/// </summary>
	public class GadgetPropertiesMetadata
	{
		/// <summary>
		/// Public group paths shared with other code. PropertyPath here is the infrastructure type
		/// chosen by the alias above, not System.Windows.PropertyPath. The constructor passes the
		/// same instance to every entry it places in a group, so all those entries share one path
		/// object.
		/// </summary>
		public static readonly PropertyPath Positioning;
		/// <summary>
		/// Visual group: colors, borders, orientation, image sources and transforms, track settings
		/// and the increase/decrease button images.
		/// </summary>
		public static readonly PropertyPath Visual;
		/// <summary>
		/// Text group: foreground, font, bold/italic, text alignments and automated spaces. The
		/// Text property itself is not placed here.
		/// </summary>
		public static readonly PropertyPath Text;
		/// <summary>
		/// HMI group: variable bindings, alarm variables, value ranges, link actions, state
		/// mappings, chart settings and rotation limits.
		/// </summary>
		public static readonly PropertyPath HMI;
		/// <summary>
		/// Type-targeted entry: the Definition(typeof(Type)) tag goes with the constructor building
		/// it from typeof(VerticalAlignment) rather than from a property object. It carries only a
		/// caption dictionary for the enum's values.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_VerticalAlignmentMeta;
		/// <summary>
		/// Same shape as the vertical entry above, built from System.Windows.HorizontalAlignment.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_HorizontalAlignmentMeta;
		/// <summary>
		/// Captions for the Flow type. m_FlowMetadata further down is a separate, property-targeted
		/// entry for GadgetProperties.FlowProperty.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_FlowMeta;
		/// <summary>
		/// Degree captions for the four ImageRotation members.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_ImageRotationMeta;
		/// <summary>
		/// Captions for the two LinkActionType members used in this file, Page and Url.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_LinkActionTypeMeta;
		/// <summary>
		/// Captions for the three ImageMirror members listed in the constructor.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_ImageMirrorMeta;
		/// <summary>
		/// Captions for the OpenUrlTarget members. The caption strings here are dotted keys passed
		/// through GT._, unlike the plain words used by the other dictionaries.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_OpenUrlTargetMeta;

		/// <summary>
		/// Fields tagged Definition(typeof(PropertyDefinitionBase)) are the ones the constructor
		/// builds from a property object, such as GadgetProperties.CanBeSelectedProperty, rather
		/// than from a Type.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_CanBeSelectedPropertyMetadata;
		/// <summary>
		/// Together with the next field, covers the minimum-size properties. Both stay out of the
		/// grid, while Width and Height remain visible.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_MinWidthPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_MinHeightPropertyMetadata;
		/// <summary>
		/// Tooltip and Gadget Styles are the only visible property entries that get no
		/// PropertyGridGroupPath.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TooltipMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_GadgetStylesPropertyMetadata;
		/// <summary>
		/// Tagged Type even though it sits among the property entries, because the constructor
		/// builds it from typeof(GadgetBase). It assigns a group name to that type as a whole.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_GadgetBaseGroupPropertyMetadata;
		/// <summary>
		/// Also type-targeted, built from typeof(GraphicGadgetMirror), with the same group caption
		/// as GadgetBase.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_GadgetMirrorGroupPropertyMetadata;
		/// <summary>
		/// First of the entries placed in the public Positioning path. The fields from here through
		/// the pop-up height all use it.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_AutoUpdateSizePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_WidthPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_HeightPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TopPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_LeftPropertyMetadata;
		/// <summary>
		/// Z-Index is the one property entry whose editability flags are reversed relative to its
		/// neighbours.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ZIndexPropertyMetadata;
		/// <summary>
		/// Pop-up sizes stay in Positioning and come after Z-Index in order.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_PopupWidthPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_PopupHeightPropertyMetadata;
		/// <summary>
		/// First of the entries placed in the Visual path. This block runs through the corner
		/// radius.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_BackgroundPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_BorderColorPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_BorderThicknessPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_IndicatorColorPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SeparatorThicknessMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_OrientationMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_OptionsBackgroundColorPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_CornerRadiusPropertyMetadata;
		/// <summary>
		/// First of the entries placed in the Text path. This block runs through the
		/// automated-spaces entry.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ForegroundPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FontSizePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FontFamilyPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_BoldTextPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ItalicTextPropertyMetadata;
		/// <summary>
		/// Despite the field name, this entry is built from the general VerticalAlignmentProperty.
		/// The image alignment properties have their own hidden entries below.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TextVerticalAlignmentPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TextHorizontalAlignmentPropertyMetadata;
		/// <summary>
		/// Carries the only Hint in the Text group.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_AutomatedSpacesMetadata;
		/// <summary>
		/// Image alignment entries are hidden, so only the text alignments are listed.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ImageVerticalAlignmentPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ImageHorizontalAlignmentPropertyMetadata;
		/// <summary>
		/// Image entries go back to the Visual path, with orders above the basic Visual block.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SourcePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_StretchPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SourceRotationMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SourceMirrorMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FlowMetadata;
		/// <summary>
		/// Track settings continue the Visual path after Flow.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TrackColorMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TrackThicknessMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ShowTicksMetadata;
		/// <summary>
		/// First of the entries placed in the HMI path.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_VariablePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_UseTargetDeviceRTCPropertyMetadata;
		/// <summary>
		/// Hidden, although the RTC flag just above it is shown.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TimeZonePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TextPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_FormatPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_UnitPropertyMetadata;
		/// <summary>
		/// The three alarm variable entries give no editability keys.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_AcknowledgeVariableMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ResetVariableMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_AlarmStatusVariableMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ConfirmAlarmAcknowledgePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ConfirmAlarmResetPropertyMetadata;
		/// <summary>
		/// Increase and decrease button images belong to Visual, not HMI, even though their fields
		/// sit among the HMI ones.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_DecreaseButtonSourcePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_DecreaseButtonStretchPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_IncreaseButtonSourcePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_IncreaseButtonStretchPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_StaticImageSourcePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_AnimatedImageSourcePropertyMetadata;
		/// <summary>
		/// The only Visual entry carrying a Hint.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_AnimatedOverStaticPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_InteractiveValuePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ValueVisiblePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ButtonWidthPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SnapToTicksMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_MinValuePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_MaxValuePropertyMetadata;
		/// <summary>
		/// Built from GadgetProperties.StepValueProperty.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_StepValePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_LinkActionTypeMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_PageIdPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_UrlMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_UrlTargetMetadata;
		/// <summary>
		/// The four states-mapping fields that follow share one caption and one order value.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_StatesMappingPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_AlarmStatesMappingPropertyMetadata;
		/// <summary>
		/// Hidden, unlike the mapping entries around it.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_AlarmPointStatePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_IntTpgStatesMappingPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_BoolTpgStatesMappingPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TemplatePropertyMetadata;
		/// <summary>
		/// Chart settings occupy a consecutive order block in HMI.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ChartTypePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SampleRatePropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_DurationPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ChartLegendPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ChartMappingsPropertyMetadata;
		/// <summary>
		/// Rotation limits plus the Reversed flag close the HMI block.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_MinRotationPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_MaxRotationPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ReversedPropertyMetadata;
		/// <summary>
		/// The parent group id, error and warning entries are all hidden.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ParentGroupIdPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_HasErrorPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_HasWarningPropertyMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ErrorIdPropertyMetadata;
		/// <summary>
		/// The only property entry whose property object comes from GadgetMirroringProperties
		/// instead of GadgetProperties.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_NonPersistentChildPropertyHoldersPropertyMetadata;
		/// <summary>
		/// The four Tpg link entries set a display name and nothing else.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TpgExceptionsLinkMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TpgValueLinkMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TpgOutputLinkMetadata;
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TpgDefaultValueLinkMetadata;

		/// <summary>
		/// Statement order matters where a later call reads a field set earlier. The four
		/// PropertyPath groups come first because the property entries pass them as
		/// PropertyGridGroupPath values, and a group field not yet assigned would still be null at
		/// that point. If any call here throws, type initialization fails, and later use of the
		/// class raises TypeInitializationException.
		/// </summary>
		static GadgetPropertiesMetadata()
		{
			// Each group is a new PropertyPath filled by a collection initializer with one
			// segment, the string GT._ returns for the caption. For example, Positioning holds
			// exactly one segment.
			Positioning = new PropertyPath() { GT._("Positioning") };
			Visual = new PropertyPath() { GT._("Visual") };
			Text = new PropertyPath() { GT._("Text") };
			HMI = new PropertyPath() { GT._("HMI") };

			// Keys are boxed enum values in a Dictionary<object, string>. Boxed enums compare by
			// value, so any boxed VerticalAlignment.Top equals the key here. The initializer calls
			// Add, so a repeated key would throw ArgumentException during type initialization. All
			// four VerticalAlignment members are covered.
			m_VerticalAlignmentMeta = MetadataDefinition.Create(typeof(VerticalAlignment),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() {
					{ VerticalAlignment.Bottom, GT._("Bottom") },
					{ VerticalAlignment.Center, GT._("Center") },
					{ VerticalAlignment.Stretch, GT._("Stretch") },
					{ VerticalAlignment.Top, GT._("Top") } });


			// Same pattern under MetadataBaseProperties.LocalizationDictionary. All four
			// HorizontalAlignment members (Left, Center, Right, Stretch) get a caption.
			m_HorizontalAlignmentMeta = MetadataDefinition.Create(typeof(HorizontalAlignment),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() {
					{ HorizontalAlignment.Center, GT._("Center") },
					{ HorizontalAlignment.Left, GT._("Left") },
					{ HorizontalAlignment.Stretch, GT._("Stretch") },
					{ HorizontalAlignment.Right, GT._("Right") } });

			// Flow captions spell the direction with an ASCII arrow, so Flow.BottomToTop maps to
			// whatever GT._ returns for "Bottom -> Top".
			m_FlowMeta = MetadataDefinition.Create(typeof(Flow),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() {
					{ Flow.LeftToRight, GT._("Left -> Right") },
					{ Flow.RightToLeft, GT._("Right -> Left") },
					{ Flow.TopToBottom, GT._("Top -> Bottom") },
					{ Flow.BottomToTop, GT._("Bottom -> Top") } });

			// Rotation captions are degree strings, so ImageRotation.Degrees90 maps to the result
			// of GT._ for "90°". Four values are listed, in 90-degree steps.
			m_ImageRotationMeta = MetadataDefinition.Create(typeof(ImageRotation),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() {
					{ ImageRotation.Degrees0, GT._("0°") },
					{ ImageRotation.Degrees90, GT._("90°") },
					{ ImageRotation.Degrees180, GT._("180°") },
					{ ImageRotation.Degrees270, GT._("270°") } });

			// Only Page and Url are captioned. The Link Action, Page ID, Url and Target property
			// entries further down sit together in the HMI group at orders 300 to 306.
			m_LinkActionTypeMeta = MetadataDefinition.Create(typeof(LinkActionType),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() {
					{ LinkActionType.Page, GT._("Page") },
					{ LinkActionType.Url, GT._("Url") } });

				// Three captions: None, Vertical and Horizontal. A duplicate key would fail type
				// initialization, as in the other dictionaries.
				m_ImageMirrorMeta = MetadataDefinition.Create(typeof(ImageMirror),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() {
					{ ImageMirror.None, GT._("None") },
					{ ImageMirror.Vertical, GT._("Vertical") },
					{ ImageMirror.Horizontal, GT._("Horizontal") } });

			// The enum members carry leading underscores (_blank, _parent, _self, _top). Their
			// captions are dotted keys, not display words, passed to GT._ like every other
			// caption.
			m_OpenUrlTargetMeta = MetadataDefinition.Create(typeof(OpenUrlTarget),
				MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>() {
					{ OpenUrlTarget._blank, GT._("OpenUrlTarget.Blank") },
					{ OpenUrlTarget._parent, GT._("OpenUrlTarget.Parent") },
					{ OpenUrlTarget._self, GT._("OpenUrlTarget.Self") },
					{ OpenUrlTarget._top, GT._("OpenUrlTarget.Top") } });

			// Hidden entries set only HideInPropertyGrid to true. They give no display name, group
			// or order, since nothing else is configured for them.
			m_CanBeSelectedPropertyMetadata = MetadataDefinition.Create(GadgetProperties.CanBeSelectedProperty,
				MetadataProperties.HideInPropertyGrid, true);

			// MinWidth and MinHeight are hidden the same way, while Width and Height below stay
			// visible in Positioning.
			m_MinWidthPropertyMetadata = MetadataDefinition.Create(GadgetProperties.MinWidthProperty,
				MetadataProperties.HideInPropertyGrid, true);

			m_MinHeightPropertyMetadata = MetadataDefinition.Create(GadgetProperties.MinHeightProperty,
				MetadataProperties.HideInPropertyGrid, true);

			// Gets no PropertyGridGroupPath, so only its order, 190, places it. Image Source in
			// the Visual group reuses that same number.
			m_TooltipMetadata = MetadataDefinition.Create(GadgetProperties.TooltipProperty,
				   MetadataProperties.DisplayName, GT._("Tooltip"),
				   MetadataProperties.PropertyGridOrder, 190,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Order 200, ten after Tooltip. Image Stretch in Visual also uses 200.
			m_GadgetStylesPropertyMetadata = MetadataDefinition.Create(GadgetProperties.GadgetStylesProperty,
				MetadataProperties.DisplayName, GT._("Gadget Styles"),
				MetadataProperties.PropertyGridOrder, 200,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Sets PropertyGridGroupName as a plain caption string for typeof(GadgetBase), unlike
			// the property entries, which pass a PropertyPath under PropertyGridGroupPath.
			m_GadgetBaseGroupPropertyMetadata = MetadataDefinition.Create(typeof(GadgetBase),
				MetadataProperties.PropertyGridGroupName, GT._("Gadget Properties"),
				MetadataProperties.EditableInPropertyGrid, true);

			// Same group caption as GadgetBase, but both EditableInPropertyGrid and
			// ReadOnlyInPropertyGrid are true. No other call in this constructor uses that
			// combination.
			m_GadgetMirrorGroupPropertyMetadata = MetadataDefinition.Create(typeof(GraphicGadgetMirror),
				MetadataProperties.PropertyGridGroupName, GT._("Gadget Properties"),
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, true);

			// Positioning orders run 28, 29, 30, 40, 50, 60, 65 and 67, so Auto Update Size has
			// the lowest number in the group. Size entries have lower numbers than position
			// entries.
			m_AutoUpdateSizePropertyMetadata = MetadataDefinition.Create(GadgetProperties.AutoUpdateSizeProperty,
				MetadataProperties.DisplayName, GT._("Auto Update Size"),
				MetadataProperties.PropertyGridGroupPath, Positioning,
				MetadataProperties.PropertyGridOrder, 28,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Width at 29 and Height at 30 are adjacent. Top and Left follow at 40 and 50.
			m_WidthPropertyMetadata = MetadataDefinition.Create(GadgetProperties.WidthProperty,
				MetadataProperties.DisplayName, GT._("Width"),
				MetadataProperties.PropertyGridGroupPath, Positioning,
				MetadataProperties.PropertyGridOrder, 29,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_HeightPropertyMetadata = MetadataDefinition.Create(GadgetProperties.HeightProperty,
				  MetadataProperties.DisplayName, GT._("Height"),
				  MetadataProperties.PropertyGridGroupPath, Positioning,
				  MetadataProperties.PropertyGridOrder, 30,
				  MetadataProperties.EditableInPropertyGrid, true,
				  MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_TopPropertyMetadata = MetadataDefinition.Create(GadgetProperties.TopProperty,
				   MetadataProperties.DisplayName, GT._("Top"),
				   MetadataProperties.PropertyGridGroupPath, Positioning,
				   MetadataProperties.PropertyGridOrder, 40,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_LeftPropertyMetadata = MetadataDefinition.Create(GadgetProperties.LeftProperty,
				   MetadataProperties.DisplayName, GT._("Left"),
				   MetadataProperties.PropertyGridGroupPath, Positioning,
				   MetadataProperties.PropertyGridOrder, 50,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Z-Index is the only property entry with EditableInPropertyGrid false and
			// ReadOnlyInPropertyGrid true. Its neighbours all pass true and false.
			m_ZIndexPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ZIndexProperty,
				   MetadataProperties.DisplayName, GT._("Z-Index"),
				   MetadataProperties.PropertyGridGroupPath, Positioning,
				   MetadataProperties.PropertyGridOrder, 60,
				   MetadataProperties.EditableInPropertyGrid, false,
				   MetadataProperties.ReadOnlyInPropertyGrid, true);

			// Pop-up Width at 65 and Pop-up Height at 67 come after Z-Index at 60, still in
			// Positioning.
			m_PopupWidthPropertyMetadata = MetadataDefinition.Create(GadgetProperties.PopupWidthProperty,
				   MetadataProperties.DisplayName, GT._("Pop-up Width"),
				   MetadataProperties.PropertyGridGroupPath, Positioning,
				   MetadataProperties.PropertyGridOrder, 65,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_PopupHeightPropertyMetadata = MetadataDefinition.Create(GadgetProperties.PopupHeightProperty,
					MetadataProperties.DisplayName, GT._("Pop-up Height"),
					MetadataProperties.PropertyGridGroupPath, Positioning,
					MetadataProperties.PropertyGridOrder, 67,
					MetadataProperties.EditableInPropertyGrid, true,
					MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Visual orders are not unique. Border Color and Border Thickness both use 71, and
			// Indicator Color and Separator Thickness both use 72.
			m_BackgroundPropertyMetadata = MetadataDefinition.Create(GadgetProperties.BackgroundProperty,
				   MetadataProperties.DisplayName, GT._("Background"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 70,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_BorderColorPropertyMetadata = MetadataDefinition.Create(GadgetProperties.BorderColorProperty,
				   MetadataProperties.DisplayName, GT._("Border Color"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 71,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_BorderThicknessPropertyMetadata = MetadataDefinition.Create(GadgetProperties.BorderThicknessProperty,
				   MetadataProperties.DisplayName, GT._("Border Thickness"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 71,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_IndicatorColorPropertyMetadata = MetadataDefinition.Create(GadgetProperties.IndicatorColorProperty,
				   MetadataProperties.DisplayName, GT._("Indicator Color"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 72,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_SeparatorThicknessMetadata = MetadataDefinition.Create(GadgetProperties.SeparatorThicknessProperty,
				   MetadataProperties.DisplayName, GT._("Separator Thickness"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 72,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Orientation at 73 and Options Background at 75 fill the gap before Corner radius.
			m_OrientationMetadata = MetadataDefinition.Create(GadgetProperties.OrientationProperty,
				   MetadataProperties.DisplayName, GT._("Orientation"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 73,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_OptionsBackgroundColorPropertyMetadata = MetadataDefinition.Create(GadgetProperties.OptionsBackgroundColorProperty,
				   MetadataProperties.DisplayName, GT._("Options Background"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 75,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Corner radius at 80 is the highest order in this first Visual block. The image,
			// track and button entries resume the same group from 190 upward.
			m_CornerRadiusPropertyMetadata = MetadataDefinition.Create(GadgetProperties.CornerRadiusProperty,
				   MetadataProperties.DisplayName, GT._("Corner radius"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 80,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Text group orders: Foreground 100, Font Size 105, Font 110, Bold 130, Italic 140,
			// the two alignments 160 and 180, and Automated Spaces 185.
			m_ForegroundPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ForegroundProperty,
				   MetadataProperties.DisplayName, GT._("Foreground"),
				   MetadataProperties.PropertyGridGroupPath, Text,
				   MetadataProperties.PropertyGridOrder, 100,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_FontSizePropertyMetadata = MetadataDefinition.Create(GadgetProperties.FontSizeProperty,
				   MetadataProperties.DisplayName, GT._("Font Size"),
				   MetadataProperties.PropertyGridGroupPath, Text,
				   MetadataProperties.PropertyGridOrder, 105,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_FontFamilyPropertyMetadata = MetadataDefinition.Create(GadgetProperties.FontFamilyProperty,
				   MetadataProperties.DisplayName, GT._("Font"),
				   MetadataProperties.PropertyGridGroupPath, Text,
				   MetadataProperties.PropertyGridOrder, 110,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_BoldTextPropertyMetadata = MetadataDefinition.Create(GadgetProperties.BoldTextProperty,
				   MetadataProperties.DisplayName, GT._("Bold"),
				   MetadataProperties.PropertyGridGroupPath, Text,
				   MetadataProperties.PropertyGridOrder, 130,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_ItalicTextPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ItalicTextProperty,
				   MetadataProperties.DisplayName, GT._("Italic"),
				   MetadataProperties.PropertyGridGroupPath, Text,
				   MetadataProperties.PropertyGridOrder, 140,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Built from the general GadgetProperties.VerticalAlignmentProperty, but captioned
			// Text Vertical Alignment and placed in Text. The separate image alignment properties
			// are hidden further down.
			m_TextVerticalAlignmentPropertyMetadata = MetadataDefinition.Create(GadgetProperties.VerticalAlignmentProperty,
				   MetadataProperties.DisplayName, GT._("Text Vertical Alignment"),
				   MetadataProperties.PropertyGridGroupPath, Text,
				   MetadataProperties.PropertyGridOrder, 160,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Horizontal counterpart, built from GadgetProperties.HorizontalAlignmentProperty at
			// order 180.
			m_TextHorizontalAlignmentPropertyMetadata = MetadataDefinition.Create(GadgetProperties.HorizontalAlignmentProperty,
				   MetadataProperties.DisplayName, GT._("Text Horizontal Alignment"),
				   MetadataProperties.PropertyGridGroupPath, Text,
				   MetadataProperties.PropertyGridOrder, 180,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// The only Text entry with a Hint key. The hint sentence goes through GT._ like the
			// display names.
			m_AutomatedSpacesMetadata = MetadataDefinition.Create(GadgetProperties.AutomatedSpacesProperty,
				   MetadataProperties.DisplayName, GT._("Automated Spaces"),
				   MetadataProperties.PropertyGridGroupPath, Text,
				   MetadataProperties.PropertyGridOrder, 185,
				   MetadataProperties.Hint, GT._("Adds spaces between Text and other text properties (FormattingString, Unit, ...)"),
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Both image alignment properties are hidden, so the grid lists only the text
			// alignments.
			m_ImageVerticalAlignmentPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ImageVerticalAlignmentProperty,
				   MetadataProperties.HideInPropertyGrid, true);

			m_ImageHorizontalAlignmentPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ImageHorizontalAlignmentProperty,
				   MetadataProperties.HideInPropertyGrid, true);

			// Image entries rejoin Visual at 190 (Source), 200 (Stretch), 205 (Rotation) and 210
			// (Mirror).
			m_SourcePropertyMetadata = MetadataDefinition.Create(GadgetProperties.SourceProperty,
				   MetadataProperties.DisplayName, GT._("Image Source"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 190,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_StretchPropertyMetadata = MetadataDefinition.Create(GadgetProperties.StretchProperty,
				   MetadataProperties.DisplayName, GT._("Image Stretch"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 200,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_SourceRotationMetadata = MetadataDefinition.Create(GadgetProperties.SourceRotationProperty,
				   MetadataProperties.DisplayName, GT._("Image Rotation"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 205,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_SourceMirrorMetadata = MetadataDefinition.Create(GadgetProperties.SourceMirrorProperty,
				   MetadataProperties.DisplayName, GT._("Image Mirror"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 210,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Flow shares order 210 with Image Mirror in the same Visual group.
			m_FlowMetadata = MetadataDefinition.Create(GadgetProperties.FlowProperty,
				   MetadataProperties.DisplayName, GT._("Flow"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 210,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Track entries continue Visual at 215, 220 and 225 (Track Color, Track Thickness,
			// Show Ticks).
			m_TrackColorMetadata = MetadataDefinition.Create(GadgetProperties.TrackColorProperty,
				   MetadataProperties.DisplayName, GT._("Track Color"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 215,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_TrackThicknessMetadata = MetadataDefinition.Create(GadgetProperties.TrackThicknessProperty,
				   MetadataProperties.DisplayName, GT._("Track Thickness"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 220,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_ShowTicksMetadata = MetadataDefinition.Create(GadgetProperties.ShowTicksProperty,
				   MetadataProperties.DisplayName, GT._("Show Ticks"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 225,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// HMI orders start at 210, the same number Image Mirror and Flow use. The two sets of
			// entries pass different group path objects.
			m_VariablePropertyMetadata = MetadataDefinition.Create(GadgetProperties.VariableProperty,
				   MetadataProperties.DisplayName, GT._("Variable"),
				   MetadataProperties.PropertyGridGroupPath, HMI,
				   MetadataProperties.PropertyGridOrder, 210,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Use Target Device RTC sits at 215 in HMI, between Variable and Text.
			m_UseTargetDeviceRTCPropertyMetadata = MetadataDefinition.Create(GadgetProperties.UseTargetDeviceRTCProperty,
				 MetadataProperties.DisplayName, GT._("Use Target Device RTC"),
				 MetadataProperties.PropertyGridGroupPath, HMI,
				 MetadataProperties.PropertyGridOrder, 215,
				 MetadataProperties.EditableInPropertyGrid, true,
				 MetadataProperties.ReadOnlyInPropertyGrid, false);

			// The time zone entry is hidden even though the RTC flag above it is listed.
			m_TimeZonePropertyMetadata = MetadataDefinition.Create(GadgetProperties.TimeZoneProperty,
				 MetadataProperties.HideInPropertyGrid, true);

			// The Text property goes to the HMI group at 220, not to the Text group path declared
			// at the top.
			m_TextPropertyMetadata = MetadataDefinition.Create(GadgetProperties.TextProperty,
				   MetadataProperties.DisplayName, GT._("Text"),
				   MetadataProperties.PropertyGridGroupPath, HMI,
				   MetadataProperties.PropertyGridOrder, 220,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Format at 230 and Unit at 235 follow Text.
			m_FormatPropertyMetadata = MetadataDefinition.Create(GadgetProperties.FormatProperty,
				   MetadataProperties.DisplayName, GT._("Format"),
				   MetadataProperties.PropertyGridGroupPath, HMI,
				   MetadataProperties.PropertyGridOrder, 230,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_UnitPropertyMetadata = MetadataDefinition.Create(GadgetProperties.UnitProperty,
				   MetadataProperties.DisplayName, GT._("Unit"),
				   MetadataProperties.PropertyGridGroupPath, HMI,
				   MetadataProperties.PropertyGridOrder, 235,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// The three alarm variable entries set no EditableInPropertyGrid or
			// ReadOnlyInPropertyGrid pair. Those flags are left to whatever MetadataDefinition
			// does when a key is absent.
			m_AcknowledgeVariableMetadata = MetadataDefinition.Create(GadgetProperties.AcknowledgeVariableProperty,
				   MetadataProperties.DisplayName, GT._("AcknowledgeVariable"),
				   MetadataProperties.PropertyGridGroupPath, HMI,
				   MetadataProperties.PropertyGridOrder, 240);

			m_ResetVariableMetadata = MetadataDefinition.Create(GadgetProperties.ResetVariableProperty,
				   MetadataProperties.DisplayName, GT._("ResetVariable"),
				   MetadataProperties.PropertyGridGroupPath, HMI,
				   MetadataProperties.PropertyGridOrder, 250);

			// AlarmStatus Variable and the acknowledge confirmation below both use 260. Confirm
			// Alarm Reset then jumps to 280.
			m_AlarmStatusVariableMetadata = MetadataDefinition.Create(GadgetProperties.AlarmStatusVariableProperty,
				   MetadataProperties.DisplayName, GT._("AlarmStatus Variable"),
				   MetadataProperties.PropertyGridGroupPath, HMI,
				   MetadataProperties.PropertyGridOrder, 260);

			// Like the alarm variables, it gives only a display name, group and order.
			m_ConfirmAlarmAcknowledgePropertyMetadata = MetadataDefinition.Create(GadgetProperties.ConfirmAlarmAcknowledgeProperty,
				   MetadataProperties.DisplayName, GT._("Confirm Alarm Acknowledge Message"),
				   MetadataProperties.PropertyGridGroupPath, HMI,
				   MetadataProperties.PropertyGridOrder, 260);

			m_ConfirmAlarmResetPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ConfirmAlarmResetProperty,
				   MetadataProperties.DisplayName, GT._("Confirm Alarm Reset Message"),
				   MetadataProperties.PropertyGridGroupPath, HMI,
				   MetadataProperties.PropertyGridOrder, 280);

			// Button image entries use Visual orders 240, 245, 250 and 255. That places them after
			// the track entries (215 to 225) and before the static and animated images (260 to
			// 270).
			m_DecreaseButtonSourcePropertyMetadata = MetadataDefinition.Create(GadgetProperties.DecreaseButtonSourceProperty,
					MetadataProperties.DisplayName, GT._("Decrease Button Image Source"),
					MetadataProperties.PropertyGridGroupPath, Visual,
					MetadataProperties.PropertyGridOrder, 240,
					MetadataProperties.EditableInPropertyGrid, true,
					MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_DecreaseButtonStretchPropertyMetadata = MetadataDefinition.Create(GadgetProperties.DecreaseButtonStretchProperty,
					MetadataProperties.DisplayName, GT._("Decrease Button Image Stretch"),
					MetadataProperties.PropertyGridGroupPath, Visual,
					MetadataProperties.PropertyGridOrder, 245,
					MetadataProperties.EditableInPropertyGrid, true,
					MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_IncreaseButtonSourcePropertyMetadata = MetadataDefinition.Create(GadgetProperties.IncreaseButtonSourceProperty,
					MetadataProperties.DisplayName, GT._("Increase Button Image Source"),
					MetadataProperties.PropertyGridGroupPath, Visual,
					MetadataProperties.PropertyGridOrder, 250,
					MetadataProperties.EditableInPropertyGrid, true,
					MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_IncreaseButtonStretchPropertyMetadata = MetadataDefinition.Create(GadgetProperties.IncreaseButtonStretchProperty,
					MetadataProperties.DisplayName, GT._("Increase Button Image Stretch"),
					MetadataProperties.PropertyGridGroupPath, Visual,
					MetadataProperties.PropertyGridOrder, 255,
					MetadataProperties.EditableInPropertyGrid, true,
					MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Static Image Source at 260 and Animated Image Source at 265, followed by the
			// stacking flag at 270.
			m_StaticImageSourcePropertyMetadata = MetadataDefinition.Create(GadgetProperties.StaticImageSourceProperty,
				  MetadataProperties.DisplayName, GT._("Static Image Source"),
				  MetadataProperties.PropertyGridGroupPath, Visual,
				  MetadataProperties.PropertyGridOrder, 260,
				  MetadataProperties.EditableInPropertyGrid, true,
				  MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_AnimatedImageSourcePropertyMetadata = MetadataDefinition.Create(GadgetProperties.AnimatedImageSourceProperty,
				 MetadataProperties.DisplayName, GT._("Animated Image Source"),
				 MetadataProperties.PropertyGridGroupPath, Visual,
				 MetadataProperties.PropertyGridOrder, 265,
				 MetadataProperties.EditableInPropertyGrid, true,
				 MetadataProperties.ReadOnlyInPropertyGrid, false);

			// The Hint key comes before the group path here. Argument order differs from the other
			// calls; what keeps the pairs aligned is that each key is immediately followed by its
			// value.
			m_AnimatedOverStaticPropertyMetadata = MetadataDefinition.Create(GadgetProperties.AnimatedOverStaticProperty,
				   MetadataProperties.DisplayName, GT._("Animated over Static"),
				MetadataProperties.Hint, GT._("If checked, the animated image will be placed above the static image"),
				   MetadataProperties.PropertyGridGroupPath, Visual,
				   MetadataProperties.PropertyGridOrder, 270,
				   MetadataProperties.EditableInPropertyGrid, true,
				   MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Interactive Value 255, Value Visible 260, Button Width 265 and Snap To Ticks 266 sit
			// in HMI before the value range.
			m_InteractiveValuePropertyMetadata = MetadataDefinition.Create(GadgetProperties.InteractiveValueProperty,
				MetadataProperties.DisplayName, GT._("Interactive Value"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 255,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_ValueVisiblePropertyMetadata = MetadataDefinition.Create(GadgetProperties.ValueVisibleProperty,
				MetadataProperties.DisplayName, GT._("Value Visible"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 260,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_ButtonWidthPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ButtonWidthProperty,
				MetadataProperties.DisplayName, GT._("Button Width"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 265,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_SnapToTicksMetadata = MetadataDefinition.Create(GadgetProperties.SnapToTicksProperty,
				MetadataProperties.DisplayName, GT._("Snap To Ticks"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 266,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// The value range entries use Min 270, Max 280 and Step 290, in steps of ten.
			m_MinValuePropertyMetadata = MetadataDefinition.Create(GadgetProperties.MinValueProperty,
				MetadataProperties.DisplayName, GT._("Min Value"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 270,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_MaxValuePropertyMetadata = MetadataDefinition.Create(GadgetProperties.MaxValueProperty,
				MetadataProperties.DisplayName, GT._("Max Value"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 280,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_StepValePropertyMetadata = MetadataDefinition.Create(GadgetProperties.StepValueProperty,
				MetadataProperties.DisplayName, GT._("Step Value"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 290,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Link Action at 300 is followed by Page ID and Url, both at 305, and Target at 306.
			m_LinkActionTypeMetadata = MetadataDefinition.Create(GadgetProperties.LinkActionTypeProperty,
				MetadataProperties.DisplayName, GT._("Link Action"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 300,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_PageIdPropertyMetadata = MetadataDefinition.Create(GadgetProperties.PageIdProperty,
				MetadataProperties.DisplayName, GT._("Page ID"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 305,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_UrlMetadata = MetadataDefinition.Create(GadgetProperties.UrlProperty,
				MetadataProperties.DisplayName, GT._("Url"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 305,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_UrlTargetMetadata = MetadataDefinition.Create(GadgetProperties.UrlTargetProperty,
				MetadataProperties.DisplayName, GT._("Target"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 306,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Four state-mapping entries, for StatesMapping, AlarmStatesMapping,
			// IntTpgStatesMapping and BoolTpgStatesMapping. All use the caption States Mapping and
			// order 310 in HMI.
			m_StatesMappingPropertyMetadata = MetadataDefinition.Create(GadgetProperties.StatesMappingProperty,
				MetadataProperties.DisplayName, GT._("States Mapping"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 310,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_AlarmStatesMappingPropertyMetadata = MetadataDefinition.Create(GadgetProperties.AlarmStatesMappingProperty,
				MetadataProperties.DisplayName, GT._("States Mapping"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 310,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// The alarm point state variable is hidden, unlike the alarm mapping entry just above
			// it.
			m_AlarmPointStatePropertyMetadata = MetadataDefinition.Create(GadgetProperties.AlarmPointStateVariableProperty,
				MetadataProperties.HideInPropertyGrid, true);

			m_IntTpgStatesMappingPropertyMetadata = MetadataDefinition.Create(GadgetProperties.IntTpgStatesMappingProperty,
				MetadataProperties.DisplayName, GT._("States Mapping"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 310,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_BoolTpgStatesMappingPropertyMetadata = MetadataDefinition.Create(GadgetProperties.BoolTpgStatesMappingProperty,
				MetadataProperties.DisplayName, GT._("States Mapping"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 310,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Template at 320 follows the state mappings.
			m_TemplatePropertyMetadata = MetadataDefinition.Create(GadgetProperties.TemplateProperty,
				MetadataProperties.DisplayName, GT._("Template"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 320,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Chart entries run 330 to 370: Type, Sample Rate, Duration, Legend and Chart
			// Mappings, in steps of ten.
			m_ChartTypePropertyMetadata = MetadataDefinition.Create(GadgetProperties.ChartTypeProperty,
				MetadataProperties.DisplayName, GT._("Type"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 330,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_SampleRatePropertyMetadata = MetadataDefinition.Create(GadgetProperties.SampleRateProperty,
				MetadataProperties.DisplayName, GT._("Sample Rate"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 340,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_DurationPropertyMetadata = MetadataDefinition.Create(GadgetProperties.DurationProperty,
				MetadataProperties.DisplayName, GT._("Duration"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 350,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_ChartLegendPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ChartLegendProperty,
				MetadataProperties.DisplayName, GT._("Legend"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 360,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_ChartMappingsPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ChartMappingsProperty,
				MetadataProperties.DisplayName, GT._("Chart Mappings"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 370,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// Min Rotation 380 and Max Rotation 390, with Reversed at 400 as the highest order in
			// HMI.
			m_MinRotationPropertyMetadata = MetadataDefinition.Create(GadgetProperties.MinRotationProperty,
				MetadataProperties.DisplayName, GT._("Min Rotation"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 380,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			m_MaxRotationPropertyMetadata = MetadataDefinition.Create(GadgetProperties.MaxRotationProperty,
				MetadataProperties.DisplayName, GT._("Max Rotation"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 390,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// The two literals joined with + form one constant string, so GT._ receives the whole
			// hint sentence in a single call.
			m_ReversedPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ReversedProperty,
				MetadataProperties.DisplayName, GT._("Reversed"),
				MetadataProperties.Hint, GT._("If checked, the direction of rotation will be reversed (as the value moves towards Max Value, " +
				"the rotation will move towards Min Rotation"),
				MetadataProperties.PropertyGridGroupPath, HMI,
				MetadataProperties.PropertyGridOrder, 400,
				MetadataProperties.EditableInPropertyGrid, true,
				MetadataProperties.ReadOnlyInPropertyGrid, false);

			// The parent group id, error flag, warning flag and error id entries are all hidden
			// the same way.
			m_ParentGroupIdPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ParentGroupIdProperty,
				MetadataProperties.HideInPropertyGrid, true);

			m_HasErrorPropertyMetadata = MetadataDefinition.Create(GadgetProperties.HasErrorProperty,
				MetadataProperties.HideInPropertyGrid, true);

			m_HasWarningPropertyMetadata = MetadataDefinition.Create(GadgetProperties.HasWarningProperty,
				MetadataProperties.HideInPropertyGrid, true);

			m_ErrorIdPropertyMetadata = MetadataDefinition.Create(GadgetProperties.ErrorIdProperty,
				MetadataProperties.HideInPropertyGrid, true);

			// Hidden like the error entries, but its property object comes from
			// GadgetMirroringProperties.
			m_NonPersistentChildPropertyHoldersPropertyMetadata = MetadataDefinition.Create(GadgetMirroringProperties.NonPersistentChildPropertyHoldersProperty,
				MetadataProperties.HideInPropertyGrid, true);

			// Each of the four Tpg link entries passes only a DisplayName pair: no group path,
			// order or editability keys.
			m_TpgExceptionsLinkMetadata = MetadataDefinition.Create(GadgetProperties.TpgExceptionsLinkProperty,
				MetadataProperties.DisplayName, GT._("Exceptions Variable"));

			m_TpgValueLinkMetadata = MetadataDefinition.Create(GadgetProperties.TpgValueLinkProperty,
				MetadataProperties.DisplayName, GT._("Schedule Variable"));

			m_TpgOutputLinkMetadata = MetadataDefinition.Create(GadgetProperties.TpgOutputLinkProperty,
				MetadataProperties.DisplayName, GT._("Output Variable"));

			m_TpgDefaultValueLinkMetadata = MetadataDefinition.Create(GadgetProperties.TpgDefaultValueLinkProperty,
				MetadataProperties.DisplayName, GT._("DefaultValue Variable"));
		}
	}
}
