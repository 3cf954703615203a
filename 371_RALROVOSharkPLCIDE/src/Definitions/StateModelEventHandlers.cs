/*
 * Keeps code unit documents in step with changes to the set of debug scopes. The lookup action
 * strips removed scopes from their documents, shows the first added scope in its editor, and then
 * asks WPF to re-query command states.
 */
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	using System;

	using ApplicationModel.Definitions.CompositionAttributes;
	using ApplicationModel.Lookup;

	using Core.Extensions;

	using SharkPLC.IDE.Definitions.CodeModel;
	using SharkPLC.IDE.Definitions.SolutionModel;
	using SharkPLC.IDE.Definitions.WatchingModel;

	using static WatchingModel.WatchingProperties;

	static class StateModelEventHandlers
	{

		[LookupAction("debugscopes", "Synchronizin the document view with the waiting task set ..")]
		static LookupAction<DebugScope>	m_DebugScopesAction	= async (x, args) =>
		{
			if(args.OldItems != null)
			{
				foreach(DebugScope scope in args.OldItems)
				{
					if(scope.CodeUnitRef != null)
					{
						var codeUnit = scope.CodeUnitRef.Element;
						if(codeUnit != null)
						{
							var doc = codeUnit.GetDocument();
							// A removed scope is replaced, not cleared, by a reduced scope holding
							// only controller and variable scope, so line, code unit and task are
							// dropped.
							var ds = DebugScope.Create(scope.ControllerRef, scope.ScopeRef);

							doc.Set(DebugScopeProperty, ds);
						}
					}
				}
			}

			if(args.NewItems != null && args.NewItems.Count > 0)
			{
				// Only the first added item is handled; any further new items are ignored.
				var debugScope = args.NewItems[0] as DebugScope;
				if(debugScope.CodeUnitRef == null)
				{
					// With no code unit there is no editor to open, so the scope is stepped out of
					// and the handler returns before the command re-query.
					await debugScope.Invoke(DebugCommands.StepOut);
					return;
				}
				else
				{
					var codeUnit = debugScope.CodeUnitRef.Element;
					if(codeUnit != null)
					{
						codeUnit.GetDocument().Set(DebugScopeProperty, debugScope);
						codeUnit.Invoke(SolutionItemCommands.OpenEditor);
					}
				}
			}

			System.Windows.Input.CommandManager.InvalidateRequerySuggested();
		};
	}
}
