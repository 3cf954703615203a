/*
 * Supplies the property-grid presentation of the gadget properties declared on
 * EwMkGadgetProperties. The class has no methods and no instance state. The top region builds six
 * PropertyPath group paths. The lower region builds one MetadataDefinition per gadget property
 * with a single MetadataDefinition.Create call, passing the property key, a label, one of those
 * paths, an order number and two edit flags. C# runs static field initializers in declaration
 * order, so the paths already hold their values when the entries read them.
 */
#region using directives

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Hmi.Base.Definitions;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;

/// <summary>
/// Property grid metadata for the CALNELIA gadget properties. Each private static field pairs one
/// property of EwMkGadgetProperties with its grid label, group path, sort order and edit flags. The
/// fields are picked up through their ItemDefinition and Definition attributes, not by name.
/// Renaming a field changes nothing in the grid, but dropping its attributes removes that entry.
/// </summary>
public class EwMkGadgetPropertiesMetadata {
	#region property group paths

	/// <summary>
	/// Each path is filled by a collection initializer, one GT._ result per segment, so this one
	/// has a single segment. Keep this whole region above the metadata definitions. An entry
	/// declared before a path it passes would read that path field while it is still null.
	/// </summary>
	public static readonly PropertyPath Positioning = new PropertyPath { GT._("Positioning") };
	/// <summary>
	/// Single-segment path whose content is the GT._ result for its literal, not the field name.
	/// Renaming the field therefore leaves the path's segment unchanged; only the string literal
	/// sets it.
	/// </summary>
	public static readonly PropertyPath Visual = new PropertyPath { GT._("Visual") };
	/// <summary>
	/// Group path for the font entries. Font Size, Bold, Italic and the two alignment entries pass
	/// it, with orders from 105 to 180. The entry labeled "Text" for TextProperty does not pass it;
	/// it passes HMI.
	/// </summary>
	public static readonly PropertyPath Text = new PropertyPath { GT._("Text") };
	/// <summary>
	/// Most entries below pass this path, with PropertyGridOrder values from 202 (Page ID) up to
	/// 251 (Display Icons). Several of them share a number, for example 217 for six state mapping
	/// entries. Within this group, the order value therefore does not always separate two entries.
	/// </summary>
	public static readonly PropertyPath HMI = new PropertyPath { GT._("HMI") };
	/// <summary>
	/// Has two segments: the same "HMI" literal as the HMI path, then "Data 0". Each path builds
	/// its own list, so editing the first segment means editing HMI, HMI_Data0 and HMI_Data1
	/// together to keep them matching. The five Data0_ entries pass this path with orders 230 to
	/// 234.
	/// </summary>
	public static readonly PropertyPath HMI_Data0 = new PropertyPath { GT._("HMI"), GT._("Data 0") };
	/// <summary>
	/// Mirrors HMI_Data0 with "Data 1" as the second segment. Its five entries use orders 240 to
	/// 244, each exactly 10 above its Data 0 counterpart: Value 230 becomes 240, Min 231 becomes
	/// 241 and Color 234 becomes 244.
	/// </summary>
	public static readonly PropertyPath HMI_Data1 = new PropertyPath { GT._("HMI"), GT._("Data 1") };

	#endregion

	#region metadata definitions

	/// <summary>
	/// After the property key, the arguments alternate between a MetadataProperties key and its
	/// value. Each key must be followed directly by a value of the kind it expects; here that is a
	/// label, a PropertyPath, an int and two bools. Page ID's 202 is the lowest order among the HMI
	/// entries.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_PageIdPropertyMetadata = MetadataDefinition.Create(EwMkGadgetProperties.PageIdProperty,
	                                                                                        MetadataProperties.DisplayName, GT._("Page ID"),
	                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                                        MetadataProperties.PropertyGridOrder, 202,
	                                                                                        MetadataProperties.EditableInPropertyGrid, true,
	                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
	                                                                                       );

		/// <summary>
		/// Indented one level deeper than its neighbors, but it is an ordinary class-level field
		/// like the rest. Its 210 falls between Button Type (209) and Tpg Value (211), although it
		/// is declared second. Throughout the region, the order numbers and the declaration
		/// sequence do not follow each other.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_IconIdPropertyMetadata = MetadataDefinition.Create(EwMkGadgetProperties.IconIdProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Icon"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 210,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Button Type takes 209, one below Icon at 210. Each number is a plain integer literal at its
	/// own call, not a shared constant. Moving an entry means editing that literal, and possibly
	/// its neighbors' literals when no free number is left between them.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_ButtonTypePropertyMetadata = MetadataDefinition
	                                                                 .Create(EwMkGadgetProperties.ButtonTypeProperty, MetadataProperties.DisplayName,
	                                                                         GT._("Button Type"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                         MetadataProperties.PropertyGridOrder, 209,
	                                                                         MetadataProperties.EditableInPropertyGrid, true,
	                                                                         MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Visibility Variable uses 250, above every HMI number except Display Icons at 251, although
	/// it is declared fourth. A new HMI entry meant to follow it needs a number above 250. To
	/// follow Display Icons as well, it needs a number above 251.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_VisibilityVariablePropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.VisibilityVariableProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Visibility Variable"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 250,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Variable takes 206. This leaves 203 to 205 free between Page ID (202) and Variable, and 207
	/// to 208 free before Button Type (209), for entries meant to sit among them.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_VariablePropertyMetadata = MetadataDefinition
	                                                               .Create(EwMkGadgetProperties.VariableProperty, MetadataProperties.DisplayName,
	                                                                       GT._("Variable"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                       MetadataProperties.PropertyGridOrder, 206,
	                                                                       MetadataProperties.EditableInPropertyGrid, true,
	                                                                       MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Despite the "Text" label, this entry passes HMI rather than the Text group path, so it does
	/// not join the font entries. Its 220 is also used by the Time Interval and Label entries.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_TextPropertyMetadata = MetadataDefinition.Create(EwMkGadgetProperties.TextProperty,
	                                                                                      MetadataProperties.DisplayName, GT._("Text"),
	                                                                                      MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                                      MetadataProperties.PropertyGridOrder, 220,
	                                                                                      MetadataProperties.EditableInPropertyGrid, true,
	                                                                                      MetadataProperties.ReadOnlyInPropertyGrid, false
	                                                                                     );

	/// <summary>
	/// Font Size uses 105, the lowest number in the Text group. The other Text entries use 130,
	/// 140, 160 and 180, which leaves gaps for new entries between them.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_FontSizePropertyMetadata = MetadataDefinition.Create(EwMkGadgetProperties.FontSizeProperty,
	                                                                                          MetadataProperties.DisplayName, GT._("Font Size"),
	                                                                                          MetadataProperties.PropertyGridGroupPath, Text,
	                                                                                          MetadataProperties.PropertyGridOrder, 105,
	                                                                                          MetadataProperties.EditableInPropertyGrid, true,
	                                                                                          MetadataProperties.ReadOnlyInPropertyGrid, false
	                                                                                         );

	/// <summary>
	/// Bold uses 130, which puts it after Font Size (105) and before Italic (140) by number within
	/// the Text path.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_BoldTextPropertyMetadata = MetadataDefinition.Create(EwMkGadgetProperties.BoldTextProperty,
	                                                                                          MetadataProperties.DisplayName, GT._("Bold"),
	                                                                                          MetadataProperties.PropertyGridGroupPath, Text,
	                                                                                          MetadataProperties.PropertyGridOrder, 130,
	                                                                                          MetadataProperties.EditableInPropertyGrid, true,
	                                                                                          MetadataProperties.ReadOnlyInPropertyGrid, false
	                                                                                         );

	/// <summary>
	/// Italic uses 140. The next Text number is 160, for vertical alignment, so 141 to 159 are
	/// still free.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_ItalicTextPropertyMetadata = MetadataDefinition.Create(EwMkGadgetProperties.ItalicTextProperty,
	                                                                                            MetadataProperties.DisplayName, GT._("Italic"),
	                                                                                            MetadataProperties.PropertyGridGroupPath, Text,
	                                                                                            MetadataProperties.PropertyGridOrder, 140,
	                                                                                            MetadataProperties.EditableInPropertyGrid, true,
	                                                                                            MetadataProperties.ReadOnlyInPropertyGrid, false
	                                                                                           );

	/// <summary>
	/// One of only two entries that pass PropertyGridGroupOrder; the other is the horizontal
	/// alignment entry. Both pass 10 and both are in the Text group. This entry's own
	/// PropertyGridOrder is 160, between Italic (140) and horizontal alignment (180).
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_VerticalAlignmentPropertyMetadata = MetadataDefinition
	                                                                        .Create(EwMkGadgetProperties.VerticalAlignmentProperty,
	                                                                                MetadataProperties.DisplayName, GT._("Text Vertical Alignment"),
	                                                                                MetadataProperties.PropertyGridGroupPath, Text,
	                                                                                MetadataProperties.PropertyGridGroupOrder, 10,
	                                                                                MetadataProperties.PropertyGridOrder, 160,
	                                                                                MetadataProperties.EditableInPropertyGrid, true,
	                                                                                MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Carries the same PropertyGridGroupOrder of 10 as the vertical alignment entry. Changing one
	/// value alone would give the two Text entries different group orders. Its 180 is the highest
	/// number in the Text group.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_HorizontalAlignmentPropertyMetadata = MetadataDefinition
	                                                                          .Create(EwMkGadgetProperties.HorizontalAlignmentProperty,
	                                                                                  MetadataProperties.DisplayName, GT._("Text Horizontal Alignment"),
	                                                                                  MetadataProperties.PropertyGridGroupPath, Text,
	                                                                                  MetadataProperties.PropertyGridGroupOrder, 10,
	                                                                                  MetadataProperties.PropertyGridOrder, 180,
	                                                                                  MetadataProperties.EditableInPropertyGrid, true,
	                                                                                  MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Format takes 215, the same number the Increment By entry uses. Format is declared first, but
	/// with equal numbers their relative placement is left to however the grid treats ties.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_FormatPropertyMetadata = MetadataDefinition.Create(EwMkGadgetProperties.FormatProperty,
	                                                                                        MetadataProperties.DisplayName, GT._("Format"),
	                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                                        MetadataProperties.PropertyGridOrder, 215,
	                                                                                        MetadataProperties.EditableInPropertyGrid, true,
	                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
	                                                                                       );

	/// <summary>
	/// Base Variable, Min Variable and Max Variable use the consecutive numbers 212, 213 and 214.
	/// The run starts directly after Tpg Value at 211 and ends before the 215 shared by Format and
	/// Increment By.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_BaseVariablePropertyMetadata = MetadataDefinition
	                                                                   .Create(EwMkGadgetProperties.BaseVariableProperty, MetadataProperties.DisplayName,
	                                                                           GT._("Base Variable"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                           MetadataProperties.PropertyGridOrder, 212,
	                                                                           MetadataProperties.EditableInPropertyGrid, true,
	                                                                           MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Min Variable uses 213, one above Base Variable and one below Max Variable. No integer fits
	/// between consecutive numbers, so placing a new entry inside this run means renumbering its
	/// neighbors.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_MinVariablePropertyMetadata = MetadataDefinition
	                                                                  .Create(EwMkGadgetProperties.MinVariableProperty, MetadataProperties.DisplayName,
	                                                                          GT._("Min Variable"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                          MetadataProperties.PropertyGridOrder, 213,
	                                                                          MetadataProperties.EditableInPropertyGrid, true,
	                                                                          MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Max Variable uses 214 and closes the run that starts at Base Variable. The next number, 215,
	/// is used twice, by Format and by Increment By.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_MaxVariablePropertyMetadata = MetadataDefinition
	                                                                  .Create(EwMkGadgetProperties.MaxVariableProperty, MetadataProperties.DisplayName,
	                                                                          GT._("Max Variable"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                          MetadataProperties.PropertyGridOrder, 214,
	                                                                          MetadataProperties.EditableInPropertyGrid, true,
	                                                                          MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Increment By shares 215 with Format. It is declared well after Format and after the Base,
	/// Min and Max Variable run. Its label text is "Increment By".
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_IncrementByPropertyMetadata = MetadataDefinition
	                                                                  .Create(EwMkGadgetProperties.IncrementByProperty, MetadataProperties.DisplayName,
	                                                                          GT._("Increment By"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                          MetadataProperties.PropertyGridOrder, 215,
	                                                                          MetadataProperties.EditableInPropertyGrid, true,
	                                                                          MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// First of six entries labeled "State Mappings", all passing HMI and order 217: this one and
	/// the Image, Button, Int Tpg, Bool Tpg and Real Tpg variants. Each is keyed to a different
	/// property of EwMkGadgetProperties, so they remain separate definitions even though their
	/// label, path and number match.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_StateMappingsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.StateMappingsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("State Mappings"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 217,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Image variant of the state mapping entries. It has the same label, path and 217 as the
	/// StateMappingsProperty entry and differs only in the property key it passes.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_ImageStateMappingsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.ImageStateMappingsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("State Mappings"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 217,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Button variant of the state mapping entries. Each of the six calls repeats the label and the
	/// number as literals. A change to the shared label or number has to be made in all six calls.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_ButtonStateMappingsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.ButtonStateMappingsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("State Mappings"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 217,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Image Source uses 218, one above the 217 shared by the state mapping entries. It sits below
	/// the 220 used by Text, Time Interval and Label.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_ImageSourcePropertyMetadata = MetadataDefinition
	                                                                  .Create(EwMkGadgetProperties.ImageSourceProperty, MetadataProperties.DisplayName,
	                                                                          GT._("Image Source"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                          MetadataProperties.PropertyGridOrder, 218,
	                                                                          MetadataProperties.EditableInPropertyGrid, true,
	                                                                          MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// The only entry here whose ReadOnlyInPropertyGrid argument is true. Its
	/// EditableInPropertyGrid stays true, as in every other entry. Its 211 sits between Icon (210)
	/// and Base Variable (212).
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_TpgValueLinkPropertyMetadata = MetadataDefinition
	                                                                  .Create(EwMkGadgetProperties.TpgValueLinkProperty, MetadataProperties.DisplayName,
	                                                                          GT._("Tpg Value"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                          MetadataProperties.PropertyGridOrder, 211,
	                                                                          MetadataProperties.EditableInPropertyGrid, true,
	                                                                          MetadataProperties.ReadOnlyInPropertyGrid, true);

	/// <summary>
	/// Int Tpg variant of the state mapping entries, with the shared "State Mappings" label, the
	/// HMI path and 217. Only the property key distinguishes it from the other five.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_IntTpgStateMappingsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.IntTpgStateMappingsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("State Mappings"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 217,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Bool Tpg variant. Its arguments match the Int Tpg entry except for the property key.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_BoolTpgStateMappingsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.BoolTpgStateMappingsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("State Mappings"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 217,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Real Tpg variant, the last of the six entries that share 217 and the "State Mappings" label.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_RealTpgStateMappingsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.RealTpgStateMappingsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("State Mappings"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 217,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Keyed by EwMkGadgetProperties.TimeInterval as that member stands, without the Property
	/// suffix the other keys carry. A search for a suffixed name will not reach this entry. Its 220
	/// matches the Text and Label entries.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_TimeIntervalPropertyMetadata = MetadataDefinition
	                                                                   .Create(EwMkGadgetProperties.TimeInterval, MetadataProperties.DisplayName,
	                                                                           GT._("Time Interval"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                           MetadataProperties.PropertyGridOrder, 220,
	                                                                           MetadataProperties.EditableInPropertyGrid, true,
	                                                                           MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Color takes 222, which it shares with Graph Color. The "Color" label text also appears on
	/// the Data0_ and Data1_ color entries. Those differ from this one by passing the deeper paths
	/// and other numbers.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_ColorPropertyMetadata = MetadataDefinition
	                                                            .Create(EwMkGadgetProperties.ColorProperty, MetadataProperties.DisplayName,
	                                                                    GT._("Color"), MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                    MetadataProperties.PropertyGridOrder, 222,
	                                                                    MetadataProperties.EditableInPropertyGrid, true,
	                                                                    MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Background Color uses 223, which it shares with Text Color. This is one above the 222 pair
	/// of Color and Graph Color.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_BackgroundColorPropertyMetadata = MetadataDefinition
	                                                                      .Create(EwMkGadgetProperties.BackgroundColorProperty,
	                                                                              MetadataProperties.DisplayName, GT._("Background Color"),
	                                                                              MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                              MetadataProperties.PropertyGridOrder, 223,
	                                                                              MetadataProperties.EditableInPropertyGrid, true,
	                                                                              MetadataProperties.ReadOnlyInPropertyGrid, false);

	/// <summary>
	/// Label uses 220, the third entry with that number after Text and Time Interval. Its "Label"
	/// string is reused by the Data0_ and Data1_ label entries under the deeper paths.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_LabelPropertyMetadata = MetadataDefinition.Create(EwMkGadgetProperties.LabelProperty,
	                                                                                        MetadataProperties.DisplayName, GT._("Label"),
	                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
	                                                                                        MetadataProperties.PropertyGridOrder, 220,
	                                                                                        MetadataProperties.EditableInPropertyGrid, true,
	                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
	                                                                                       );

	/// <summary>
	/// Gauge Segments starts the 230 to 232 run with Display Value and Display Limits. The Data 0
	/// Value entry also uses 230, but it passes HMI_Data0, a different path.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_GaugeSegmentsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.GaugeSegmentsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Gauge Segments"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 230,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Display Value uses 231, between Gauge Segments (230) and Display Limits (232), all under the
	/// HMI path.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_DisplayValuePropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.DisplayValueProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Display Value"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 231,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Display Limits uses 232 and ends that run. The next HMI number after it is 241, for Bar
	/// Graph Under Limits, so 233 to 240 are unused in the HMI group.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_DisplayLimitsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.DisplayLimitsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Display Limits"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 232,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Display Icons uses 251, the highest number in the HMI group and one above Visibility
	/// Variable's 250. It is declared well before the bar graph and color entries that carry lower
	/// numbers.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_DisplayIconsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.DisplayIconsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Display Icons"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 251,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Bar Graph Under Limits uses 241 and pairs with Over Limits at 242. The Data 1 Min and Max
	/// entries use the same two numbers, but under the HMI_Data1 path.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_BarGraphUnderLimitsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.BarGraphUnderLimitsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Bar Graph Under Limits"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 241,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Bar Graph Over Limits uses 242, one above Under Limits. No other HMI-path entry uses a
	/// number between 242 and Visibility Variable's 250.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_BarGraphOverLimitsPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.BarGraphOverLimitsProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Bar Graph Over Limits"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 242,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Graph Color uses 222 like Color, although the two are declared far apart. Searching by
	/// number finds both.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_GraphColorPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.GraphColorProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Graph Color"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 222,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Text Color passes HMI, not the Text group path, so it is not grouped with the font entries.
	/// Its 223 matches Background Color.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_TextColorPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.TextColorProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Text Color"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI,
			                                                                                        MetadataProperties.PropertyGridOrder, 223,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// First of the Data 0 entries. They all pass HMI_Data0 with the consecutive numbers 230 to
	/// 234, in the order Value, Min, Max, Label, Color. The same five labels repeat in the Data 1
	/// block; only the path and the numbers differ between the blocks.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data0_ValueVariablePropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data0_ValueVariableProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Value"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data0,
			                                                                                        MetadataProperties.PropertyGridOrder, 230,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Min uses 231. It is keyed to Data0_MinVariableProperty, which is a different key from the
	/// MinVariableProperty entry labeled "Min Variable" under HMI.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data0_MinVariablePropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data0_MinVariableProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Min"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data0,
			                                                                                        MetadataProperties.PropertyGridOrder, 231,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Max uses 232 and is keyed to Data0_MaxVariableProperty. It stands apart from the HMI-level
	/// Max Variable entry at 214 in the same way Min does.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data0_MaxVariablePropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data0_MaxVariableProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Max"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data0,
			                                                                                        MetadataProperties.PropertyGridOrder, 232,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Data 0 Label uses 233. The HMI-level Label entry uses 220 and a different key,
	/// LabelProperty.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data0_LabelPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data0_LabelProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Label"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data0,
			                                                                                        MetadataProperties.PropertyGridOrder, 233,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Color uses 234, the last Data 0 number. The Data 1 block begins at 240, so 235 to 239 stay
	/// free for additions to Data 0.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data0_ColorPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data0_ColorProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Color"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data0,
			                                                                                        MetadataProperties.PropertyGridOrder, 234,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Data 1 Value uses 240, Data 0 Value's 230 plus 10. It is keyed to
	/// Data1_ValueVariableProperty and passes HMI_Data1.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data1_ValueVariablePropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data1_ValueVariableProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Value"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data1,
			                                                                                        MetadataProperties.PropertyGridOrder, 240,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Data 1 Min uses 241. The bar graph under limits entry uses the same number, but under the
	/// HMI path.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data1_MinVariablePropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data1_MinVariableProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Min"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data1,
			                                                                                        MetadataProperties.PropertyGridOrder, 241,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Data 1 Max uses 242, matching Bar Graph Over Limits' number in a different path.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data1_MaxVariablePropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data1_MaxVariableProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Max"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data1,
			                                                                                        MetadataProperties.PropertyGridOrder, 242,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Data 1 Label uses 243, ten above the Data 0 label entry's 233.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data1_LabelPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data1_LabelProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Label"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data1,
			                                                                                        MetadataProperties.PropertyGridOrder, 243,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	/// <summary>
	/// Data 1 Color uses 244, the highest number in the Data 1 block and the last entry declared in
	/// the class.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_Data1_ColorPropertyMetadata = MetadataDefinition
		                                                                        .Create(EwMkGadgetProperties.Data1_ColorProperty,
			                                                                                        MetadataProperties.DisplayName, GT._("Color"),
			                                                                                        MetadataProperties.PropertyGridGroupPath, HMI_Data1,
			                                                                                        MetadataProperties.PropertyGridOrder, 244,
			                                                                                        MetadataProperties.EditableInPropertyGrid, true,
			                                                                                        MetadataProperties.ReadOnlyInPropertyGrid, false
			                                                                                       );

	#endregion
}
