/*
 * Defines the typed graphical properties that FBD graphs, nodes, notes and links carry, then
 * attaches display metadata to several of them. Each property has a dotted string key, an optional
 * default value and flags. The first class holds the definitions. The second class passes those
 * same static property objects to MetadataDefinition.Create. Every field is tagged with
 * ItemDefinition and with Definition attributes naming the model type or types it belongs to.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using System.Collections.Generic;
using System.Windows;
using FbdSp = RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using Md = RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using Gettext = RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
	/// <summary>
	/// Most properties here share three flags: Mandatory, AffectsParentArrangement and
	/// GraphicalServerSideData. ProperBounds and MinimalBounds are the exceptions and carry only
	/// CanNotBeReadFromDocument. MinimalBounds, Translation and LinkControlPoints are defined
	/// without a default argument.
	/// </summary>
	public static class FbdEditorProperties
	{
		/// <summary>
		/// The default is a 600 by 600 square centred on the origin. X and Y start at -300, so the
		/// graph spans -300 to 300 on both axes until a stored value replaces it.
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdGraph))]
		public static readonly PropertyDefinitionBase<Rect> Bounds = PropertyDefinitions.DefineSimple(
			"FbdModel.GraphicalProps.Graph.bounds",
			new Rect(-300, -300, 600, 600),
			flags: PropertyFlags.Mandatory | PropertyFlags.AffectsParentArrangement | PropertyFlags.GraphicalServerSideData
		);

		/// <summary>
		/// Uses the same default square as Bounds, but its only flag is CanNotBeReadFromDocument,
		/// so it lacks the Mandatory, arrangement and server-side flags that Bounds has. The two
		/// are separate entries under different keys, and nothing in this class sets one from the
		/// other.
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdGraph))]
		public static readonly PropertyDefinitionBase<Rect> ProperBounds = PropertyDefinitions.DefineSimple(
			"FbdModel.GraphicalProps.Graph.properbounds",
			new Rect(-300, -300, 600, 600),
			flags: PropertyFlags.CanNotBeReadFromDocument
		);

		/// <summary>
		/// Stores the minimal boundary rectangle for graph
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdGraph))]
		public static readonly PropertyDefinitionBase<Rect?> MinimalBounds = PropertyDefinitions.DefineSimple<Rect?>(
			"FbdModel.GraphicalProps.Graph.minimalbounds",
			flags: PropertyFlags.CanNotBeReadFromDocument
		);


		/// <summary>
		/// Stores translation, in world coordinate space
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdNode))]
		[Md.Definition(typeof(FbdSp.FbdNote))]
		public static readonly PropertyDefinitionBase<Vector> Translation = PropertyDefinitions.DefineSimple<Vector>(
			"FbdModel.GraphicalProps.Node.translation",
			flags: PropertyFlags.Mandatory | PropertyFlags.AffectsParentArrangement | PropertyFlags.GraphicalServerSideData
		);

		/// <summary>
		/// Stores control points for links
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdLink))]
		public static readonly PropertyDefinitionBase<IEnumerable<Point>> LinkControlPoints = PropertyDefinitions.DefineSimple<IEnumerable<Point>>(
			"FbdModel.GraphicalProps.Node.LinkControlPoints",
			flags: PropertyFlags.Mandatory | PropertyFlags.AffectsParentArrangement | PropertyFlags.GraphicalServerSideData
			);

		/// <summary>
		/// Stores rotation, it is in degrees
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdNode))]
		public static readonly PropertyDefinitionBase<double> Rotation = PropertyDefinitions.DefineSimple(
			"FbdModel.GraphicalProps.Node.rotation",
			0.0,
			flags: PropertyFlags.Mandatory | PropertyFlags.AffectsParentArrangement | PropertyFlags.GraphicalServerSideData
		);

		/// <summary>
		/// Stores ladder
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdNode))]
		public static readonly PropertyDefinitionBase<LadderType> Ladder = PropertyDefinitions.DefineSimple(
			"FbdModel.GraphicalProps.Node.Ladder",
			LadderType.None,
			flags: PropertyFlags.Mandatory | PropertyFlags.AffectsParentArrangement | PropertyFlags.GraphicalServerSideData
		);

		/// <summary>
		/// Stores ladder order
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdNode))]
		public static readonly PropertyDefinitionBase<int> LadderOrder = PropertyDefinitions.DefineSimple(
			"FbdModel.GraphicalProps.Node.LadderOrder",
			0,
			flags: PropertyFlags.Mandatory | PropertyFlags.AffectsParentArrangement | PropertyFlags.GraphicalServerSideData
		);


		/// <summary>
		/// Stores width
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdNote))]
		public static readonly PropertyDefinitionBase<double> Width = PropertyDefinitions.DefineSimple(
			"FbdModel.GraphicalProps.Width",
			0.0,
			flags: PropertyFlags.Mandatory | PropertyFlags.AffectsParentArrangement | PropertyFlags.GraphicalServerSideData
		);

		/// <summary>
		/// Stores height
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdNote))]
		public static readonly PropertyDefinitionBase<double> Height = PropertyDefinitions.DefineSimple(
			"FbdModel.GraphicalProps.Height",
			60.0,
			flags: PropertyFlags.Mandatory | PropertyFlags.AffectsParentArrangement | PropertyFlags.GraphicalServerSideData
		);

		/// <summary>
		/// Stores expanded height
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(FbdSp.FbdNote))]
		public static readonly PropertyDefinitionBase<double> ExpandedHeight = PropertyDefinitions.DefineSimple(
			"FbdModel.GraphicalProps.ExpandedHeight",
			0.0,
			flags: PropertyFlags.Mandatory | PropertyFlags.AffectsParentArrangement | PropertyFlags.GraphicalServerSideData
		);
	}

	/// <summary>
	/// Each field binds metadata to one property from FbdEditorProperties by passing that property
	/// object followed by alternating key and value arguments. All seven fields set
	/// HideInPropertyGrid to true, covering Ladder, LadderOrder, Rotation, Translation, Width,
	/// Height and ExpandedHeight. Bounds, ProperBounds, MinimalBounds and LinkControlPoints receive
	/// no metadata here.
	/// </summary>
	internal static class FbdEditorPropertiesMetadata
	{
		/// <summary>
		/// Ladder and LadderOrder are hidden and get no display name. The view factory still reads
		/// Ladder to decide node drawing order, so changing its values changes stacking even though
		/// users never see it in the grid.
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_LadderPropertyMetadata = MetadataDefinition.Create(FbdEditorProperties.Ladder,
			MetadataProperties.HideInPropertyGrid, true
			);

		[Md.ItemDefinition]
		[Md.Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_LadderOrderPropertyMetadata = MetadataDefinition.Create(FbdEditorProperties.LadderOrder,
			MetadataProperties.HideInPropertyGrid, true
			);

		/// <summary>
		/// Rotation is stored in degrees with a default of 0.0. Like the ladder properties, it is
		/// hidden and gets no display name.
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_RotationPropertyMetadata = MetadataDefinition.Create(FbdEditorProperties.Rotation,
			MetadataProperties.HideInPropertyGrid, true
			);

		/// <summary>
		/// Translation is the only property here marked SkipRecompileOnChange. It still keeps the
		/// Mandatory and parent-arrangement flags from its definition.
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_TranslationPropertyMetadata = MetadataDefinition.Create(FbdEditorProperties.Translation,
		   MetadataProperties.DisplayName, Gettext.GT._("Coordinates"),
		   MetadataProperties.HideInPropertyGrid, true,
		   Definitions.FbdModel.FbdModelMetadataProperties.SkipRecompileOnChange, true
		   );


		/// <summary>
		/// Width defaults to 0.0 while Height defaults to 60.0, so by default a note has zero width
		/// and a height of 60. Both apply only to FbdNote.
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_WidthPropertyMetadata = MetadataDefinition.Create(FbdEditorProperties.Width,
		 MetadataProperties.DisplayName, Gettext.GT._("Width"),
		 MetadataProperties.HideInPropertyGrid, true
		 );

		[Md.ItemDefinition]
		[Md.Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_HeightPropertyMetadata = MetadataDefinition.Create(FbdEditorProperties.Height,
			MetadataProperties.DisplayName, Gettext.GT._("Height"),
			MetadataProperties.HideInPropertyGrid, true
			);

		/// <summary>
		/// ExpandedHeight also defaults to 0.0 and is a separate entry from Height. Nothing in this
		/// file derives one from the other, so any code that sets one must keep the other
		/// consistent itself.
		/// </summary>
		[Md.ItemDefinition]
		[Md.Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_ExpandedHeightPropertyMetadata = MetadataDefinition.Create(FbdEditorProperties.ExpandedHeight,
			MetadataProperties.DisplayName, Gettext.GT._("ExpandedHeight"),
			MetadataProperties.HideInPropertyGrid, true
			);

	}
}
