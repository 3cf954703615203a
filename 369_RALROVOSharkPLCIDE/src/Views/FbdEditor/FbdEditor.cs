/*
 * Hosts the view-model for the function block diagram editor. It builds a diagram component around
 * an FbdGraph with a ladder layer, a graph layer, interaction tools and background decorations,
 * then keeps it in step with the model, the editing mode and debugging. Change notifications from
 * the document context, the undo manager, the editing mode, the debug scope, breakpoints and
 * runtime values all feed a few refresh methods. Most of these set a volatile flag and queue one
 * dispatcher callback, so a burst of events collapses into a single deferred pass. Ladder and
 * schema extents are recomputed from element rectangles measured in 20-unit slots. Dispose
 * releases the subscriptions and the lookup under a lock that deferred tool refreshes also take.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.Diagrams;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.DecorationsBase;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.Utilities;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.Solution.Events;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools;
using Microsoft.Practices.Composite.Presentation.Events;
using BitmapCache = RALROVO.Controls.Wpf.BitmapCache;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
	public class FbdEditor : ModelViewModel<FbdGraph>, ICommandable, IFocusable, IGuiContextProvider, IActivable, IDisposable
	{
		public const int FBD_GRID_HORIZONTAL_SPACING = 20;

		public const int FBD_GRID_VERTICAL_SPACING = 20;

		/// <summary>
		/// Same value as the literal margin that DeferredInvalidateLadders adds on each side of
		/// call nodes when it widens the schema.
		/// </summary>
		public const int FBD_LADDER_WIDTH = 80;

		public const int FBD_SCHEMA_MINWIDTH = 320;

		public const int FBD_SCHEMA_MINHEIGHT = 240;

		public const string LadderLayerName = "ladderLayer";

		public const string GraphLayerName = "layer";
       
		/// <summary>
		/// Set once in the static constructor and read by every instance constructor to find the
		/// commands assigned to the document's definition.
		/// </summary>
		private static DefinitionManager m_DefinitionManager;

		/// <summary>
		/// Volatile because Dispose swaps it to null with Interlocked.CompareExchange. Handlers
		/// copy it to a local and skip their work when it is null.
		/// </summary>
		private volatile LookupBase m_Lookup;

		private IDisposable m_ParentSubscription;

		private readonly IDisposable m_ModeChangedSubscription;

		private IDisposable m_RuntimeValuesAddedSubscription;

		private IDisposable m_DebugScopeChangedSubscription;

		private IDisposable m_LookupSubscription;

		private IDisposable m_BreakpointsChangedSubscription;

		private UndoManager m_ObservedUndoManager;

		/// <summary>
		/// RefreshLayoutWeakDelegate wraps RefreshLayoutDelegate and is the handler attached to the
		/// undo manager's UndoFinished and RedoFinished events.
		/// </summary>
		private Action RefreshLayoutWeakDelegate;

		private Action RefreshLayoutDelegate;

		private readonly Lazy<FbdOverview> m_Overview;

		private DiagramTreeLayer m_GraphLayer;

		private FbdGraph m_FbdGraph;

		private DiagramTreeLayer m_LadderLayer;

		/// <summary>
		/// These four flags coalesce requests. While a flag is true, further calls to the matching
		/// Refresh or Invalidate method queue nothing.
		/// </summary>
		private volatile bool m_InvalidateLaddersIssued;

		private volatile bool m_RefreshLayoutIssued;

		private volatile bool m_RefreshAfterModeChangedIssued;

		private volatile bool m_RefreshToolModeIssued;

		private LockingObject m_LockingObject;

		private IDisposable m_LockingObjectSubscription;

		private BitmapSource m_Icon;

		private bool m_IsDisposed;

		private readonly object m_DisposeLock = new object();

		/// <summary>
		/// Breakpoints reported by the graph itself. RefreshBreakpoints groups them by line.
		/// </summary>
		public IEnumerable<Breakpoint> CurrentBreakpoints
		{
			get
			{
				return base.WrappedItem.GetCurrentBreakpoints();
			}
		}

		/// <summary>
		/// Clears the debug marker on all nodes first, so leaving remote debug mode or losing a
		/// valid scope leaves no node marked.
		/// </summary>
		private void RefreshCurrentDebugState()
		{
			foreach (FbdNode node in base.WrappedItem.Nodes)
			{
				node.Set(FbdModelProperties.IsCurrentDebugNode, false);
			}
			if (EditingModes.RemoteDebug.IsCurrent() && base.WrappedItem.GetDebugScope().GetIsValid())
			{
				Tuple<int[], WeakReferenceKey<FbdNode>[]> nodeMap = base.WrappedItem.Get(FbdModelProperties.CodeExtent2NodeMap);
				FbdNode fbdNode = null;
				if (nodeMap != null)
				{
					// The map is sorted by code line; an exact hit uses that node, otherwise ~index
					// is the insertion point and the entry just before it owns the line. Example:
					// keys {0,10,25}, line 12 gives ~index = 2, so the node at index 1 is chosen. A
					// line before the first key leaves no node marked.
					int index = Array.BinarySearch(nodeMap.Item1, base.WrappedItem.GetDebugScope().Line);
					if (index >= 0)
					{
						fbdNode = nodeMap.Item2[index].Target;
					}
					else if (index < 0 && ~index >= 1)
					{
						fbdNode = nodeMap.Item2[~index - 1].Target;
					}
				}
				if (fbdNode != null)
				{
					fbdNode.Set(FbdModelProperties.IsCurrentDebugNode, true);
				}
			}
		}

		private void RefreshBreakpoints()
		{
			foreach (FbdNode node in base.WrappedItem.Nodes)
			{
				node.Set(FbdModelProperties.IsBreakpointNode, false);
			}
			IGrouping<int, Breakpoint>[] breakpoints = CurrentBreakpoints.GroupBy((Breakpoint _b) => _b.Line).ToArray();
			Tuple<int[], WeakReferenceKey<FbdNode>[]> nodeMap = base.WrappedItem.Get(FbdModelProperties.CodeExtent2NodeMap);
			if (nodeMap == null)
			{
				return;
			}
			foreach (IGrouping<int, Breakpoint> grouping in breakpoints)
			{
				grouping.ToArray();
				int key = grouping.Key;
				FbdNode fbdNode = null;
				int index = Array.BinarySearch(nodeMap.Item1, key - 1);
				if (index >= 0)
				{
					fbdNode = nodeMap.Item2[index].Target;
				}
				else if (index < 0 && ~index >= 1)
				{
					fbdNode = nodeMap.Item2[~index - 1].Target;
				}
				if (fbdNode != null)
				{
					fbdNode.Set(FbdModelProperties.IsBreakpointNode, true);
				}
			}
		}

		/// <summary>
		/// Appends the code version in parentheses only when a version exists, is not None and
		/// differs from CodeVersion.Zero; otherwise it shows the bare parent name.
		/// </summary>
		public string Name
		{
			get
			{
				CodeVersion codeVersion = CodeUnitProperties.VersionProperty.Get(base.WrappedItem.Parent);
				if (codeVersion != null && !codeVersion.IsNone && codeVersion != CodeVersion.Zero)
				{
					return SH.Format(GT._("{0} ({1})"), ItemProperties.NameProperty.Get(base.WrappedItem.Parent), codeVersion.ToString());
				}
				return ItemProperties.NameProperty.Get(base.WrappedItem.Parent);
			}
		}

		/// <summary>
		/// Loaded from the bitmap cache on first access and kept for later calls.
		/// </summary>
		public BitmapSource Icon
		{
			get
			{
				if (object.ReferenceEquals(m_Icon, null))
				{
					m_Icon = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/file_16_enabled.png", BitmapCachingOptions.None, true);
				}
				return m_Icon;
			}
		}

		/// <summary>
		/// Editing is locked in any mode other than Default, and also while the unit's locking
		/// object reports a lock. Both sources raise a property change for IsLocked.
		/// </summary>
		public bool IsLocked
		{
			get
			{
				return !EditingModes.Default.IsCurrent() || m_LockingObject.IsLocked;
			}
		}

		public bool HasChange
		{
			get
			{
				return base.WrappedItem.HasChange;
			}
		}

		public FbdOverview Overview
		{
			get
			{
				return m_Overview.Value;
			}
		}

		public DiagramComponent dgMain { get; private set; }

		public FbdEditor(FbdGraph doc)
			: this(doc, false)
		{
		}

		/// <summary>
		/// Builds the whole diagram and wires every notification. The setup must run before the
		/// one-shot LayoutUpdated handler at the end performs the first layout and tool refresh.
		/// </summary>
		public FbdEditor(FbdGraph doc, bool ForPrint = false)
			: base("editor", doc)
		{
			m_FbdGraph = doc;
			m_Overview = new Lazy<FbdOverview>(() => new FbdOverview(doc));
			// The editor and the document are both registered as contexts, so commands can resolve
			// against either.
			base.ContextsList.Add(this);
			base.ContextsList.Add(doc);
			base.CommandList.AddRange(m_DefinitionManager.GetDefinition(doc).AssignedCommands.Select((ICommandPrototype cmd) => cmd.GetCommandInstance(doc)));
			// Each editor gets its own composite lookup. The interaction tool's lookup is added to
			// it as a child, and OnFocused adds it to the UI context lookup.
			m_Lookup = GlobalContext.LookupManager.GetLookup(this, (FbdEditor x) => new CompositeLookup(), true);
			dgMain = new DiagramComponentEx();
			ActionsResolver.SetActions(dgMain, new List<IAction>
			{
				new PasteAction(),
				new CopyAction(),
				new RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation.ZoomAction(),
				new RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation.RubberBandAction(),
				new DefaultSelectAction(),
				new RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation.PanAction()
			});
			ActionsResolver.SetActions(dgMain, typeof(RALROVO.Diagrams.Graphs.Wpf.GraphicalNode), new List<IAction>
			{
				new RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation.ScaleAction(),
				new RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation.RotateAction()
			});
			ActionsResolver.SetActions(dgMain, typeof(RALROVO.Diagrams.Graphs.Wpf.GraphicalObject), new List<IAction>
			{
				new FbdNoteMoveAction(),
				new FbdNoteResizeAction()
			});
			// Ports can only be dragged vertically.
			ActionsResolver.SetActions(dgMain, typeof(RALROVO.Diagrams.Graphs.Wpf.GraphicalPort), new List<IAction>
			{
				new SimplePortMoveAction
				{
					AllowMoveHorizontally = false
				}
			});
			// The 20-unit grid matches the slot height used by DeferredInvalidateLadders.
			DiagramComponent.SetGrid(dgMain, new Grid(new Point(0.0, 0.0), 20f));
			m_LadderLayer = new DiagramTreeLayer();
			m_GraphLayer = new DiagramTreeLayer();
			dgMain.DiagramTree.AddLayer(m_LadderLayer, "ladderLayer");
			dgMain.DiagramTree.AddLayer(m_GraphLayer, "layer");
			dgMain.TreeMargins = default(Thickness);
			dgMain.ZoomedTreeMargins = new Thickness(20.0);
			dgMain.DiagramInteraction = new GraphDefaultMultiTool();
			m_Lookup.AddChild(GlobalContext.LookupManager.GetLookup(dgMain.DiagramInteraction, true));
			Graph graph = new Graph(base.WrappedItem, new FbdEditorViewFactory(this), () => new FbdLink());
			graph.GraphLayer = m_GraphLayer;
			Graph.InitDiagram(dgMain, graph, new FbdNodeMoveAction(), null, null, new FbdDeleteAction());
			graph.AddModels(base.WrappedItem.Notes);
			// Two ladders, left and right, share the ladder layer. DeferredInvalidateLadders
			// updates both of them with the same slot range.
			Ladder ladder = new Ladder(new FbdEditorViewFactory(this), LadderType.Left, doc, graph);
			ladder.SetResourceReference(DiagramElementBase.BackgroundProperty, "FBD_LadderBackground");
			ladder.SetResourceReference(DiagramElementBase.BorderBrushProperty, "FBD_LadderForeground");
			m_LadderLayer.AddElement(ladder);
			ladder = new Ladder(new FbdEditorViewFactory(this), LadderType.Right, doc, graph);
			ladder.SetResourceReference(DiagramElementBase.BackgroundProperty, "FBD_LadderBackground");
			ladder.SetResourceReference(DiagramElementBase.BorderBrushProperty, "FBD_LadderForeground");
			m_LadderLayer.AddElement(ladder);
			BorderDecoration borderDecoration = new BorderDecoration();
			borderDecoration.SetResourceReference(BorderDecoration.OuterAreaBrushProperty, "FBD_Background");
			dgMain.ToolUnderlay.Children.Add(borderDecoration);
			BackgroundDecoration backgroundDecoration = new BackgroundDecoration();
			backgroundDecoration.SetResourceReference(BackgroundDecoration.BrushProperty, "FBD_CanvasDesign");
			dgMain.ToolUnderlay.Children.Add(backgroundDecoration);
			// Removing the selection templates hides the default selection overlay and underlay
			// adorners.
			dgMain.LogicalSelection.Overlay.Template = null;
			dgMain.LogicalSelection.Underlay.Template = null;
			m_Lookup.SetValue("ActiveDocument", base.WrappedItem);
			m_Lookup.SetValue("ISelectable", new object[] { base.WrappedItem.Parent });
			// Keeps something selectable at all times. If the selection holds no FbdNode, no
			// FbdNote and no Item, it falls back to the graph's parent. If it holds a node or note
			// together with an Item, it is cleared. The change runs inside a transaction on the
			// global lookup.
			m_LookupSubscription = m_Lookup.Subscribe("ISelectable", delegate(IEnumerable<object> selected, NotifyCollectionChangedEventArgs args)
			{
				LookupBase lookupBase = m_Lookup;
				if (lookupBase != null)
				{
					using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
					{
						if (selected.OfType<FbdNode>().FirstOrDefault() == null && selected.OfType<FbdNote>().FirstOrDefault() == null)
						{
							if (selected.OfType<Item>().FirstOrDefault() == null)
							{
								lookupBase.SetValue("ISelectable", new object[] { base.WrappedItem.Parent });
							}
						}
						else if (selected.OfType<Item>().FirstOrDefault() != null)
						{
							lookupBase.SetValue("ISelectable", new object[0]);
						}
					}
				}
			});
			m_LockingObject = CodeUnitProperties.LockingObjectProperty.Get(doc.Parent);
			RefreshLayoutDelegate = RefreshLayout;
			RefreshLayoutWeakDelegate = WeakDelegate.Create(RefreshLayoutDelegate);
			// Mode changes are handled on the publisher's thread. Every step here either only sets
			// model flags or defers its UI work to the dispatcher.
			m_ModeChangedSubscription = ApplicationEvents.EditingModeChangedEvent.Subscribe(delegate
			{
				RefreshBreakpoints();
				RefreshCurrentDebugState();
				RefreshAfterModeChanged();
				RaisePropertyChanged("IsLocked");
				RefreshToolMode();
			}, ThreadOption.PublisherThread);
			// Runtime values are delivered on the UI thread because OnRuntimeValuesAdded touches
			// views directly.
			m_RuntimeValuesAddedSubscription = CodeModelEvents.RuntimeInfoManagerValuesAddedEvent.Subscribe(OnRuntimeValuesAdded, ThreadOption.UIThread);
			m_LockingObjectSubscription = m_LockingObject.AddPropertyChangedHandler(_ =>
			{
				RaisePropertyChanged("IsLocked");
			}, "IsLocked");
			// A new debug scope changes which values and which node are current, so views and the
			// debug marker are refreshed.
			m_DebugScopeChangedSubscription = doc.AddPropertyChangedHandler(_ =>
			{
				RefreshAfterModeChanged();
				RefreshCurrentDebugState();
			}, WatchingProperties.DebugScopeProperty.Name);
			m_BreakpointsChangedSubscription = GlobalContext.LookupManager.GlobalLookup.Subscribe("breakpoints", delegate(IEnumerable<Breakpoint> s, NotifyCollectionChangedEventArgs args)
			{
				RefreshBreakpoints();
			});
			m_ParentSubscription = ((INotifyPropertyChanged)base.WrappedItem.Parent).AddPropertyChangedHandler(_ =>
			{
				RaisePropertyChanged("Name");
			}, "Name");
			// Only a SolutionDocumentContext reports property changes to OnChange; other contexts
			// get no such handler.
			SolutionDocumentContext solutionDocumentContext = ((IDocumentContextAware)doc).Context as SolutionDocumentContext;
			if (solutionDocumentContext != null)
			{
				solutionDocumentContext.ChangeOccured += OnChange;
			}
			// Initial sync: bind the undo manager, compute ladder bounds right away rather than
			// deferred, then apply breakpoint and debug markers.
			UpdateUndoBinding();
			DeferredInvalidateLadders();
			RefreshBreakpoints();
			RefreshCurrentDebugState();
			EventHandler layoutUpdatedDelegate = null;
			// The handler removes itself, so it runs only on the first layout pass. That first
			// pass is when link geometry and tool mode are first refreshed.
			layoutUpdatedDelegate = delegate
			{
				dgMain.LayoutUpdated -= layoutUpdatedDelegate;
				RefreshLayout();
				RefreshToolMode();
			};
			dgMain.LayoutUpdated += layoutUpdatedDelegate;
		}

		/// <summary>
		/// Ignores values from any controller other than the one in the current debug scope
		/// (compared by reference). Otherwise it pushes the values to every node, object and port
		/// view in the graph.
		/// </summary>
		private void OnRuntimeValuesAdded((Item Controller, IReadOnlyDictionary<SectionMapKey, VariableValueNode> Variables) args)
		{
			DebugScope debugScope = WatchingProperties.DebugScopeProperty.Get(m_FbdGraph);
			if (debugScope != null && object.ReferenceEquals(debugScope.Controller, args.Controller))
			{
				VariableModelReference scopeRef = debugScope.ScopeRef;
				foreach (DiagramElementBase diagramElement in Graph.GetGraph(dgMain).GetDiagramElements())
				{
					GraphicalNode graphicalNode = diagramElement as GraphicalNode;
					if (graphicalNode != null)
					{
						UpdateView(args.Controller, args.Variables, scopeRef, graphicalNode.AbstractView);
						continue;
					}
					GraphicalObject graphicalObject = diagramElement as GraphicalObject;
					if (graphicalObject != null)
					{
						UpdateView(args.Controller, args.Variables, scopeRef, graphicalObject.AbstractView);
						continue;
					}
					GraphicalPort graphicalPort = diagramElement as GraphicalPort;
					if (graphicalPort != null)
					{
						UpdateView(args.Controller, args.Variables, scopeRef, graphicalPort.AbstractView);
					}
				}
			}
		}

		/// <summary>
		/// A port resolves its variable within the debug scope and uses the parent variable if
		/// there is one. The value is looked up by section map key. A node only re-reads its cached
		/// variable model when the batch holds a value for that key.
		/// </summary>
		private static void UpdateView(Item controller, IReadOnlyDictionary<SectionMapKey, VariableValueNode> variables, VariableModelReference scopeRef, IViewModel view)
		{
			PortView portView = view as PortView;
			if (portView != null)
			{
				VariableModel variableModel = portView.WrappedItem.GetVariableModel(scopeRef)?.Element?.VariableModelParentOrSelf;
				if (variableModel != null)
				{
					SectionMapKey sectionMapKey = variableModel.GetSectionMapKey();
					VariableValueNode valueNode;
					if (variables.TryGetValue(sectionMapKey, out valueNode))
					{
						portView.UpdateVariableRuntimeInfo(controller, variableModel, valueNode);
					}
				}
			}
			NodeView nodeView = view as NodeView;
			if (nodeView != null)
			{
				VariableModel variableModel2 = nodeView.CachedVariableModel?.VariableModelParentOrSelf;
				if (variableModel2 != null)
				{
					SectionMapKey sectionMapKey2 = variableModel2.GetSectionMapKey();
					VariableValueNode valueNode;
					if (variables.TryGetValue(sectionMapKey2, out valueNode))
					{
						nodeView.UpdateVariableModel(false);
					}
				}
			}
		}

		/// <summary>
		/// Changes made while undo or redo runs are ignored here; the layout is refreshed through
		/// the UndoFinished and RedoFinished handlers instead. A LadderOrder change only matters
		/// for objects attached to a ladder (Ladder non-zero). Ladder, Bounds and node or note
		/// Translation changes always re-measure the ladders.
		/// </summary>
		private void OnChange(PropertyDefinitionBase x, object y, bool undoChanges)
		{
			if (y.GetContext().UndoManager.PerformingUndoRedo)
			{
				return;
			}
			if (FbdEditorProperties.Ladder.Get(y) != 0 && ReferenceEquals(x.BaseProperty, FbdEditorProperties.LadderOrder))
			{
				InvalidateLadders();
				return;
			}
			if (ReferenceEquals(x.BaseProperty, FbdEditorProperties.Ladder))
			{
				InvalidateLadders();
				return;
			}
			if (ReferenceEquals(x.BaseProperty, FbdEditorProperties.Bounds))
			{
				InvalidateLadders();
				return;
			}
			if (ReferenceEquals(x.BaseProperty, FbdEditorProperties.Translation) && y is FbdNode)
			{
				FbdEditorProperties.Bounds.Get(base.WrappedItem);
				Graph.GetGraph(dgMain).GetViewFor((ILogicalNodeModel)(FbdNode)y).Bounds.Inflate(1.0, 1.0);
				InvalidateLadders();
			}
			else if (ReferenceEquals(x.BaseProperty, FbdEditorProperties.Translation) && y is FbdNote)
			{
				InvalidateLadders();
			}
		}

		/// <summary>
		/// Queues one DeferredInvalidateLadders at Loaded priority. The flag is cleared at the end
		/// of that pass, so calls made before it runs queue nothing more.
		/// </summary>
		private void InvalidateLadders()
		{
			if (!m_InvalidateLaddersIssued)
			{
				m_InvalidateLaddersIssued = true;
				dgMain.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)delegate
				{
					DeferredInvalidateLadders();
				});
			}
		}

		/// <summary>
		/// Computes two rectangles. MinimalBounds is derived from content: for a node with Top 45
		/// and Bottom 95, the slots run from 45/20-2=0 to ceil(95/20)=5. That gives Y 0 and Height
		/// max(6*20, 240)=240. Both slot counters start at 0, so slot 0 is always included. Nodes
		/// attached to a ladder add only their LadderOrder and do not affect the width.
		/// </summary>
		private void DeferredInvalidateLadders()
		{
			int minSlot = 0;
			int maxSlot = 0;
			double left = double.PositiveInfinity;
			double right = double.NegativeInfinity;
			foreach (GraphicalNode graphicalNode in m_GraphLayer.Children.OfType<GraphicalNode>())
			{
				if (FbdEditorProperties.Ladder.Get(graphicalNode.WrappedModel) != 0)
				{
					maxSlot = Math.Max(FbdEditorProperties.LadderOrder.Get(graphicalNode.WrappedModel), maxSlot);
					minSlot = Math.Min(FbdEditorProperties.LadderOrder.Get(graphicalNode.WrappedModel), minSlot);
					continue;
				}
				Rect bounds = graphicalNode.Bounds;
				int topSlot = (int)bounds.Top / 20 - 2;
				maxSlot = Math.Max((int)Math.Ceiling(bounds.Bottom / 20.0), maxSlot);
				minSlot = Math.Min(topSlot, minSlot);
				// Call nodes widen the horizontal extent by 80 units on each side.
				if (graphicalNode.GetIsCall())
				{
					left = Math.Min(left, bounds.Left - 80.0);
					right = Math.Max(right, bounds.Right + 80.0);
				}
				else
				{
					left = Math.Min(left, bounds.Left);
					right = Math.Max(right, bounds.Right);
				}
			}
			foreach (GraphicalObject graphicalObject in m_GraphLayer.Children.OfType<GraphicalObject>())
			{
				Rect bounds = graphicalObject.Bounds;
				int topSlot = (int)bounds.Top / 20;
				// Notes use their top slot without the extra two-slot margin that nodes get, and
				// end one slot earlier than ceil(Bottom/20).
				maxSlot = Math.Max((int)Math.Ceiling(bounds.Bottom / 20.0) - 1, maxSlot);
				minSlot = Math.Min(topSlot, minSlot);
				left = Math.Min(left, bounds.Left);
				right = Math.Max(right, bounds.Right);
			}
			// With no elements, left stays greater than right, so X becomes 0 and the infinite
			// difference falls back to the 320 minimum width.
			Rect minimalBounds = new Rect
			{
				Y = minSlot * 20,
				X = ((!(left > right)) ? left : 0.0),
				Height = Math.Max((maxSlot - minSlot + 1) * 20, FBD_SCHEMA_MINHEIGHT),
				Width = Math.Max(right - left, FBD_SCHEMA_MINWIDTH)
			};
			FbdEditorProperties.MinimalBounds.Set(base.WrappedItem, minimalBounds);
			// The slot counters are overwritten here, so the ladders follow the current Bounds,
			// snapped to whole slots. For example, Top 30 and Bottom 250 give slots 1 through 11,
			// so Y is 20 and Height is 220.
			Rect rect = FbdEditorProperties.Bounds.Get(base.WrappedItem);
			maxSlot = (int)rect.Bottom / 20 - 1;
			minSlot = (int)rect.Top / 20;
			rect.Y = minSlot * 20;
			rect.Height = (maxSlot - minSlot + 1) * 20;
			rect.Width = Math.Max(rect.Width, FBD_SCHEMA_MINHEIGHT);
			FbdEditorProperties.ProperBounds.Set(base.WrappedItem, rect);
			foreach (Ladder ladder in m_LadderLayer.Children.OfType<Ladder>())
			{
				ladder.MinSlot = minSlot;
				ladder.MaxSlot = maxSlot;
				ladder.UpdateTransform();
			}
			m_InvalidateLaddersIssued = false;
		}

		/// <summary>
		/// Subscribes only when the context's undo manager is non-null and differs from the one
		/// already observed. It is called again whenever AllowUndo changes.
		/// </summary>
		private void UpdateUndoBinding()
		{
			if (!ReferenceEquals(base.WrappedItem.Context.UndoManager, m_ObservedUndoManager) && base.WrappedItem.Context.UndoManager != null)
			{
				m_ObservedUndoManager = base.WrappedItem.Context.UndoManager;
				m_ObservedUndoManager.UndoFinished += RefreshLayoutWeakDelegate;
				m_ObservedUndoManager.RedoFinished += RefreshLayoutWeakDelegate;
			}
		}

		/// <summary>
		/// Queues one DeferredRefreshLayout at Loaded priority. Further calls are ignored until
		/// that pass clears the flag.
		/// </summary>
		private void RefreshLayout()
		{
			if (!m_RefreshLayoutIssued)
			{
				dgMain.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)delegate
				{
					DeferredRefreshLayout();
				});
				m_RefreshLayoutIssued = true;
			}
		}

		/// <summary>
		/// Clears the flag before it works, so a request raised during the pass schedules another
		/// one. It recomputes the geometry of every link.
		/// </summary>
		private void DeferredRefreshLayout()
		{
			m_RefreshLayoutIssued = false;
			Graph graph = Graph.GetGraph(dgMain);
			foreach (ILogicalLinkModel link in graph.UnderlayGraph.Links)
			{
				graph.GetViewFor(link).UpdateGeometry(null);
			}
		}

		/// <summary>
		/// Does nothing after disposal. DeferredRefreshToolMode checks the disposal flag again
		/// under m_DisposeLock, because Dispose may run between the queueing and the callback.
		/// </summary>
		private void RefreshToolMode()
		{
			if (!m_RefreshToolModeIssued)
			{
				if (m_IsDisposed)
				{
					return;
				}
				dgMain.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)delegate
				{
					DeferredRefreshToolMode();
				});
				m_RefreshToolModeIssued = true;
			}
		}

		private void DeferredRefreshToolMode()
		{
			m_RefreshToolModeIssued = false;
			lock (m_DisposeLock)
			{
				if (m_IsDisposed)
				{
					return;
				}
				(dgMain.DiagramInteraction as GraphDefaultMultiTool)?.OnModeChanged();
			}
		}

		/// <summary>
		/// Only runs for the active editor; OnActivated calls it again on activation. Ports and
		/// nodes are split into batches of 50 queued at Background priority. For example, 120 ports
		/// give the ranges [0,50), [50,100) and [100,120). The flag is set and cleared within this
		/// same call.
		/// </summary>
		private void RefreshAfterModeChanged()
		{
			if (!base.IsActive)
			{
				return;
			}
			if (!m_RefreshAfterModeChangedIssued)
			{
				m_RefreshAfterModeChangedIssued = true;
				Graph graph = Graph.GetGraph(dgMain);
				int batchSize = (EditingModes.RemoteDebug.IsCurrent() ? 50 : 50);
				for (int i = 0; i < graph.UnderlayGraph.Ports.Count; i += batchSize)
				{
					int to = Math.Min(i + batchSize, graph.UnderlayGraph.Ports.Count);
					dgMain.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<int, int, Graph>(DeferredRefreshAfterModeChanged_Ports), i, to, graph);
				}
				for (int j = 0; j < graph.UnderlayGraph.Nodes.Count; j += batchSize)
				{
					int to = Math.Min(j + batchSize, graph.UnderlayGraph.Nodes.Count);
					dgMain.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<int, int, Graph>(DeferredRefreshAfterModeChanged_Nodes), j, to, graph);
				}
				m_RefreshAfterModeChangedIssued = false;
			}
		}

		/// <summary>
		/// Re-checks Count for each index because the port list may shrink before a queued batch
		/// runs. Only visible ports refresh their value.
		/// </summary>
		private void DeferredRefreshAfterModeChanged_Ports(int from, int to, Graph graph)
		{
			IObservableList<ILogicalPortModel> ports = graph.UnderlayGraph.Ports;
			for (int k = from; k < to; k++)
			{
				if (ports.Count > k && ((FbdPort)ports[k]).GetIsVisible())
				{
					((PortView)graph.GetViewFor(ports[k]).AbstractView).RefreshValue();
				}
			}
		}

		/// <summary>
		/// Like the port batches, it skips indexes beyond the current node count. Each node
		/// re-reads its variable model and its commands.
		/// </summary>
		private void DeferredRefreshAfterModeChanged_Nodes(int from, int to, Graph graph)
		{
			IObservableList<ILogicalNodeModel> nodes = graph.UnderlayGraph.Nodes;
			for (int k = from; k < to; k++)
			{
				if (nodes.Count > k)
				{
					GraphicalNode graphicalNode = graph.GetViewFor(nodes[k]);
					(graphicalNode.AbstractView as NodeView).UpdateVariableModel(false);
					(graphicalNode.AbstractView as NodeView).UpdateCommands(false);
				}
			}
		}

		/// <summary>
		/// Forwards every model property change. An AllowUndo change may bring a new undo manager,
		/// and a Bounds change moves the ladders.
		/// </summary>
		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
			if (propertyName == "AllowUndo")
			{
				UpdateUndoBinding();
			}
			else if (propertyName == FbdEditorProperties.Bounds.Name)
			{
				InvalidateLadders();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnFocused()
		{
			LookupBase lookupBase = m_Lookup;
			if (lookupBase != null)
			{
				GlobalContext.LookupManager.UIContextLookup.AddChild(lookupBase);
			}
		}

		protected override void OnActivated()
		{
			RefreshAfterModeChanged();
		}

		/// <summary>
		/// The flag is set under m_DisposeLock, so a second call returns at once and a queued tool
		/// refresh sees the disposal.
		/// </summary>
		public void Dispose()
		{
			lock (m_DisposeLock)
			{
				if (m_IsDisposed)
				{
					return;
				}
				m_IsDisposed = true;
			}
			if (m_LookupSubscription != null)
			{
				m_LookupSubscription.Dispose();
				m_LookupSubscription = null;
			}
			// Swaps the lookup to null so that handlers reading m_Lookup afterwards skip their
			// work.
			LookupBase lookupBase = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
			if (lookupBase != null)
			{
				GlobalContext.LookupManager.UIContextLookup.RemoveChild(lookupBase);
			}
			(Graph.GetGraph(dgMain) as IDisposable)?.Dispose();
			dgMain.DiagramInteraction = null;
			// The overview is disposed only if it was ever created, so disposal does not build one
			// through the lazy value.
			if (m_Overview.IsValueCreated)
			{
				Overview.dgMain.DiagramInteraction = null;
				Overview.Dispose();
			}
			if (m_ParentSubscription != null)
			{
				m_ParentSubscription.Dispose();
				m_ParentSubscription = null;
			}
			m_ModeChangedSubscription.Dispose();
			m_BreakpointsChangedSubscription.Dispose();
			m_DebugScopeChangedSubscription.Dispose();
			m_RuntimeValuesAddedSubscription.Dispose();
			if (m_LockingObjectSubscription != null)
			{
				m_LockingObjectSubscription.Dispose();
				m_LockingObjectSubscription = null;
			}
			SolutionDocumentContext solutionDocumentContext = ((IDocumentContextAware)m_FbdGraph).Context as SolutionDocumentContext;
			if (solutionDocumentContext != null)
			{
				solutionDocumentContext.ChangeOccured -= OnChange;
			}
		}

		/// <summary>
		/// Registers the view classes that pair with each FBD model type under the
		/// "property_provider" key. It also captures the definition manager that instance
		/// constructors use.
		/// </summary>
		static FbdEditor()
		{
			m_DefinitionManager = DefinitionManager.Current;
			ViewsManager.RegisterView<FbdNode, NodeView>("property_provider");
			ViewsManager.RegisterView<FbdPort, PortView>("property_provider");
			ViewsManager.RegisterView<FbdLink, LinkView>("property_provider");
			ViewsManager.RegisterView<FbdNote, NoteView>("property_provider");
		}
	}
}
