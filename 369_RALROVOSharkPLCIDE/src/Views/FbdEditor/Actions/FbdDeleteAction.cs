/*
 * Deletes a selection from the FBD diagram while keeping the surviving nodes consistent. Before
 * the base delete, it removes ports that would be left unconnected and redraws the links of their
 * nodes. After the base delete, each removed graphical object has its note's image name unset and
 * the note is taken out of the graph's note list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Graphs.Wpf.ActionsBase.DefaultActionsImplementation;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions
{
    /// <summary>
    ///     Currently works on Graphical Links, Nodes And Objects. 
    ///     Removes the current selection.
    /// </summary>
    public class FbdDeleteAction : DeleteAction
    {
        public override void Delete(DependencyObject o, IEnumerable<DependencyObject> toremove)
        {
            List<FbdPort> fbdPortToDefault = new List<FbdPort>();

            foreach (GraphicalLink fbdLink in toremove.OfType<GraphicalLink>())
            {
                // A port is dropped only when its node stays in the diagram and this link is its
                // single connection, so a count of 1 means the port would be left unconnected.
                if (fbdLink.ToNode != null && !toremove.Contains(fbdLink.ToNode))
                {
                    if (fbdLink.ToPort.GetIsDynamic() && !fbdLink.ToPort.GetHasDefaultValue() && fbdLink.ToPort.GetConnectedPortCount() == 1)
                    {
                        fbdPortToDefault.Add(fbdLink.ToPort.WrappedModel as FbdPort);
                    }
                }

                if (fbdLink.FromNode != null && !toremove.Contains(fbdLink.FromNode))
                {
                    if (fbdLink.FromPort.GetIsDynamic() && !fbdLink.FromPort.GetHasDefaultValue() && fbdLink.FromPort.GetConnectedPortCount() == 1)
                    {
                        fbdPortToDefault.Add(fbdLink.FromPort.WrappedModel as FbdPort);
                    }
                }
            }

            // Grouping by owning node lets RemovePorts run once per node with all of its ports;
            // the dictionary keys also serve as the set of affected nodes for the redraw below.
            var toDefaultFbdPortByNode = fbdPortToDefault.GroupBy(x => x.Node).ToDictionary(x => x.Key);
            foreach (var keyValue in toDefaultFbdPortByNode)
            {
                keyValue.Key.RemovePorts(keyValue.Value.ToArray());
            }

            // Invoke waits for the delegate, queued at Loaded priority (below render), before the
            // base delete runs, so links still attached to a node that lost ports get fresh
            // geometry first.
            o.Dispatcher.Invoke(() =>
            {
                Graph graph = (Graph)this.DiagramComponent.GetValue(Graph.GraphProperty);

                var affectedLinks = graph.UnderlayGraph.Links
                    .Where(link => link.To != null && toDefaultFbdPortByNode.ContainsKey((FbdNode)link.To.Node) ||
                                    link.From != null && toDefaultFbdPortByNode.ContainsKey((FbdNode)link.From.Node));
                foreach (ILogicalLinkModel logicalLinkModel in affectedLinks)
                {
                    graph.GetViewFor(logicalLinkModel).UpdateGeometry(null);
                }
            }, DispatcherPriority.Loaded);

            base.Delete(o, toremove);

            // Notes are held in graph.Notes rather than as nodes, so each removed graphical
            // object's note is also detached from the graph model here.
            foreach (FrameworkElement element in toremove)
            {
                if (element is GraphicalObject)
                {
                    GraphicalObject graphicalObject = element as GraphicalObject;
                    // remove from graph:
                    FbdGraph graph = graphicalObject.ParentGraph.UnderlayGraph as FbdGraph;
                    FbdNote model = graphicalObject.WrappedModel as FbdNote;
                    FbdModelProperties.ImageName.Set(model, PropertyDefinitionBase.UnsetValue);
                    graph.Notes.Remove(model);
                }
            }
        }
    }
}
