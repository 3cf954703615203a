/*
 * Hooks into the RemoveGlobal refactor command so that, once its targets are determined and the
 * operation is checked, globals that datapoints generate automatically are reported to the user
 * and handed back to the contract as eliminated targets.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using System.Linq;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class RefactorCommandsImpl_SimpleMode
    {
        [CommandImplementation]
        static System.Windows.Input.ICommand m_RemoveGlobalCommandImplementation =
            CommandFactory.CreateCompound(Commands.RefactorCommands.RemoveGlobal,
                new CommandPartColl<IEnumerable<DeferredReference>>
                {
                    RC.When(RemoveGlobalCommandContract.TargetsDetermined),
                    RemoveGlobalCommandContract.OperationChecked,
                    references => {
                        // Maps each selected reference to itself under DeferredReferenceComparer,
                        // so membership is judged by that comparer's equality. The references must
                        // be distinct under it, because ToDictionary rejects duplicate keys.
                        var refmap = references.ToDictionary(r => r, r => r, DeferredReferenceComparer.Instance);
                        // Scans the "solution_items" lookup for datapoint items and takes each
                        // one's generated variable. Datapoints without one (null), or whose
                        // variable is not among the selected references, are dropped.
                        var datapoints = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                            .WhereIsItem("datapoint")
                            .Select(dp => SolutionModel.DataPointPropertiesSimpleMode.GeneratedVariable.Get(dp))
                            .Where(rf => rf != null && refmap.ContainsKey(rf)).ToArray();

                        // None of the selected globals is generated by a datapoint, so there is
                        // nothing to warn about.
                        if (datapoints.Length == 0)
                            return;

                        MessageBox.Show(GT._("Some of the selected variables are auto-generated from datapoints. " +
                            "Go to the mapping editor and disable Autogen for those datapoints."), GT._("Delete warning"));

                        RemoveGlobalCommandContract.SetEliminatedTargets(datapoints);
                    }
                }, _ => true
            );
    }
}
