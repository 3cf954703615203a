/*
 * Supplies the FbdGraph form of the CurrentVrtis watching property by overriding its getter with a
 * lazy enumeration of variable runtime infos. Nothing is yielded when the graph has no parent, the
 * debug scope is not valid, or the parent holds no compilation unit. With a scope object set, it
 * first yields the runtime info for that scope, then one for each global node that resolves to a
 * variable model. Without one, it walks every node and uses the node's own variable model, or the
 * output ports of function nodes that have none.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel
{
    using System.Collections.Generic;
    using System.Linq;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
    using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
    using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
    using RALROVO.SharkPLC.Compiler;
    using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel.VrtiModel;
    using RALROVO.SharkPLC.IDE.Definitions.DebugEngineModel;
    using RALROVO.SharkPLC.IDE.Definitions.ProjectModel.Service;
    using RALROVO.Diagrams.Graphs;
    using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
    using RALROVO.Diagrams.Wpf.Presenter;

    static class WatchingPropertiesFbdGraph
    {
        /// <summary>
        /// Iterator method, so these checks run again on each enumeration against the graph's state
        /// at that time, not when the property is read.
        /// </summary>
        static IEnumerable<VariableRuntimeInfo> GetVrtisDefault(FbdGraph codeUnitDocument)
        {
            // Must come before Parent.Get, which would otherwise be called on null.
            if (codeUnitDocument.Parent == null)
                yield break;

            var scope = codeUnitDocument.GetDebugScope();
            var compilationUnit = codeUnitDocument.Parent.Get(CompilationProperties.CompilationUnitProperty);

            if (scope.GetIsValid() && compilationUnit != null)
            {
                // The first branch adds the scope's own entry; the second handles the case with no
                // scope object and resolves variables through ScopeRef alone.
                if (scope.Scope != null)
                {
                    yield return RuntimeInfoManager.Current.Get(scope.Controller, scope.Scope);

                    // Only nodes marked global are looked up here; other nodes are ignored in this
                    // branch.
                    foreach (var inVariableFbdNode in codeUnitDocument.Nodes.Where(n => n
                                                                                            .GetIsGlobal()))
                    {
                        var variableModelReference = inVariableFbdNode.GetVariableModel(scope.ScopeRef);

                        if (variableModelReference != null)
                        {
                            var runtimeInfo = RuntimeInfoManager.Current.Get(scope.ControllerRef.Element, variableModelReference.Element);
                            // Variables with no runtime info are skipped rather than yielded as
                            // null.
                            if (runtimeInfo != null)
                            {
                                yield return runtimeInfo;
                            }
                        }
                    }
                }
                else
                {
                    foreach (var node in codeUnitDocument.Nodes)

                    {
                        var variableModelReference = node.GetVariableModel(scope.ScopeRef);

                        if (variableModelReference != null)
                        {
                            var runtimeInfo = RuntimeInfoManager.Current.Get(scope.ControllerRef.Element, variableModelReference.Element);
                            if (runtimeInfo != null)
                            {
                                yield return runtimeInfo;
                            }
                        }
                        else if (node.IsFunction)
                        {
                            foreach (FbdPort port in node.Ports)
                            {
                                //only check output ports to get variable's runtime
                                if (port.Orientation == PortOrientation.Output)
                                {
                                    var variableModelReferenceOutPut = port.GetVariableModel(scope.ScopeRef);

                                    if (variableModelReferenceOutPut != null)
                                    {
                                        var runtimeInfo = RuntimeInfoManager.Current.Get(scope.ControllerRef.Element, variableModelReferenceOutPut.Element);

                                        if (runtimeInfo != null)
                                        {
                                            yield return runtimeInfo;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }
        [ItemDefinition]
        [Definition(typeof(FbdGraph))]
        static readonly PropertyDefinitionBase<IEnumerable<VariableRuntimeInfo>> m_CurrentVrtis = WatchingProperties.CurrentVrtis.OverrideGet(x => GetVrtisDefault((FbdGraph)x));
    }
}
