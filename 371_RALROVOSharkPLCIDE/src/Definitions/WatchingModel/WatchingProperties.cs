/*
 * Defines the property keys used by debugging: the debug scope attached to a document, the
 * solution's breakpoint collection (neither serialized nor writable at runtime), and a computed
 * CurrentVrtis value.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel
{
	using System.Collections.Generic;

	using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;

	using RALROVO.ApplicationModel.Definitions;
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure.Document;

	public static class WatchingProperties
	{
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<DebugScope> DebugScopeProperty = PropertyDefinitions.DefineSimple<DebugScope>("Controller.Debug.DebugScope", null, null, PropertyFlags.NonRuntime);

		// Breakpoints

		[ItemDefinition]
		[Definition("solution")]
		public static readonly PropertyDefinitionBase<IEnumerable<Breakpoint>> Breakpoints = PropertyDefinitions.DefineSimple<IEnumerable<Breakpoint>>("Solution.Debug.Breakpoints", null, null, PropertyFlags.NonRuntime | PropertyFlags.NonSerialized | PropertyFlags.RuntimeReadOnly);
	
		/// <summary>
		/// Its getter returns null for any item.
		/// </summary>
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<IEnumerable<VariableRuntimeInfo>> CurrentVrtis = PropertyDefinitions.DefineGet<IEnumerable<VariableRuntimeInfo>>
		("Debug.CurrentVrtis", _ => null, PropertyFlags.NonRuntime);
	}
}
