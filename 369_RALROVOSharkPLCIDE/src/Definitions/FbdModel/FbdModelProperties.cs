/*
 * Declares the typed properties attached to FBD nodes, ports, graphs, trace entries and notes.
 * Each property is created by PropertyDefinitions.DefineSimple with a string key, a default value,
 * no getter and a set of flags. The Definition attribute names the type that carries the property,
 * and ItemDefinition marks the field for registration. Generator and debug state is flagged
 * NotSaved, so it has to be recomputed after loading, while WriteOnChange and the note fields are
 * flagged SaveAlways with ApplyToLinks and IsTransient.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using Color=System.Windows.Media.Color;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	public static class FbdModelProperties
	{
		/// <summary>
		/// Reuses the shared item name and id definitions so that FbdNode carries them as well;
		/// these fields are private and are reached only through their attributes.
		/// </summary>
		[Definition(typeof (FbdNode))]
		[ItemDefinition]
		private static readonly PropertyDefinitionBase<string> m_Name = ItemProperties.NameProperty;

		[Definition(typeof (FbdNode))]
		[ItemDefinition]
		private static readonly PropertyDefinitionBase<Guid> m_Id = ItemProperties.IdProperty;

		/// <summary>
		/// Defaults to 0 and is not saved, so every node reads 0 until the generator assigns an
		/// order.
		/// </summary>
		[Definition(typeof (FbdNode))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<int> ComputationOrder
			= PropertyDefinitions
				.DefineSimple("FbdModel.GeneratorProps.Node.ComputationOrder", 0, null, PropertyFlags.NotSaved);

		/// <summary>
		/// HasError and ErrorSignaled are separate flags, both false by default and not saved.
		/// </summary>
		[Definition(typeof (FbdNode))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<bool> HasError
			= PropertyDefinitions
				.DefineSimple("FbdModel.GeneratorProps.Node.HasError", false, null, PropertyFlags.NotSaved);

		[Definition(typeof (FbdNode))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<bool> ErrorSignaled
			= PropertyDefinitions
				.DefineSimple("FbdModel.GeneratorProps.Node.ErrorSignaled", false, null, PropertyFlags.NotSaved);

		/// <summary>
		/// Debug markers for the current debug node and for breakpoints, both false by default and
		/// not persisted.
		/// </summary>
		[Definition(typeof (FbdNode))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<bool> IsCurrentDebugNode
			= PropertyDefinitions
				.DefineSimple("FbdModel.Debug.IsCurrentDebugNode", false, null, PropertyFlags.NotSaved);

		[Definition(typeof (FbdNode))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<bool> IsBreakpointNode
			= PropertyDefinitions
				.DefineSimple("FbdModel.Debug.IsBreakpointNode", false, null, PropertyFlags.NotSaved);

		/// <summary>
		/// Applies to ports only; the default is null and the value is both unsaved and transient.
		/// </summary>
		[Definition(typeof (FbdPort))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> AssociatedTempVar
			= PropertyDefinitions
				.DefineSimple("FbdModel.GeneratorProps.Graph.AssociatedTempVar", default(string), null,
				              PropertyFlags.NotSaved | PropertyFlags.IsTransient);

		/// <summary>
		/// This is the one property here registered for two types, FbdNode and FbdPort, through its
		/// two Definition attributes.
		/// </summary>
		[Definition(typeof (FbdNode))]
		[Definition(typeof (FbdPort))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<bool> WriteOnChange
			= PropertyDefinitions
				.DefineSimple("FbdModel.GeneratorProps.Graph.WriteOnChange", false, null,
				              PropertyFlags.SaveAlways | PropertyFlags.ApplyToLinks | PropertyFlags.IsTransient);

		/// <summary>
		/// Defaults to 0 on a graph and is not saved, so it starts from 0 again after a reload.
		/// </summary>
		[Definition(typeof (FbdGraph))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<int> GeneratorIdCounter
			= PropertyDefinitions
				.DefineSimple("FbdModel.GeneratorProps.Graph.GeneratorIdCounter", 0, null, PropertyFlags.NotSaved | PropertyFlags.IsTransient);

		/// <summary>
		/// Holds an int array paired with an array of WeakReferenceKey&lt;FbdNode&gt;; it defaults
		/// to null, so readers must handle a graph that has no map yet.
		/// </summary>
		[Definition(typeof (FbdGraph))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<Tuple<int[], WeakReferenceKey<FbdNode>[]>> CodeExtent2NodeMap
			= PropertyDefinitions
				.DefineSimple("FbdModel.GeneratorProps.Graph.CodeExtent2NodeMap", default(Tuple<int[], WeakReferenceKey<FbdNode>[]>),
				              null, PropertyFlags.NotSaved);

		/// <summary>
		/// AssociatedNode and AssociatedCodeUnit are attached to trace entries rather than to FBD
		/// items; both default to null or the type's default and are not saved.
		/// </summary>
		[Definition(typeof (CommonTraceEntryContent))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<WeakReferenceKey<FbdNode>> AssociatedNode
			= PropertyDefinitions
				.DefineSimple("FbdModel.GeneratorProps.Graph.AssociatedNode", default(WeakReferenceKey<FbdNode>), null,
				              PropertyFlags.NotSaved);

		[Definition(typeof (CommonTraceEntryContent))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<ItemReference> AssociatedCodeUnit
			= PropertyDefinitions
				.DefineSimple("FbdModel.GeneratorProps.Graph.AssociatedCodeUnit", default(ItemReference), null, PropertyFlags.NotSaved);

		#region Properties FBD for Notes

		/// <summary>
		/// Every note property uses the same flags, SaveAlways, ApplyToLinks and IsTransient, and
		/// differs only in its key, type and default.
		/// </summary>
		[Definition(typeof (FbdNote))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> Title
			= PropertyDefinitions
				.DefineSimple("FbdModel.Note.Title", default(string), null, 
							  PropertyFlags.SaveAlways | PropertyFlags.ApplyToLinks | PropertyFlags.IsTransient);

		[Definition(typeof (FbdNote))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<bool> Collapsed
			= PropertyDefinitions
				.DefineSimple("FbdModel.Note.Collapsed", default(bool), null,
							  PropertyFlags.SaveAlways | PropertyFlags.ApplyToLinks | PropertyFlags.IsTransient);

		[Definition(typeof (FbdNote))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> Text
			= PropertyDefinitions
				.DefineSimple("FbdModel.Note.Text", default(string), null,
							  PropertyFlags.SaveAlways | PropertyFlags.ApplyToLinks | PropertyFlags.IsTransient);

		/// <summary>
		/// default(Color) has all four channels at zero, so a note with no stored color has alpha
		/// 0.
		/// </summary>
		[Definition(typeof (FbdNote))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<Color> Color
			= PropertyDefinitions
				.DefineSimple("FbdModel.Note.Color", default(Color), null,
							  PropertyFlags.SaveAlways | PropertyFlags.ApplyToLinks | PropertyFlags.IsTransient);

		[Definition(typeof (FbdNote))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<string> ImageName
			= PropertyDefinitions
				.DefineSimple("FbdModel.Note.ImageName", default(string), null,
							  PropertyFlags.SaveAlways | PropertyFlags.ApplyToLinks | PropertyFlags.IsTransient);

		/// <summary>
		/// Unlike the other note properties, which fall back to their type's default, NoteType has
		/// an explicit default of FbdNoteType.Text.
		/// </summary>
		[Definition(typeof (FbdNote))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<FbdNoteType> NoteType
			= PropertyDefinitions
				.DefineSimple("FbdModel.Note.NoteType", FbdNoteType.Text, null,
							  PropertyFlags.SaveAlways | PropertyFlags.ApplyToLinks | PropertyFlags.IsTransient);

		#endregion
	}
}
