/*
 * Builds a diagram whose single boundary node has ports that mirror the interface of a document
 * FBD graph: en/eno, the I/O-declaring nodes, and the public port settings. The constructor wraps
 * a fresh empty graph and adds that node. It then subscribes to the document's node and port
 * collections and to each item's Name or IsPublicInputOutput/Visible changes, and replays the
 * existing items once so their ports exist before the diagram is built. Each handler adds or
 * removes boundary ports, matching them by name identifier, and m_NodeToPortMap records which port
 * each document node currently maps to. Dispose releases those subscriptions and detaches the
 * lookup that OnFocused attaches to the UI context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.VisualProcessor;
using RALROVO.Core.Extensions;
using RALROVO.Core.Wpf;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools;
using FbdGraph = RALROVO.SharkPLC.IDE.Definitions.FbdModel.FbdGraph;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
    // the definitions' code model (the Views namespace has a CodeModel of its own)
    using CodeModel = RALROVO.SharkPLC.IDE.Definitions.CodeModel;

    /// <summary>
    /// View model over the generated boundary graph, not over the document graph it is given; the
    /// document is kept only to listen to and to unsubscribe from.
    /// </summary>
    public class FbdOverview : ModelViewModel<FbdGraph>, ICommandable, IFocusable, IGuiContextProvider, IActivable, IDisposable
    {
        /// <summary>
        /// Graph view factory that makes each child view model it creates point back to this
        /// overview as its parent.
        /// </summary>
        private class ViewFactory : GraphViewFactory
        {
            private readonly FbdOverview m_Parent;

            public ViewFactory(FbdOverview parent)
            {
                m_Parent = parent;
            }

            public override IViewModel GetAbstractGraphViewFor(object model)
            {
                IViewModel result = base.GetAbstractGraphViewFor(model);
                // Only view models implementing IChild<object> get the parent set; others are
                // returned unchanged.
                IChild<object> child = result as IChild<object>;
                if (child != null)
                {
                    child.ParentInfo.ParentSetter = m_Parent;
                }
                return result;
            }
        }

        /// <summary>
        /// Diagram control that shows the wrapped boundary graph, built at the end of the
        /// constructor.
        /// </summary>
        public DiagramComponent dgMain
        {
            get;
            private set;
        }

        /// <summary>
        /// Volatile because OnFocused reads it while Dispose swaps it to null; null after disposal.
        /// </summary>
        private volatile LookupBase m_Lookup;
        /// <summary>
        /// Subscription to the document's node collection, disposed first in Dispose.
        /// </summary>
        private IDisposable m_PortSubscription;
        private IDisposable m_PublicPortSubscription;
        /// <summary>
        /// Maps each document node to the boundary port it produced, or to null when it declares no
        /// I/O or no port was created; OnChangedLocalOrIo reads it to find the old port after a
        /// rename.
        /// </summary>
        private Dictionary<FbdNode, FbdPort> m_NodeToPortMap = new Dictionary<FbdNode, FbdPort>();
        private FbdGraph m_FbdGraph;
        /// <summary>
        /// Static, so the ordering index handed to new ports keeps growing across every overview
        /// instance and never resets.
        /// </summary>
        private static int m_PortCounter = 0;
        private static DefinitionManager m_DefinitionManager = DefinitionManager.Current;
        /// <summary>
        /// Per-item attached slot holding the Name-change subscription of each document node, so it
        /// can be found again on removal and on Dispose.
        /// </summary>
        private static PropertyDefinitionBase<IDisposable> m_PortSubscriptionProperty = PropertyDefinitions.DefineSimple<IDisposable>("subscriptionProperty");
        /// <summary>
        /// Per-port attached slot holding the settings subscription; it stays empty for ports whose
        /// Setting was null when they were added, hence the null checks before disposing.
        /// </summary>
        private static PropertyDefinitionBase<IDisposable> m_PublicPortSubscriptionProperty = PropertyDefinitions.DefineSimple<IDisposable>("subscriptionProperty2");


        public FbdOverview(FbdGraph doc)
            : base("editor", new FbdGraph(null, false))
        {
            // The document graph is kept only for Dispose, which walks its nodes and ports to
            // release per-item subscriptions.
            m_FbdGraph = doc;
            FbdNode fbdOutsideViewBox = new FbdNode();
            WrappedItem.Nodes.Add(fbdOutsideViewBox);
            // en and eno are added up front with index 0; eno faces right and en faces left, and
            // the remove and rename paths skip ports flagged as en/eno.
            fbdOutsideViewBox.Ports.Add(FbdPort.Create(fbdOutsideViewBox, CodeModel.ScopedVariableReference.Create("eno".AsIdentifier()), PortOrientation.Right, 0));
            fbdOutsideViewBox.Ports.Add(FbdPort.Create(fbdOutsideViewBox, CodeModel.ScopedVariableReference.Create("en".AsIdentifier()), PortOrientation.Left, 0));
            m_PortSubscription = doc.Nodes.AddCollectionChangedHandler(added =>
                                                                       {
                                                                           // The Name-change handler is attached before the
                                                                           // port is created, so a later rename re-runs the
                                                                           // mapping for this node.
                                                                           m_PortSubscriptionProperty.Set(added, added.AddPropertyChangedHandler(sender => OnChangedLocalOrIo(fbdOutsideViewBox, added, doc), "Name"));
                                                                           OnAddedLocalOrIo(fbdOutsideViewBox, added);
                                                                       },
                                                                       removed =>
                                                                       {
                                                                           // Assumes every node removed from the document got a
                                                                           // subscription, either here on add or in the replay
                                                                           // loop below.
                                                                           m_PortSubscriptionProperty.Get(removed).Dispose();
                                                                           OnRemovedLocalOrIo(fbdOutsideViewBox, removed, doc);
                                                                       },
                                                                       () =>
                                                                       {
                                                                       });

            m_PublicPortSubscription = doc.Ports.AddCollectionChangedHandler(added =>
                                                                             {
                                                                                 if (added.Setting != null)
                                                                                 {
                                                                                     // Both settings properties feed the same decision in
                                                                                     // OnPublicPortChange, so either change re-evaluates
                                                                                     // whether the public port should exist.
                                                                                     m_PublicPortSubscriptionProperty.Set(added, added.Setting.AddPropertyChangedHandler(sender => OnPublicPortChange(fbdOutsideViewBox, added, doc), "IsPublicInputOutput", "Visible"));
                                                                                     OnPublicPortChange(fbdOutsideViewBox, added, doc);
                                                                                 }
                                                                             },
                                                                             removed =>
                                                                             {
                                                                                 if (m_PublicPortSubscriptionProperty.Get(removed) != null)
                                                                                 {
                                                                                     m_PublicPortSubscriptionProperty.Get(removed).Dispose();
                                                                                 }
                                                                                 // Removes the mirrored port by its public port name
                                                                                 // directly, without consulting the settings, because
                                                                                 // the document port is gone.
                                                                                 if (removed.Setting != null && removed.Variable != null)
                                                                                 {
                                                                                     FbdPort existentPort = fbdOutsideViewBox.Ports.FirstOrDefault(p => p.Variable.GetNameIdentifier().Equals(removed.CreatePublicPortName()));
                                                                                     if (existentPort != null)
                                                                                     {
                                                                                         fbdOutsideViewBox.Ports.Remove(existentPort);
                                                                                     }
                                                                                 }
                                                                             },
                                                                             () =>
                                                                             {
                                                                             });
            // Replays nodes already in the document, since the collection handler fires only for
            // later additions.
            foreach (FbdNode added in doc.Nodes)
            {
                m_PortSubscriptionProperty.Set(added, added.AddPropertyChangedHandler(sender => OnChangedLocalOrIo(fbdOutsideViewBox, added, doc), "Name"));
                OnAddedLocalOrIo(fbdOutsideViewBox, added);
            }
            // Same replay for existing ports; ports without a Setting get neither a subscription
            // nor a boundary port.
            foreach (FbdPort port in doc.Ports)
            {
                if (port.Setting != null)
                {
                    m_PublicPortSubscriptionProperty.Set(port, port.Setting.AddPropertyChangedHandler(sender => OnPublicPortChange(fbdOutsideViewBox, port, doc), "IsPublicInputOutput", "Visible"));
                    OnPublicPortChange(fbdOutsideViewBox, port, doc);
                }
            }

            // The lookup is stored per overview instance, and the child lookups added below hang
            // off it so focusing the view publishes them together.
            m_Lookup = GlobalContext.LookupManager.GetLookup<FbdOverview, CompositeLookup>(this, x => new CompositeLookup());

            //--------------- Diagram ---------------//
            dgMain = new DiagramComponent { Background = Brushes.Transparent };
            ActionsResolver.SetActions(dgMain, new List<IAction>
                                               {
                                                   new ZoomAction(),
                                                   new RubberBandAction(),
                                                   new DefaultSelectAction()
                                               });
            // An empty action list for nodes takes away every node interaction, including moving.
            ActionsResolver.SetActions(dgMain, typeof(GraphicalNode), new List<IAction>()); //--------Remove move--------//
            // Ports may only slide vertically along the boundary node, keeping their left or right
            // side fixed.
            ActionsResolver.SetActions(dgMain, typeof(GraphicalPort), new List<IAction>
                                                                      {
                                                                          new SimplePortMoveAction
                                                                          {
                                                                              AllowMoveHorizontally = false
                                                                          }
                                                                      });

            dgMain.DiagramTree.AddLayer(new DiagramTreeLayer(), "layer");
            dgMain.DiagramInteraction = new GraphDefaultMultiTool();
            dgMain.DiagramInteraction.SwitchNextSet();
            // Publishes the interaction tool's lookup through this view's lookup, so it becomes
            // visible when OnFocused attaches it.
            m_Lookup.AddChild(GlobalContext.LookupManager.GetLookup(dgMain.DiagramInteraction, true));

            // Binds the boundary graph to the diagram; new links drawn in it are created as
            // FbdLink.
            var graph = new Graph(WrappedItem, new ViewFactory(this), () => new FbdLink());
            Graph.InitDiagram(dgMain, graph, null);
        }

        /// <summary>
        /// A port is reused when one with the node's field name already exists, so several nodes
        /// declaring the same field share one port. Otherwise a call or a set node gets a
        /// right-facing port and a get node a left-facing one; a call never reaches the second
        /// branch because the first already created its port.
        /// </summary>
        private void OnAddedLocalOrIo(FbdNode fbdOutsideViewBox, FbdNode added)
        {
            if (added.GetDeclaresIo())
            {
                var port = fbdOutsideViewBox.Ports.FirstOrDefault(dn => ((CodeModel.ScopedVariableReference)dn.Variable).NameIdentifier.Equals(added.FieldDef.NameIdentifier));
                Boolean isCall = added.GetIsCall();
                if (port == null && (isCall || added.GetSet.IsSet))
                {
                    fbdOutsideViewBox.Ports.Add(port = FbdPort.Create(fbdOutsideViewBox, CodeModel.ScopedVariableReference.Create(added.FieldDef.NameIdentifier), PortOrientation.Right, m_PortCounter++));
                }
                if (port == null && (isCall || added.GetSet.IsGet))
                {
                    fbdOutsideViewBox.Ports.Add(port = FbdPort.Create(fbdOutsideViewBox, CodeModel.ScopedVariableReference.Create(added.FieldDef.NameIdentifier), PortOrientation.Left, m_PortCounter++));
                }
                // Can record null when the node declares I/O but is neither call, set nor get, and
                // no port with that name exists.
                m_NodeToPortMap[added] = port;
                base.WrappedItem.ValidateVisualSetup();
            }
            else
            {
                m_NodeToPortMap[added] = null;
            }
        }

        /// <summary>
        /// Ports are removed only when no remaining document node shares the removed node's field
        /// under FbdNodeFieldComparer, so a port shared by duplicates survives until the last one
        /// goes.
        /// </summary>
        private void OnRemovedLocalOrIo(FbdNode fbdOutsideViewBox, FbdNode removed, FbdGraph graph)
        {
            if (removed.GetDeclaresIo())
            {
                if (!graph.Nodes.OfType<FbdNode>().Distinct(FbdNodeFieldComparer.Current).Contains(removed,FbdNodeFieldComparer.Current))
                {
                    m_NodeToPortMap.Remove(removed);
                    // en/eno ports are left in place; only the map entry is dropped.
                    if (removed.GetIsEnEno()) return;
                    
                    var items = fbdOutsideViewBox.Ports.Where(port => ((CodeModel.ScopedVariableReference)port.Variable).NameIdentifier.Equals(removed.FieldDef.NameIdentifier));
                    // Materialized so the removal does not enumerate the port collection it is
                    // changing.
                    items = items.ToArray();
                    fbdOutsideViewBox.Ports.RemoveRange(items);
                }
            }
        }

        /// <summary>
        /// Handles a rename: the node is re-mapped under its new name, and the old port is dropped
        /// once nothing maps to it any more. Example: a node mapped to port "a" is renamed "b";
        /// OnAddedLocalOrIo creates or finds "b" and overwrites the map entry, and "a" is removed
        /// unless another node still maps to it. Nodes that mapped to null are ignored.
        /// </summary>
        private void OnChangedLocalOrIo(FbdNode fbdOutsideViewBox, FbdNode removed, FbdGraph graph)
        {
            bool stillInUse = graph.Nodes.OfType<FbdNode>().Distinct(FbdNodeFieldComparer.Current).Contains(removed, FbdNodeFieldComparer.Current);
            // The indexer expects an entry, which OnAddedLocalOrIo always writes for any node it
            // has seen.
            var port = m_NodeToPortMap[removed];
            if (port != null)
            {
                OnAddedLocalOrIo(fbdOutsideViewBox, removed);
                if (!m_NodeToPortMap.ContainsValue(port) && !port.GetIsEnEno())
                {
                    fbdOutsideViewBox.Ports.Remove(port);
                }
            }  
        }

        /// <summary>
        /// Decides from the port's settings whether its public counterpart on the boundary node
        /// should exist. A hidden port is always removed, a visible public input/output is added,
        /// and any other visible port is removed. The counterpart is found by the name
        /// CreatePublicPortName produces, and nothing happens without both a Setting and a
        /// Variable.
        /// </summary>
        private void OnPublicPortChange(FbdNode fbdOutsideViewBox, FbdPort port, FbdGraph graph)
        {
            if (port.Setting != null && port.Variable != null)
            {
                bool addNew = false;
                bool removeOld = false;

                if (!port.Setting.Visible)
                {
                    removeOld = true;
                }
                else if (port.Setting.IsPublicInputOutput)
                {
                    addNew = true;
                }
                else
                {
                    removeOld = true;
                }

                FbdPort existentPort = fbdOutsideViewBox.Ports.FirstOrDefault(p => p.Variable.GetNameIdentifier().Equals(port.CreatePublicPortName()));
                if (addNew && existentPort == null)
                {
                    // The new boundary port keeps the document port's orientation and takes the
                    // next shared index.
                    fbdOutsideViewBox.Ports.Add(existentPort = FbdPort.Create(fbdOutsideViewBox, CodeModel.ScopedVariableReference.Create(port.CreatePublicPortName()), port.Orientation, m_PortCounter++));
                    base.WrappedItem.ValidateVisualSetup();
                }
                else if (removeOld && existentPort != null)
                {
                    fbdOutsideViewBox.Ports.Remove(existentPort);
                }
            }
        }
        /// <summary>
        /// Re-raises wrapped-graph property changes as this view model's own change notifications.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(String propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
        public string Name
        {
            get
            {
                // The name is read from the wrapped graph's parent, not from the document graph
                // passed in.
                return ItemProperties.NameProperty.Get(WrappedItem.Parent);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // Copied to a local so the null check and the AddChild use the same value even if
            // Dispose clears the field at the same time.
            LookupBase lookupBase = m_Lookup;
            if (lookupBase != null)
            {
                GlobalContext.LookupManager.UIContextLookup.AddChild(lookupBase);
            }
        }

        /// <summary>
        /// Collection subscriptions are released before the per-item ones so no new item
        /// subscriptions appear during the loops.
        /// </summary>
        public void Dispose()
        {
            m_PortSubscription.Dispose();
            foreach (FbdNode added in m_FbdGraph.Nodes)
            {
                m_PortSubscriptionProperty.Get(added).Dispose();
            }
            m_PublicPortSubscription.Dispose();
            foreach (FbdPort port in m_FbdGraph.Ports)
            {
                if (m_PublicPortSubscriptionProperty.Get(port) != null)
                {
                    m_PublicPortSubscriptionProperty.Get(port).Dispose();
                }
            }

            // Swaps the field to null and returns the old value, so a second Dispose sees null and
            // does not remove the lookup again, and later OnFocused calls attach nothing.
            LookupBase lookupBase = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
            if (lookupBase != null)
            {
                GlobalContext.LookupManager.UIContextLookup.RemoveChild(lookupBase);
            }
        }
        /// <summary>
        /// Registers, once per type, the node, port and link views used for the property_provider
        /// role.
        /// </summary>
        static FbdOverview()
        {
            ViewsManager.RegisterView<FbdNode, NodeView>("property_provider");
            ViewsManager.RegisterView<FbdPort, PortView>("property_provider");
            ViewsManager.RegisterView<FbdLink, LinkView>("property_provider");
        }
    }
}
