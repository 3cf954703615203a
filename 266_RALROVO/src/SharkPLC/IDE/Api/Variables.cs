/*
 * Lists variables for API callers and declares description structs for variables and history
 * probes. Get treats the current variable manager as a tree model, keeps the VariableModel
 * children that pass the filter and wraps each one in a VariableDescription. The walk runs inside
 * a callback sent to the UI context, and a null filter accepts every variable.
 */
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;

namespace RALROVO.SharkPLC.IDE.Api
{
    public struct VariableDescription
    {
        public VariableModel VariableModel;

        public Compiler.Utilities.IIdentifier Name => VariableModel.Variable.FullNameIdentifier;
    }

    public class Variables : SolutionManagerService
    {
        internal Variables(SolutionManager parentManager)
            : base(parentManager)
        {
        }

        public IEnumerable<VariableDescription> Get(System.Predicate<VariableModel> filter)
        {
            var result = new List<VariableDescription>();

            GlobalContext.UIContext.Send((state) =>
            {
                // OfType skips children of any other type, and only direct children are visited,
                // not deeper descendants.
                foreach (var variableModel in ((TreeModel)VariableManager.Current).Children.OfType<VariableModel>())
                {
                    if ((filter == null) || filter(variableModel))
                    {
                        result.Add(new VariableDescription() { VariableModel = variableModel });
                    }
                }
            }, null);

            return result;
        }
    }

    public struct HistoryVariableDescription
    {
        public VariableProbe Probe;
        
        public VariableProbeMetadata[] KeyValuePairs;
        public VariableProbeStateMap[] StateMap;
    }
}
