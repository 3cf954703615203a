/*
 * Supplies the select-variable dialog, through MEF exports, with the global variables used in the
 * FBD diagram of a function block or program, along with the extension methods that locate that
 * diagram and collect those variables. Each expander finds the code unit whose declaration
 * reference matches the element and reads its document as an FbdGraph. It then gathers the
 * distinct global variables from the graph's nodes and wraps each one that resolves to a variable
 * model.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    [Export(typeof(IFunctionBlockVariableExpander))]
    class FbdFbExpander : IFunctionBlockVariableExpander
    {
        public IEnumerable<IDialogItemWrapper> Expand(FunctionBlockType fb)
        {
            if (fb == null)
                return new IDialogItemWrapper[] { };

            // GetFbdGraph and GetGlobalVariables both accept null, so a missing reference or graph
            // gives an empty result rather than an exception.
            var declRef = fb.GetRef();

            // The graph and its node snapshot are taken here, but the model lookup and wrapping
            // run only when the caller enumerates the result; variables whose escaped full name
            // and module name resolve to no model element are dropped.
            return from variable in declRef.GetFbdGraph().GetGlobalVariables()
                   let varMode = CodeModel.VariableModelReference.Create(variable.GetFullNameEscaped(), variable.GetModuleName()).Element
                   where varMode != null
                   select new VariableWrapper(varMode, variable);
        }
    }

    [Export(typeof(IProgramVariableExpander))]
    class FbdProgExpander : IProgramVariableExpander
    {
        public IEnumerable<IDialogItemWrapper> Expand(Program program)
        {
            if (program == null)
                return new IDialogItemWrapper[] { };

            var declRef = program.GetRef();

            return from variable in declRef.GetFbdGraph().GetGlobalVariables()
                   let varMode = CodeModel.VariableModelReference.Create(variable.GetFullNameEscaped(), variable.GetModuleName()).Element
                   where varMode != null
                   select new VariableWrapper(varMode, variable);
        }
    }

    static class VariableDialogExpanderHelpers
    {
        public static FbdGraph GetFbdGraph(this CodeModel.LibraryElementReference refer)
        {
            if (refer == null)
                return default(FbdGraph);

            // Every solution item is scanned on each call, and an item counts only if it is a code
            // unit whose declaration reference compares equal to refer.
            var codeUnit = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                .Where(item => item.IsItem("codeunit"))
                .FirstOrDefault(de => refer == CodeUnitProperties.DeclarationReference.Get(de));
            if (codeUnit == null)
            {
                return default(FbdGraph);
            }

            // The as cast yields null when the code unit's document is not an FbdGraph.
            return ItemProperties.DocumentProperty.Get(codeUnit) as FbdGraph;
        }

        public static IEnumerable<Variable> GetGlobalVariables(this FbdGraph source)
        {
            if (source == null)
                return Enumerable.Empty<Variable>();

            // ToArray snapshots the nodes before filtering; OfType drops null elements and
            // non-Variable ones, and Distinct keeps one entry when several nodes show the same
            // global.
            return source.Nodes.ToArray()
                    .Where(node => node.VariableRef != null)
                    .Select(node => node.VariableRef.Element)
                    .OfType<Variable>()
                    .Where(variable => variable.VarKind == Variable.Kind.Global)
                    .Distinct();
        }
    }
}
