using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

// ReSharper disable InconsistentNaming
namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	/// <summary>
	/// Visibility rules for debug menu entries. Each predicate is combined with &amp; at the
	/// definition site, so an entry shows only when all its parts hold.
	/// </summary>
	internal static class DebugModeMenuPredicates
	{
		/// <summary>
		/// Returns false for null. Function block instances are always allowed. Any other variable
		/// must pass the kind and type check below.
		/// </summary>
		public static bool CanSetManualMode(VariableModel variableModel)
		{
			if (variableModel == null)
				return false;

			if (variableModel.Type is FunctionBlockType)
				return true;

			// A Variable that is not the concrete Variable type becomes null through "as", and
			// then it is rejected.
			return ValidVariableKindForManualMode(variableModel.Variable as Variable);
		}

		/// <summary>
		/// Allows global variables, and local variables only when their parent is a Program. The
		/// type must also be elementary, array, enum, string, structure or subrange.
		/// </summary>
		public static bool ValidVariableKindForManualMode(Variable variable)
		{
			if (variable is null) return false;

			// To be visable allows in program only "Local" variable . Only this variable has
			// convenient scope. Out of this case variable is "Global" local for the any function block in the particular
			// POU text. "Global " variables allowed for other languages.
			bool boolForAllowLocalVar = (variable.VarKind == Variable.Kind.Local && variable.ParentElement is Program);

			if ((variable.VarKind == Variable.Kind.Global ||
				(boolForAllowLocalVar)))
			{
				if (variable.Type is ElementaryType ||
					variable.Type is ArrayType ||
					variable.Type is EnumeratedType ||
					variable.Type is StringType ||
					variable.Type is StructureType ||
					variable.Type is SubrangeType)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The menu part visible when document editing mode is of debug mode.
		/// </summary>
		public static readonly MenuEnumerablePredicate IsDebugMode =
			PredicateSources.AllContexts.Any(x => x.Equals(EditingModes.RemoteDebug));

		/// <summary>
		/// True when any context item is a saved variables collection. This gates Upload Variables.
		/// </summary>
		public static readonly MenuEnumerablePredicate IsVariableCollection =
			PredicateSources.Contexts.Any(IsItem.SavedVariablesCollection);

		/// <summary>
		/// True when any context item implements ICodeUnitDocument. The stepping and breakpoint
		/// entries rely on it.
		/// </summary>
		public static readonly MenuEnumerablePredicate IsDocument =
			PredicateSources.Contexts.Any(Implements<ICodeUnitDocument>.All);

		public static readonly MenuEnumerablePredicate IsAlarm =
			PredicateSources.Contexts.Any(x => x is AlarmPointModel);

		/// <summary>
		/// Checks for a VariableModel whose variable belongs directly to a Namespace or a Program.
		/// A null Variable gives false.
		/// </summary>
		public static readonly MenuEnumerablePredicate AnyVariable =
			PredicateSources.Contexts.Any(x =>
			{
				if (x is VariableModel)
				{
					VariableModel vm = x as VariableModel;
					if (vm.Variable != null)
						return vm.Variable.ParentElement is Namespace || vm.Variable.ParentElement is Program;
				}
				return false;
			});


		/// <summary>
		/// Filters the contexts to VariableModel first, so CanSetManualMode never gets a
		/// non-variable item. One qualifying variable is enough.
		/// </summary>
		public static readonly MenuEnumerablePredicate CanHaveManualMode =
			PredicateSources.Contexts.Where(x => x is VariableModel).Any(x =>
			{
				return CanSetManualMode(x as VariableModel);
			});
	}
}
