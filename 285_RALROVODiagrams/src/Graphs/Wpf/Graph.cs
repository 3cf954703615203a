/*
 * Mirrors a logical graph model into graphical elements on a diagram layer, keeping one cached
 * view per model object in m_LogicToGraphicsMap, which the GetViewFor overloads create lazily
 * through the view factory. The constructor subscribes to the port, node and link collections, and
 * AddModels adds further collections; every change goes through OnElementAdded or
 * OnElementRemoved. InitDiagram must run before any element is added or removed, because both
 * paths read DiagramComponent: it attaches the graph, replays the existing items and registers the
 * editing actions. Removed nodes are cleaned up later on the UI context, so a node that is added
 * again in the meantime keeps its view.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation;
using RALROVO.Diagrams.Wpf.Constraints;
using RALROVO.Diagrams.Wpf.Connections;
using RALROVO.Diagrams.Wpf.Util;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using RALROVO.Diagrams.Graphs.Wpf.ActionsBase.DefaultActionsImplementation;
using DeleteAction = RALROVO.Diagrams.Graphs.Wpf.ActionsBase.DefaultActionsImplementation.DeleteAction;
using RALROVO.Diagrams.Graphs.Wpf.Links;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Extensions;

namespace RALROVO.Diagrams.Graphs.Wpf
{
	public class Graph : DependencyObject, IDisposable
	{
		/// <summary>
		/// One view per model object; an entry lives until the model is removed (for nodes, until
		/// the deferred callback runs) or until Dispose.
		/// </summary>
		private readonly Dictionary<object, DiagramElementBase> m_LogicToGraphicsMap = new Dictionary<object, DiagramElementBase>();
		/// <summary>
		/// True while InitDiagram replays the existing items, so the factory's OnViewsChanged runs
		/// once at the end rather than once per element.
		/// </summary>
		private bool m_SkipOnViewsChanged;

		private IDisposable m_Subscription;

		/// <summary>
		/// Removed node models whose posted cleanup has not run yet; a model that is added again is
		/// taken out of this set, which cancels its cleanup.
		/// </summary>
		private readonly HashSet<object> m_PendingNodeCleanups = new HashSet<object>();

		private DiagramComponent m_Diagram;
		private ILogicalGraphModel m_UnderlayGraph;

		private Type m_DefaultLinkType;
		public ILogicalGraphModel UnderlayGraph
		{
			get { return m_UnderlayGraph; }
			internal set
			{
				if (value != UnderlayGraph)
				{
					m_UnderlayGraph = value;
				}
			}
		}

		public DiagramComponent DiagramComponent
		{
			get { return m_Diagram; }
			private set { m_Diagram = value; }
		}

		public Func<ILogicalLinkModel> LinkFactory { get; private set; }

		private readonly GraphViewFactory m_ViewFactory;

		private LayerBase m_GraphLayer;

		/// <summary>
		/// On first read without an assigned layer, this falls back to the first layer of the
		/// diagram tree, so DiagramComponent must already be set.
		/// </summary>
		public LayerBase GraphLayer
		{
			get
			{
				if (m_GraphLayer == null)
				{
					m_GraphLayer = DiagramComponent.DiagramTree.Layers[0];
				}

				return m_GraphLayer;
			}
			set
			{
				m_GraphLayer = value;
			}
		}

		/// <summary>
		/// Read-only attached property on DiagramComponent, so only this class can set it through
		/// the key; InitDiagram sets it and GetGraph reads it.
		/// </summary>
		private static readonly DependencyPropertyKey GraphKey;

		public static readonly DependencyProperty GraphProperty;

		static Graph()
		{
			GraphKey = DependencyProperty.RegisterAttachedReadOnly(nameof(Graph), typeof(Graph), typeof(DiagramComponent),
				new PropertyMetadata(null, null, GraphCoertion));
			GraphProperty = GraphKey.DependencyProperty;
		}

		/// <summary>
		/// Only subscribes to the three collections; existing items are not shown until InitDiagram
		/// replays them.
		/// </summary>
		public Graph(ILogicalGraphModel ugraph, GraphViewFactory factory = null, Func<ILogicalLinkModel> linkFactory = null)
		{
			try
			{
				UnderlayGraph = ugraph;
				m_DefaultLinkType = typeof(BezierLinkGeometry);
				m_ViewFactory = factory ?? new GraphViewFactory();

				LinkFactory = linkFactory ?? (() => new LogicalLinkModel());
				IDisposable NodeSubscription;

				IDisposable PortsSubscription = UnderlayGraph.Ports.AddCollectionChangedHandler((added) =>
				{
					OnElementAdded(added);
				},
				removed =>
				{
					OnElementRemoved(removed);
				}, () => { });

				NodeSubscription = UnderlayGraph.Nodes
					.AddCollectionChangedHandler(added => { OnElementAdded(added); }, removed => { OnElementRemoved(removed); },
						() => { });

				IDisposable LinkSubscription = UnderlayGraph.Links.AddCollectionChangedHandler((added) =>
				{
					OnElementAdded(added);
				}, removed =>
				{
					{
						OnElementRemoved(removed);
					}
				}, () => { });

				// The three handles are combined so that Dispose detaches them all at once.
				m_Subscription = CompoundDisposable.Create(NodeSubscription, LinkSubscription, PortsSubscription);
			}
			catch (Exception)
			{
			}

		}

		public void AddModels(IObservableEnumerable<object> models)
		{
			// The handler is attached before the existing items are replayed, so items added later
			// are also shown; Dispose detaches the handlers of every call.
			m_NotesSubscription = CompoundDisposable.Create(m_NotesSubscription, models.AddCollectionChangedHandler(added => { OnElementAdded(added); },
				removed => { OnElementRemoved(removed); }, () => { }));
			// Each replayed item needs the diagram to be attached, just as live additions do.
			foreach (object model in models)
			{
				OnElementAdded(model);
			}
		}

		private IDisposable m_NotesSubscription;

		public IViewModel GetAbstractGraphViewFor(object model)
		{
			return m_ViewFactory.GetAbstractGraphViewFor(model);
		}

		/// <summary>
		/// Returns the cached view or creates and stores one; a null model gives null, which lets
		/// OnElementAdded chain the overloads with ??.
		/// </summary>
		public GraphicalNode GetViewFor(ILogicalNodeModel model)
		{
			if (model != null)
				return (GraphicalNode)m_LogicToGraphicsMap.GetCreate(model,
				() => m_ViewFactory.GetViewFor(this, model));

			return null;
		}

		public GraphicalLink GetViewFor(ILogicalLinkModel model)
		{
			if (model != null)
				return (GraphicalLink)m_LogicToGraphicsMap.GetCreate(model,
				() => m_ViewFactory.GetViewFor(this, model));

			return null;
		}

		public GraphicalPort GetViewFor(ILogicalPortModel model)
		{
			if (model != null)
				return (GraphicalPort)m_LogicToGraphicsMap.GetCreate(model,
				() => m_ViewFactory.GetViewFor(this, model));

			return null;
		}

		/// <summary>
		/// Fallback for models that match none of the logical interfaces, such as items passed to
		/// AddModels.
		/// </summary>
		public GraphicalObject GetViewFor(object model)
		{
			if (model != null)
				return (GraphicalObject)m_LogicToGraphicsMap.GetCreate(model,
				() => m_ViewFactory.GetViewFor(this, model));

			return null;
		}

		/// <summary>
		/// The returned link is not put into m_LogicToGraphicsMap here.
		/// </summary>
		public GraphicalLink CreateFakeLink()
		{
			return m_ViewFactory.GetFakeLink(this);
		}

		#region support methods
		/// <summary>
		/// Throws when either argument is null, when the graph already has a diagram, or when the
		/// diagram already has a graph; existing items are replayed in the order ports, nodes,
		/// links.
		/// </summary>
		public static void InitDiagram(DiagramComponent dg, Graph graph, IMoveAction nodeMoveAction = null,
			IRotateAction nodeRotateAction = null, ILinkAction linkAction = null, IDeleteAction deleteAction = null)
		{
			if (graph == null || dg == null)
			{
				throw new ArgumentNullException();
			}
			graph.m_SkipOnViewsChanged = true;
			if (graph.DiagramComponent != null)
			{
				throw new ArgumentException("provided graph already has associated diagram");
			}
			if (GetGraph(dg) != null)
			{
				throw new ArgumentException("provided DiagramComponent is already associated with graph");
			}

			// From here on, GetGraph(dg) finds this graph, so a second InitDiagram on the same
			// diagram throws.
			dg.SetValue(GraphKey, graph);
			graph.DiagramComponent = dg;

			foreach (ILogicalPortModel port in graph.UnderlayGraph.Ports)
			{
				graph.OnElementAdded(port);
			}

			foreach (ILogicalNodeModel node in graph.UnderlayGraph.Nodes)
			{
				graph.OnElementAdded(node);
			}

			foreach (ILogicalLinkModel link in graph.UnderlayGraph.Links)
			{
				graph.OnElementAdded(link);
			}
			graph.m_SkipOnViewsChanged = false;
			graph.m_ViewFactory.OnViewsChanged(graph);

			// Each slot takes the supplied action or a default one; move and rotate are registered
			// for GraphicalNode, while link and delete are registered for the whole diagram.
			if (nodeMoveAction == null)
			{
				ActionsResolver.AddActions(dg, typeof(GraphicalNode),
					new List<IAction> { new SimpleNodeMoveAction() });
			}
			else
			{
				ActionsResolver.AddActions(dg, typeof(GraphicalNode),
					new List<IAction> { nodeMoveAction });
			}
			if (nodeRotateAction == null)
			{
				ActionsResolver.AddActions(dg, typeof(GraphicalNode),
					new List<IAction> { new SimpleNodeRotateAction() });
			}
			else
			{
				ActionsResolver.AddActions(dg, typeof(GraphicalNode),
					new List<IAction> { nodeRotateAction });
			}
			if (linkAction == null)
			{
				ActionsResolver.AddActions(dg, new List<IAction> { new LinkAction() });
			}
			else
			{
				ActionsResolver.AddActions(dg, new List<IAction> { linkAction });
			}
			if (deleteAction == null)
			{
				ActionsResolver.AddActions(dg, new List<IAction> { new DeleteAction() });
			}
			else
			{
				ActionsResolver.AddActions(dg, new List<IAction> { deleteAction });
			}
		}
		#endregion

		#region implementation
		/// <summary>
		/// The as casts give null for interfaces the model lacks, and each overload returns null
		/// for null, so the first match in the order link, node, port wins and anything else takes
		/// the object overload. For example, a node model yields null from the link overload and a
		/// GraphicalNode from the node overload.
		/// </summary>
		private void OnElementAdded(object added)
		{
			var LinkModel = added as ILogicalLinkModel;
			var NodeModel = added as ILogicalNodeModel;
			var PortModel = added as ILogicalPortModel;
			DiagramElementBase GraphicsElement = null;
			// A node removed and added again before its posted cleanup runs is taken out of the
			// pending set, so the callback skips it and GetViewFor returns the same cached view.
			m_PendingNodeCleanups.Remove(added);

			GraphicsElement = GetViewFor(LinkModel) ??
			               GetViewFor(NodeModel) ??
			               GetViewFor(PortModel) ??
			               (DiagramElementBase)GetViewFor(added);

			GraphLayer.AddElement(GraphicsElement);
			if (!m_SkipOnViewsChanged)
			{
				m_ViewFactory.OnViewsChanged(this);
			}
		}

		/// <summary>
		/// The view leaves the selection and the layer at once; for a node, the map entry and the
		/// disposal wait for a callback posted to the UI context, while other models are dropped
		/// and disposed immediately.
		/// </summary>
		private void OnElementRemoved(object removed)
		{
			var LinkModel = removed as ILogicalLinkModel;
			var NodeModel = removed as ILogicalNodeModel;
			var PortModel = removed as ILogicalPortModel;
			DiagramElementBase GraphicsElement = null;

			GraphicsElement = GetViewFor(LinkModel) ??
			               GetViewFor(NodeModel) ??
			               GetViewFor(PortModel) ??
			               (DiagramElementBase)GetViewFor(removed);

			DiagramComponent.LogicalSelection.Remove(GraphicsElement);
			GraphLayer.RemoveElement(GraphicsElement);

			if (NodeModel != null)
			{
				m_PendingNodeCleanups.Add(removed);
				GlobalContext.UIContext.PostInContext(state =>
				{
					// The state tuple carries the view and its model into the callback.
					var tuple = (Tuple<DiagramElementBase, object>)state;
					// Cleanup runs only if the model was not added again meanwhile and the map still
					// holds it, so an element is never cleaned up twice.
					if (m_PendingNodeCleanups.Remove(tuple.Item2) && m_LogicToGraphicsMap.Remove(tuple.Item2))
					{
						CleanupGraphicalElement(tuple.Item1);
					}
				}, Tuple.Create(GraphicsElement, removed));
			}
			else
			{
				if (m_LogicToGraphicsMap.Remove(removed))
				{
					CleanupGraphicalElement(GraphicsElement);
				}
			}

			// Unlike OnElementAdded, this always notifies the factory, including for every
			// removal.
			m_ViewFactory.OnViewsChanged(this);
		}

		/// <summary>
		/// Snapshot of the views; it still holds removed nodes whose deferred cleanup has not run.
		/// </summary>
		public DiagramElementBase[] GetDiagramElements()
		{
			return m_LogicToGraphicsMap.Values.ToArray();
		}
		#endregion

		#region dispose methods
		/// <summary>
		/// Both the view and its DataContext are disposed when they implement IDisposable.
		/// </summary>
		private void CleanupGraphicalElement(DiagramElementBase graphics)
		{
			if (graphics is IDisposable)
				((IDisposable)graphics).Dispose();
			if (graphics.DataContext is IDisposable)
				((IDisposable)graphics.DataContext).Dispose();
		}

		/// <summary>
		/// Subscriptions are detached first so no new elements arrive. The map is copied and
		/// cleared before cleanup, so any node callback still posted finds no map entry and does
		/// not dispose its view a second time.
		/// </summary>
		public void Dispose()
		{
			if (m_Subscription != null)
			{
				m_Subscription.Dispose();
			}
			if (m_NotesSubscription != null)
			{
				m_NotesSubscription.Dispose();
			}

			var listToDispose = m_LogicToGraphicsMap.ToArray();
			m_LogicToGraphicsMap.Clear();
			foreach (var viewModelItem in listToDispose)
			{
				CleanupGraphicalElement(viewModelItem.Value);
			}
		}
		#endregion


		/// <summary>
		/// Returns null for an object that has no graph attached.
		/// </summary>
		public static Graph GetGraph(DependencyObject obj)
		{
			return (Graph)obj.GetValue(GraphKey.DependencyProperty);
		}

		private static object GraphCoertion(DependencyObject o, object value)
		{
			return (Graph)value;
		}

	}
}
