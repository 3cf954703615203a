/*
 * Arbitrates routed input among the gesture tools of one diagram component. ConsumeEvent takes
 * each event under a lock and expands it through DiagramComponent.ProcessArgs into the original
 * event and virtual layer events. For each of these it feeds the stacked manipulating gestures,
 * tests and starts new ones, runs or starts a single view gesture, drops stopped gestures and
 * syncs their handles on the tool overlay. Gesture sets live in an observable pool, and the
 * selected set becomes current only during an initial phase with no active manipulator. Command
 * handlers act on the component's logical selection through resolved actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;

namespace RALROVO.Diagrams.Wpf.Tools {
	/// <summary>
	/// Knows all possible gestures and controls a current ictive gesture in given diagram component.
	/// </summary>
	public class GestureToolArbiter : DispatcherObject {

		/// <summary>
		/// Signature of the obsolete SingleClicked and DoubleClicked events, which receive the
		/// first tree-picked element.
		/// </summary>
		public delegate void EditHandler(FrameworkElement clicked, ExecutedRoutedEventArgs args);
		/// <summary>
		/// Handler type of the bubbling ClickEvent and DoubleClickEvent routed events.
		/// </summary>
		public delegate void InteractionHandler(DependencyObject obj, InteractionEventArgs args);

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GestureToolArbiter"/> class.
		/// </summary>
		public GestureToolArbiter() {
			// The pool is observable so that adding or removing a set while a component is
			// attached resets the arbiter and locks or unlocks that set in
			// GestureSetCollectionChanged.
			m_GestureSetPool = new ObservableCollectionImpl<GestureToolSet>();
			m_GestureSetPool.CollectionChanged += GestureSetCollectionChanged;
			// Maps each manipulating gesture of the current set to the handles it currently has on
			// the tool overlay; entries are created in SwitchCurrentSet.
			m_HandlesDictionary = new Dictionary<IGestureTool, IList<HandleBase>>();
			Environment = null;
			// The observer watches rotation, transforms, translation and size on the target it is
			// given. The DiagramComponent setter points it at the selection overlay, and any
			// change repositions handles through OnSelectionChanged.
			SelectionObserver = new BindingObserver();
			(SelectionObserver as BindingObserver).AddBinding(DiagramComponent.RotationProperty);
			(SelectionObserver as BindingObserver).AddBinding(DiagramComponent.GeneralTransformProperty);
			(SelectionObserver as BindingObserver).AddBinding(DiagramComponent.TranslationProperty);
			(SelectionObserver as BindingObserver).AddBinding(FrameworkElement.WidthProperty);
			(SelectionObserver as BindingObserver).AddBinding(FrameworkElement.HeightProperty);
			SelectionObserver.Changed += OnSelectionChanged;		

			// The context menu command only assigns the menu to the component and hooks its open
			// and close events; see ContextMenu.
			MyCommandBindings.Add(new CommandBinding(ApplicationCommands.ContextMenu, ContextMenu));
		}
		#endregion
		#region Custom Events
		/// <summary>
		/// Raised after the eligible manipulating gestures have been tested against an event,
		/// before any of them is started.
		/// </summary>
		public event Action GesturesTested;
		/// <summary>
		/// Raised with each manipulating gesture just before it is pushed and started.
		/// </summary>
		public event Action<IGestureTool> ArbitersChoice;
		/// <summary>
		/// Raised whenever gestures are cleared from the manipulator stack, including calls that
		/// remove none.
		/// </summary>
		public event Action GesturesReset;
		#endregion

		#region Public Properties

		/// <summary>
		/// The set to become current at the next initial phase. The setter rejects a set that is
		/// not in the pool, while null is allowed and leaves no current set after the switch.
		/// </summary>
		protected GestureToolSet SelectedGestureSet {
			get { return m_SelectedGestureSet; }
			set {
				if (value != null && !GesturesSetPool.Contains(value)) {
					throw new ArgumentException("Provided value has not been added into this arbitter therefore it cannot be selected");
				}
				m_SelectedGestureSet = value;
			}
		}
		
		/// <summary>
		/// Assigned only by SwitchCurrentSet; null until a component is attached and the selected
		/// set has been switched in.
		/// </summary>
		public GestureToolSet CurrentGestureSet {
			get { return m_CurrentGestureSet; }
			private set { m_CurrentGestureSet = value; }
		}
	
		public ToolEnvironmentBase Environment {
			get { return m_env; }
			protected set { m_env = value; }
		}
		
		#endregion
		#region Protected Properties

		protected IList<GestureToolSet> GesturesSetPool {
			get { return m_GestureSetPool; }			
		}
		/// <summary>
		/// Null when there is no current set, so callers check CurrentGestureSet or this value
		/// before iterating.
		/// </summary>
		protected IList<IGestureTool> CurrentManipulatingGesturesPool {
			get { return CurrentGestureSet == null ? null :  CurrentGestureSet.ManipulatingGestures; }			
		}
		protected IList<IGestureTool> CurrentViewGesturesPool {
			get { return CurrentGestureSet == null ? null : CurrentGestureSet.ViewGestures; }			
		}
		protected IList<CommandBinding> MyCommandBindings {
			get { return m_CommBindings; }
		}	

		protected IList<InputBinding> MyInputBindings {
			get { return m_InputBindings; }
		}
		
		#endregion
		#region IGestureHandler implementation

		public DiagramComponent DiagramComponent {
			get { return m_DiagramComponentEnv; }

			// Runs under the processing lock so it cannot interleave with ConsumeEvent. Moving
			// away from a component first resets gestures and removes handles from it, then every
			// pooled set is given the new value, null included.
			internal set {
				Monitor.Enter(m_ProcessingLocker);
				try {
					if(DiagramComponent != value) {
						if(DiagramComponent != null) {
							Reset();
						}
						m_DiagramComponentEnv = value;
						InitAllSetComponent(DiagramComponent);
						if(DiagramComponent != null) {
							SelectionObserver.Target = DiagramComponent.LogicalSelection.Overlay;
							Environment = new ToolEnvironment(DiagramComponent);
							InitCurrentSetEnvironment(Environment);
							// Switches the selected set in at once, so its handles appear before
							// the first input event.
							PerformInitialPhase();
						} else {
							Environment = null;
							SelectionObserver.Target = null;
						}
					}
				} finally {
					Monitor.Exit(m_ProcessingLocker);
				}
			}
		}

		/// <summary>
		/// Returned as read-only wrappers; subclasses add entries through MyCommandBindings and
		/// MyInputBindings.
		/// </summary>
		public ICollection CommandBindings {
			get { return m_CommBindings.AsReadOnly(); }
		}
		public ICollection InputBindings {
			get { return m_InputBindings.AsReadOnly(); }
		}

		public DiagramContextMenu DiagramContextMenu {
			get { return m_diagramContextMenu; }
			set { m_diagramContextMenu = value; }
		}
		#endregion
		#region Fields

		/// <summary>
		/// Routed command registered with this type as its owner.
		/// </summary>
		public static readonly RoutedCommand SingleClickEdit = new RoutedCommand("SingleClickEdit", typeof(GestureToolArbiter));

		/// <summary>
		/// Bubbling routed events raised from the first tree-picked element by SingleClick and
		/// DoubleClick, carrying the mouse position relative to that element.
		/// </summary>
		public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("ClickEvent", RoutingStrategy.Bubble,
			typeof(InteractionHandler), typeof(GestureToolArbiter));
		public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent("DoubleClickEvent", RoutingStrategy.Bubble,
			typeof(InteractionHandler), typeof(GestureToolArbiter));
		
		[Obsolete("will be removed soon")]
		public event EditHandler SingleClicked;

		[Obsolete("will be removed soon")]
		public event EditHandler DoubleClicked;

		/// <summary>
		/// Last action resolved by the matching command or can-execute handler; each execute
		/// handler resolves again before use.
		/// </summary>
		private ActionsBase.IDeleteAction m_ActualDeleteAction;
		private ActionsBase.ICopyAction m_ActualCopyAction;
		private ActionsBase.IPasteAction m_ActualPasteAction;

		/// <summary>
		/// Guards component attachment, set-pool changes, input processing and DisableProcessing.
		/// Monitor is reentrant on the same thread, so nested calls made from within processing do
		/// not block.
		/// </summary>
		private readonly object m_ProcessingLocker = new object();

		private DiagramComponent m_DiagramComponentEnv;
		protected ToolEnvironmentBase m_env;
		private IGestureTool m_CurrentManipulatorGesture = null;
		private IGestureTool m_CurrentViewGesture = null;
		private GestureToolSet m_CurrentGestureSet;
		private List<CommandBinding> m_CommBindings = new List<CommandBinding>();
		private List<InputBinding> m_InputBindings = new List<InputBinding>();
		private ObservableCollection<GestureToolSet> m_GestureSetPool;
		/// <summary>
		/// True only for the duration of CaptureMouse or ReleaseMouse; ConsumeEvent returns early
		/// while it is set.
		/// </summary>
		protected bool m_Capturing = false;
		/// <summary>
		/// Set while an event is being processed or while a DisableProcessing token is outstanding;
		/// a ConsumeEvent call that finds it set does nothing.
		/// </summary>
		protected volatile bool m_ProcessingEvent = false;
		/// <summary>
		/// Remembers whether the last early-returning call saw a descendant of the component
		/// holding mouse capture, so ConsumeEvent can detect when that capture ends.
		/// </summary>
		private volatile bool m_InnerControlCaptureState;
		/// <summary>
		/// Active manipulating gestures, newest on top. m_AllowedStack is pushed and popped in step
		/// with it, and its top entry is the filter used when testing further gestures.
		/// </summary>
		private readonly Stack<IGestureTool> m_ManipulatorStack = new Stack<IGestureTool>();
		private readonly Stack<Func<IGestureTool, bool>> m_AllowedStack = new Stack<Func<IGestureTool, bool>>();
		private GestureToolSet m_SelectedGestureSet;
		private Dictionary<IGestureTool, IList<HandleBase>> m_HandlesDictionary;
		/// <summary>
		/// True while the selected set still has to be switched in; cleared by PerformInitialPhase
		/// or by the first event processed with no active manipulator.
		/// </summary>
		private bool m_InitialPhase = true;
		private DiagramContextMenu m_diagramContextMenu;
		protected readonly IPropertyChangedObserverNotifier SelectionObserver;
		/// <summary>
		/// Allows only one Loaded subscription while handles wait for the tree to load; it is only
		/// ever set to true, so later unloaded states schedule nothing.
		/// </summary>
		private volatile bool m_InitialHandlePositionsUpdate = false;

		#endregion
	
		#region Set and context switching related code
		
		/// <summary>
		/// Acts only when a component is attached. The arbiter is reset first, so the current set
		/// is switched out and its handles removed. Removed sets are then unlocked and detached,
		/// and added sets are locked and given the current environment and component.
		/// </summary>
		private void GestureSetCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			Monitor.Enter(m_ProcessingLocker);
			try {
				if(DiagramComponent != null) {
					Reset();
					if(e.OldItems != null) {
						foreach(GestureToolSet set in e.OldItems) {
							set.Unlock();
							set.Environment = null;
							set.DiagramComponent = null;
						}
					}
					if(e.NewItems != null) {
						foreach(GestureToolSet set in e.NewItems) {
							set.Lock();
							set.Environment = Environment;
							set.DiagramComponent = DiagramComponent;
						}
					}
				}
			} finally {
				Monitor.Exit(m_ProcessingLocker);
			}
		}
		/// <summary>
		/// Only the current set receives the environment; the other pooled sets keep what they had.
		/// </summary>
		private void InitCurrentSetEnvironment(ToolEnvironmentBase ev) {
			if(CurrentGestureSet != null) {
				CurrentGestureSet.Environment = ev;
			}
		}

		
		/// <summary>
		/// Every pooled set gets the component, including null when detaching.
		/// </summary>
		private void InitAllSetComponent(DiagramComponent dc) {
			foreach(GestureToolSet set in m_GestureSetPool) {
				set.DiagramComponent = dc;
			}
		}
		#endregion
		
		/// <summary>
		/// Feeds the event to every stacked gesture, top first, since Stack.ToArray returns pop
		/// order; iterating the copy lets a gesture change the stack mid-loop. The result is true
		/// while a current manipulator is set, so after PushManipulatorGesture clears it, new
		/// gestures are tested as well.
		/// </summary>
		private bool ManipulatorGestureConsumeEvent(RoutedEventArgs e) {
			foreach(IGestureTool t in m_ManipulatorStack.ToArray()) {
				t.ConsumeEvent(e);
			}
			return m_CurrentManipulatorGesture != null;
		}
		#region Event handling
		/// <summary>
		/// Entry point for each input event; throws when no component is attached. Returns early
		/// while this arbiter changes capture, while a descendant of the component owns capture, or
		/// while processing is blocked. Otherwise the event is expanded through ProcessArgs and
		/// each resulting event is processed in order.
		/// </summary>
		public void ConsumeEvent(RoutedEventArgs e) {
			Monitor.Enter(m_ProcessingLocker);
			bool thisCallEnteredProcessing = false;
			try {
				if(DiagramComponent == null) {
					throw new Exception("Cannot handle input without DiagramComponent set");
				}
				// True when capture is held inside the component by some descendant but not by the
				// component itself; such input is left to that descendant.
				bool mouseIntendedForToolCapturedByDC = !DiagramComponent.IsMouseCaptured && DiagramComponent.IsMouseCaptureWithin;
				bool interestedInThisInputApriori = m_Capturing || mouseIntendedForToolCapturedByDC;
				if(interestedInThisInputApriori) {
					m_InnerControlCaptureState = mouseIntendedForToolCapturedByDC;
					return; //Thread reentraition is possible only throug the use of this function, deep inside dispatcher frame, so it's okay to just exit
				}
				
				//Do not process input events if blocked from the outside e.g. when inline editor is active
				if(m_ProcessingEvent) {
					return;
				}

				ProcessingStarted();

				//if we move completely or partially out of the diagram component while capturing input, 
				//completely reset ourselves
				if(mouseIntendedForToolCapturedByDC ^ m_InnerControlCaptureState) {
					m_InnerControlCaptureState = mouseIntendedForToolCapturedByDC;
					if(CurrentGestureSet != null) {
						ResetManipulatingGesture(false);
						ResetViewGesture(false);
						UpdateCurrentSetHandles();
						UpdateHandlesPositions();
						return;
					}
				}

				// Records that this call set the flag, so finally clears it only here and not
				// after an early return that found it set by DisableProcessing.
				thisCallEnteredProcessing = m_ProcessingEvent = true;
				//We need to process all events generated along the way on any call to process (push and merge). These events are virtual layers.
				IEnumerable<RoutedEventArgs> events = DiagramComponent.ProcessArgs(e);
				foreach(RoutedEventArgs eventArgs in events) {
					if(eventArgs == e) {//Pass the originator of the mouse event or original wheel event
						ProcessEventImpl(eventArgs);
					} else {//virtual event layers
						VirtualArgsWrapper(eventArgs);
					}
				}
				return;
			} finally {
					// Runs in every finally, including after early returns and the
					// missing-component throw, with true only when this call ran events through
					// ProcessArgs.
					ProcessingFinished(thisCallEnteredProcessing);
					if(thisCallEnteredProcessing) {
						m_ProcessingEvent = false;
					}
				Monitor.Exit(m_ProcessingLocker);
			}
		}

		/// <summary>
		/// Subclass hook that runs only once an event has passed the capture and blocking checks.
		/// </summary>
		protected virtual void ProcessingStarted(){
		}
		protected virtual void ProcessingFinished(bool processingEntered) {
		}

		/// <summary>
		/// NoInlining keeps virtual-layer processing in its own stack frame, separate from
		/// processing of the original event.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void VirtualArgsWrapper(RoutedEventArgs eventArgs) {
			ProcessEventImpl(eventArgs);
		}

		private void ProcessEventImpl(RoutedEventArgs eventArgs) {
			// The environment is updated with the stack and active gestures before any gesture
			// sees the event, even when no set is current.
			Environment.Update(eventArgs, m_ManipulatorStack, m_CurrentManipulatorGesture, m_CurrentViewGesture);
			// Handled is cleared so earlier handling does not hide the event from the gestures;
			// wheel events keep their flag.
			if(!(eventArgs is MouseWheelEventArgs)) {
				eventArgs.Handled = false;
			}

			if(CurrentGestureSet != null) {
				// Stacked gestures get the event first; new gestures are tested only when no
				// current manipulator remains, and a start captures the mouse.
				if(!ManipulatorGestureConsumeEvent(eventArgs)) {
					if(TestAndStartManipulatingGesture(eventArgs)) {
						CaptureMouse();
					}
				}
				// Only one view gesture runs at a time, and once started it receives every
				// following event.
				if(m_CurrentViewGesture != null) {
					m_CurrentViewGesture.ConsumeEvent(eventArgs);
				} else {
					TestAndStartViewGesture(eventArgs);
					if(m_CurrentViewGesture != null) {
						CaptureMouse();
					}
				}

				// Stopped gestures are removed after both kinds have run, then handles are synced
				// and repositioned. Capture is released once no view gesture and no manipulator
				// remain.
				ResetManipulatingGesture(true);
				ResetViewGesture(true);
				UpdateCurrentSetHandles();
				UpdateHandlesPositions();
				if(m_CurrentViewGesture == null && m_ManipulatorStack.Count == 0) {
					ReleaseMouse();
				}
			}
			//If no gesture were active and it was initial phase, perform set change
			if(m_InitialPhase && m_ManipulatorStack.Count == 0) {
				//we do not want to capture any mouse when parked
				if(m_CurrentViewGesture != null) {
					ResetViewGesture(false);
				}
				// The pending set switch waits for an empty stack, so SwitchNextSet does not cut
				// off a running manipulation here.
				SwitchCurrentSet(CurrentGestureSet, SelectedGestureSet);
				if(CurrentGestureSet != null) {
					UpdateCurrentSetHandles();
					UpdateHandlesPositions();
				}
				m_InitialPhase = false;
			}
		}

		#endregion
		#region process disabling
		/// <summary>
		/// Resets, re-initialises, and blocks ConsumeEvent until the returned token is disposed;
		/// disposing takes the lock and clears the flag. Throws InvalidOperationException while an
		/// event is being processed or another token is outstanding, so tokens cannot nest.
		/// </summary>
		public IDisposable DisableProcessing() {
			Monitor.Enter(m_ProcessingLocker);//Do not allow e.g. inline editor to be activated during operation of the tool
			try {
				if(!m_ProcessingEvent) {
					ResetAndInit();
					m_ProcessingEvent = true;
					return new ActionDisposable(()=>{
						Monitor.Enter(m_ProcessingLocker);
						m_ProcessingEvent = false;
						Monitor.Exit(m_ProcessingLocker);
					});
				}
				throw new InvalidOperationException();
			}finally{
				Monitor.Exit(m_ProcessingLocker);
			}
		}
		#endregion

		#region Handles management 

		protected void UpdateCurrentSetHandles() {
			// Nothing is updated when no current set exists, because the pool property is then null.
			if(CurrentManipulatingGesturesPool == null) {
				return;
			}
			foreach(IGestureTool t in CurrentManipulatingGesturesPool) {
				// Only gestures that provide handles take part, and each needs the dictionary
				// entry made by SwitchCurrentSet.
				if(t is IHandleProvider) {
					UpdateHandles(t);
				}
			}
		}

		/// <summary>
		/// Positions are refreshed only once the diagram tree is loaded. Before that, one Loaded
		/// handler is attached, and it repeats this call.
		/// </summary>
		protected void UpdateHandlesPositions() {
			if(CurrentManipulatingGesturesPool != null) {
				if(DiagramComponent.DiagramTree.IsLoaded) {
					foreach(IGestureTool t in CurrentManipulatingGesturesPool) {
						IHandleProvider handleable = (t as IHandleProvider);
						if(handleable != null) {
							handleable.UpdateHandles();
						}
					}
				} else if(!m_InitialHandlePositionsUpdate) {
					m_InitialHandlePositionsUpdate = true;
					DiagramComponent.DiagramTree.Loaded += OnLoadedUpdateHandlePositions;
				}
			}
		}
		/// <summary>
		/// Unsubscribes first so it runs once; the component may have been detached meanwhile,
		/// hence the null check.
		/// </summary>
		private void OnLoadedUpdateHandlePositions(object sender, RoutedEventArgs args) {
			DiagramTree tree = (DiagramTree)sender;
			tree.Loaded -= OnLoadedUpdateHandlePositions;
			if(DiagramComponent != null) {
				UpdateHandlesPositions();
			}
		}
		#endregion
		#region Mouse capture
		/// <summary>
		/// m_Capturing brackets the capture change, so ConsumeEvent calls made during it return at
		/// once.
		/// </summary>
		private void ReleaseMouse() {
			m_Capturing = true;
			Environment.DiagramComponent.ReleaseMouseCapture();
			m_Capturing = false;
		}

		private void CaptureMouse() {
			m_Capturing = true;
			Environment.DiagramComponent.CaptureMouse();
			m_Capturing = false;
		}
		#endregion
		#region Gestures activation/resetting
		/// <summary>
		/// Works in two passes. First, each gesture not already stacked, and allowed by the top
		/// filter if there is one, tests the event. Then every gesture reporting CanStart is pushed
		/// with an allow-all filter, made current and started, so the last one to start ends as
		/// current. If any started, the gestures left off the stack are reset.
		/// </summary>
		private bool TestAndStartManipulatingGesture(RoutedEventArgs e) {	
			//At first call TestEvent on all gestures except ones that are already on top
			foreach(IGestureTool t in CurrentManipulatingGesturesPool) {
				if(!m_ManipulatorStack.Contains(t)) {
					// An empty filter stack means no restriction; otherwise the filter set by
					// PushManipulatorGesture decides.
					if(m_AllowedStack.Count == 0 || m_AllowedStack.Peek()(t)) {
						t.TestEvent(e);
					}
				}
			}
			RaiseGesturesTested();
			bool started = false;
			foreach(IGestureTool t in CurrentManipulatingGesturesPool) {
				if(t.CanStart) {
					RaiseArbitersChoice(t);
					m_ManipulatorStack.Push(t);
					m_AllowedStack.Push(x => true);
					m_CurrentManipulatorGesture = t;
					t.Start(e);
					started = true;
				}
			}
			if(started) {
				//Now all gesture that did not start (they cannot run in parallel for sure) will be reset
				foreach(IGestureTool t in CurrentManipulatingGesturesPool) {
					if(!m_ManipulatorStack.Contains(t)) {
						t.Reset();
					}
				}
			}
			return started;
		}

		/// <summary>
		/// The handler is copied to a local before the null check, so an unsubscribe between check
		/// and call cannot leave it null.
		/// </summary>
		private void RaiseGesturesTested() {
			Action handler = this.GesturesTested;
			if(handler != null) handler();
		}
		private void RaiseArbitersChoice(IGestureTool choice) {
			Action<IGestureTool> handler = this.ArbitersChoice;
			if(handler != null) handler(choice);
		}
		private void RaiseGesturesReset() {
			Action handler = this.GesturesReset;
			if(handler != null) handler();
		}

		/// <summary>
		/// Tests all view gestures, then starts only the first one in pool order that reports
		/// CanStart; does nothing while one is already active.
		/// </summary>
		private void TestAndStartViewGesture(RoutedEventArgs e) {
			if(m_CurrentViewGesture == null) {
				foreach(IGestureTool t in CurrentViewGesturesPool) {
					t.TestEvent(e);
				}
				foreach(IGestureTool t in CurrentViewGesturesPool) {
					if(t.CanStart) {
						m_CurrentViewGesture = t;
						m_CurrentViewGesture.Start(e);
						return;
					}
				}
			}
		}
		/// <summary>
		/// With the flag, it removes gestures from the top down through the deepest stopped one.
		/// For a stack A, B, C with A on top and B stopped, toRemove is 2, so A and B are popped
		/// and reset and C stays. Without the flag, every gesture of the current set is reset and
		/// both stacks are cleared.
		/// </summary>
		private void ResetManipulatingGesture(bool respectHasStoppedFlag) {
			if(respectHasStoppedFlag) {
				IGestureTool[] gestures = m_ManipulatorStack.ToArray();
				int toRemove = 0;
				for(int i = 0; i < gestures.Length; i++) {
					if(gestures[i].HasStopped) {
						toRemove = i + 1;
					}
				}
				ResetManipulatingGesture(toRemove);
			} else {
				foreach(IGestureTool t in CurrentManipulatingGesturesPool) {
					t.Reset();
				}
				m_ManipulatorStack.Clear();
				m_AllowedStack.Clear();
				m_CurrentManipulatorGesture = null;
				RaiseGesturesReset();
			}
		}
		/// <summary>
		/// Pops gestures and filters in pairs, and clears the current manipulator only when
		/// something was removed.
		/// </summary>
		private void ResetManipulatingGesture(int toRemove) {
			for(int i = 0; i < toRemove; i++) {
				m_ManipulatorStack.Pop().Reset();
				m_AllowedStack.Pop();
			}
			if(toRemove > 0) {
				m_CurrentManipulatorGesture = null;
			}
			RaiseGesturesReset();
		}
		/// <summary>
		/// With the flag, view gestures are reset only once the active one has stopped; without it,
		/// unconditionally. All view gestures of the set are reset, not just the active one.
		/// </summary>
		private void ResetViewGesture(bool respectHasStoppedFlag) {
			if(!respectHasStoppedFlag || (m_CurrentViewGesture != null && m_CurrentViewGesture.HasStopped)) {
				foreach(IGestureTool t in CurrentViewGesturesPool) {
					t.Reset();
				}
				m_CurrentViewGesture = null;
			}
		}
		#endregion
		#region Resetting and Initializing
		/// <summary>
		/// With a component and a current set, resets every gesture and switches the set out so its
		/// handles leave the overlay. In all cases it re-arms the initial phase, clears both stacks
		/// and releases the mouse, so the selected set returns at the next event or
		/// PerformInitialPhase.
		/// </summary>
		public void Reset() {
			if(DiagramComponent != null && CurrentGestureSet != null) {
				foreach(IGestureTool t in CurrentManipulatingGesturesPool) {
					t.Reset();
				}
				foreach(IGestureTool t in CurrentViewGesturesPool) {
					t.Reset();
				}
				SwitchCurrentSet(CurrentGestureSet, null);
			}
			m_InitialPhase = true;
			m_CurrentViewGesture = null;
			m_CurrentManipulatorGesture = null;
			m_AllowedStack.Clear();
			m_ManipulatorStack.Clear();
			ReleaseMouse();
		}
		/// <summary>
		/// Re-applies the selected set immediately instead of waiting for the next event.
		/// </summary>
		public void ResetAndInit() {
			Reset();
			PerformInitialPhase();
		}
		#endregion
		#region Handle gizmo providing
		/// <summary>
		/// Syncs the overlay with the handles the gesture now reports: dropped handles are removed,
		/// new ones added, unchanged ones left. For example, stored {h1,h2} and now {h2,h3} removes
		/// h1 and adds h3. Without a dictionary entry from SwitchCurrentSet, the indexer throws
		/// KeyNotFoundException.
		/// </summary>
		private void UpdateHandles(IGestureTool gesture) {
			if(gesture is IHandleProvider) {
				IList<HandleBase> current = new List<HandleBase>(((IHandleProvider)gesture).GetHandles());
				// A copy is iterated because the stored list is modified inside the loop.
				IList<HandleBase> oldOnes = new List<HandleBase>(m_HandlesDictionary[gesture]);
				IList<HandleBase> toUpdate = m_HandlesDictionary[gesture];
				foreach(HandleBase h in oldOnes) {
					if(!current.Contains(h)) {
						toUpdate.Remove(h);
						DiagramComponent.ToolOverlay.RemoveElement(h);
					}
				}
				foreach(HandleBase h in current) {
					if(!toUpdate.Contains(h)) {
						toUpdate.Add(h);
						DiagramComponent.ToolOverlay.AddElement(h);
					}
				}
			}
		}
		#endregion
		#region Gesture set switching

		/// <summary>
		/// Every tracked handle is removed from the overlay before the dictionary is cleared, so no
		/// handles of the outgoing set remain. Each manipulating gesture of the new set gets an
		/// empty list; Dictionary.Add throws if a set lists the same gesture twice.
		/// </summary>
		private void SwitchCurrentSet(GestureToolSet oldOne, GestureToolSet newOne) {
			if(oldOne != null) {
				oldOne.Environment = null;
				foreach(IList<HandleBase> handles in m_HandlesDictionary.Values) {
					foreach(HandleBase handle in handles) {
						DiagramComponent.ToolOverlay.RemoveElement(handle);
					}
				}
				m_HandlesDictionary.Clear();
			}
			if(newOne != null) {
				newOne.Environment = Environment;
				foreach(IGestureTool t in newOne.ManipulatingGestures) {
					m_HandlesDictionary.Add(t, new List<HandleBase>());
				}
			}
			CurrentGestureSet = newOne;
		}
		
		/// <summary>
		/// Forces active gestures off, switches the selected set in at once, places its handles,
		/// then ends the initial phase.
		/// </summary>
		private void PerformInitialPhase() {
			if(m_CurrentViewGesture != null) {
				ResetViewGesture(false);
			}
			if(m_ManipulatorStack.Count > 0) {
				ResetManipulatingGesture(false);
			}
			SwitchCurrentSet(CurrentGestureSet, SelectedGestureSet);
			if(CurrentGestureSet != null) {
				UpdateCurrentSetHandles();
				UpdateHandlesPositions();
			}
			m_InitialPhase = false;
		}

		/// <summary>
		/// Selects the set after the current one, wrapping to the first, and re-arms the initial
		/// phase so the switch happens at the next event with no active manipulator. With three
		/// sets and the current one at index 2, index 0 is chosen; a current set missing from the
		/// pool gives IndexOf -1 and so also index 0.
		/// </summary>
		public void SwitchNextSet() {
			if(m_GestureSetPool.Count != 0) {
				if(SelectedGestureSet != null) {
					int index = m_GestureSetPool.IndexOf(CurrentGestureSet);
					if(index >= m_GestureSetPool.Count-1) {
						SelectedGestureSet = m_GestureSetPool[0];
					} else {
						SelectedGestureSet = m_GestureSetPool[index+1];
					}
				}else {
					SelectedGestureSet = m_GestureSetPool[0];
				}
				m_InitialPhase = true;
			}
		}
		#endregion
		#region New gesture switching
		/// <summary>
		/// Lets the current manipulator hand off: clearing the current gesture makes the next event
		/// test other gestures too, and the top filter is replaced, with null meaning allow all.
		/// Needs a non-empty stack, since Stack.Pop throws InvalidOperationException otherwise.
		/// </summary>
		public void PushManipulatorGesture(Func<IGestureTool, bool> allowedFilter) {
			m_CurrentManipulatorGesture = null;
			m_AllowedStack.Pop();
			m_AllowedStack.Push(allowedFilter ?? (x=>true));
		}

		

		/// <summary>
		/// Pops only the gestures above the given one, which itself stays on top. For stack A, B, C
		/// with A on top, passing C gives index 2, so A and B are reset and removed. Throws
		/// ArgumentException if the gesture is not stacked.
		/// </summary>
		public void PopManipulatorGesture(IGestureTool tool) {
			if(!m_ManipulatorStack.Contains(tool)){
				throw new ArgumentException();
			}
			IGestureTool[] gestures = m_ManipulatorStack.ToArray();
			int index = Array.IndexOf(gestures, tool);
			ResetManipulatingGesture(index);
		}
		#endregion
		#region Gesture switching public API

		/// <summary>
		/// Calls UpdateHandles on the handle providers in both pools, without adding or removing
		/// overlay handles.
		/// </summary>
		public void DiagramTreeTransformChanged() {
			if(CurrentGestureSet != null) {
				foreach(IGestureTool t in CurrentManipulatingGesturesPool) {
					if(t is IHandleProvider) {
						((IHandleProvider)t).UpdateHandles();
					}
				}
				foreach(IGestureTool t in CurrentViewGesturesPool) {
					if(t is IHandleProvider) {
						((IHandleProvider)t).UpdateHandles();
					}
				}
			}
		}
		#endregion

		#region CommandIplementations
		//Do not use this SelectionChanged on toolarbiter from outside, should be designed another way

		protected void OnSelectionChanged(object sender, EventArgs e) {
			// Any watched property change on the selection overlay repositions the handles.
			UpdateHandlesPositions();
		}
		/// <summary>
		/// Lets the menu filter its items against the current environment as it opens.
		/// </summary>
		private void ContextMenuOpened(object sender, RoutedEventArgs args){
			((DiagramContextMenu)sender).RaiseOpenedItemsFilter(Environment);
		}
		/// <summary>
		/// Unsubscribes both handlers and detaches the menu, so it shows again only after the
		/// ContextMenu command assigns it.
		/// </summary>
		private void ContextMenuClosed(object sender, RoutedEventArgs args){
			if(DiagramContextMenu != null) {
				DiagramContextMenu.Closed -= ContextMenuClosed;
				DiagramContextMenu.Opened -= ContextMenuOpened;
			}
			DiagramComponent.ContextMenu = null;
		}

		/// <summary>
		/// The layer of the first selected element is used for every selected element.
		/// </summary>
		protected void MoveZUp(object o, ExecutedRoutedEventArgs args) {
			if(DiagramComponent.LogicalSelection.Count >= 1) {
				FrameworkElement fe = DiagramComponent.LogicalSelection[0] as FrameworkElement;
				DiagramTreeLayer layer = DiagramComponent.GetLayer(fe) as DiagramTreeLayer;
				List<UIElement> selectedElements = new List<UIElement>();
				foreach(UIElement element in DiagramComponent.LogicalSelection) {
					selectedElements.Add(element);
				}
				layer.MoveUp(selectedElements);
			}
		}
		protected void CanMoveZUp(object o, CanExecuteRoutedEventArgs args) {
			args.CanExecute = false;
			if(DiagramComponent.LogicalSelection.Count >= 1) {
				args.CanExecute = true;
			}
		}
		protected void MoveZDown(object o, ExecutedRoutedEventArgs args) {
			if(DiagramComponent.LogicalSelection.Count >= 1) {
				FrameworkElement fe = DiagramComponent.LogicalSelection[0] as FrameworkElement;
				DiagramTreeLayer layer = DiagramComponent.GetLayer(fe) as DiagramTreeLayer;
				List<UIElement> selectedElements = new List<UIElement>();
				foreach(UIElement element in DiagramComponent.LogicalSelection) {
					selectedElements.Add(element);
				}
				layer.MoveDown(selectedElements);
			}
		}
		protected void CanMoveZDown(object o, CanExecuteRoutedEventArgs args) {
			args.CanExecute = false;
			if(DiagramComponent.LogicalSelection.Count >= 1) {
				args.CanExecute = true;
			}
		}

		/// <summary>
		/// The selection is copied before it is cleared, because the delete acts on the copied list
		/// after the selection has been emptied. Each action is used only when it resolves, and
		/// handles are resynced afterwards.
		/// </summary>
		protected void DeleteSelection(object o, ExecutedRoutedEventArgs args) {
			if(DiagramComponent.LogicalSelection.Count > 0) {
				m_ActualDeleteAction = ActionsResolver.ResolveActionInterface(typeof(IDeleteAction), DiagramComponent) as IDeleteAction;

				ISelectAction selectAction = ActionsResolver.ResolveActionInterface(typeof(ISelectAction), DiagramComponent) as ISelectAction;

				List<DependencyObject> sourceList = new List<DependencyObject>(this.DiagramComponent.LogicalSelection);
				if(selectAction != null) {
					selectAction.StartAction(DiagramComponent);
					selectAction.Clear(DiagramComponent);
					selectAction.EndAction(DiagramComponent);
				}
				if(m_ActualDeleteAction != null) {
					m_ActualDeleteAction.StartAction(DiagramComponent);
					m_ActualDeleteAction.Delete(DiagramComponent, sourceList);
					m_ActualDeleteAction.EndAction(DiagramComponent);
				}

				UpdateCurrentSetHandles();
			}
		}

		/// <summary>
		/// Enabled only when something is selected and a delete action resolves.
		/// </summary>
		protected void CanDeleteSelection(object o, CanExecuteRoutedEventArgs args) {
			args.CanExecute = false;
			if(DiagramComponent.LogicalSelection.Count > 0) {
				m_ActualDeleteAction = ActionsResolver.ResolveActionInterface(typeof(IDeleteAction), DiagramComponent) as IDeleteAction;
				if(m_ActualDeleteAction != null) {
					args.CanExecute = true;
				}
			}
		}

		protected void CopySelection(object o, ExecutedRoutedEventArgs args) {
			if(DiagramComponent.LogicalSelection.Count > 0) {
				m_ActualCopyAction = ActionsResolver.ResolveActionInterface(typeof(ICopyAction), DiagramComponent) as ICopyAction;
				if(m_ActualCopyAction != null) {
					m_ActualCopyAction.StartAction(DiagramComponent);
					m_ActualCopyAction.Copy(DiagramComponent.Clipboard, DiagramComponent);
					m_ActualCopyAction.EndAction(DiagramComponent);
				}
			}			
		}

		protected void CanCopySelection(object o, CanExecuteRoutedEventArgs args) {
			args.CanExecute = false;
			if(DiagramComponent.LogicalSelection.Count > 0) {
				m_ActualCopyAction = ActionsResolver.ResolveActionInterface(typeof(ICopyAction), DiagramComponent) as ICopyAction;
				if(m_ActualCopyAction != null) {
					args.CanExecute = true;
				}
			}
		}

		/// <summary>
		/// Reads from the component's clipboard through whichever paste action resolves.
		/// </summary>
		protected void PasteSelection(object o, ExecutedRoutedEventArgs args) {
			m_ActualPasteAction = ActionsResolver.ResolveActionInterface(typeof(IPasteAction), DiagramComponent) as IPasteAction;
			if(m_ActualPasteAction != null) {
				m_ActualPasteAction.StartAction(DiagramComponent);
				m_ActualPasteAction.Paste(DiagramComponent.Clipboard, DiagramComponent);
				m_ActualPasteAction.EndAction(DiagramComponent);
			}
		}

		/// <summary>
		/// Enabled only when the system clipboard holds data in the storage's format and a paste
		/// action resolves.
		/// </summary>
		protected void CanPasteSelection(object o, CanExecuteRoutedEventArgs args) {
			args.CanExecute = false;
			if(System.Windows.Clipboard.ContainsData(DiagramComponent.Storage.ClipboardDataFormat)) {
				m_ActualPasteAction = ActionsResolver.ResolveActionInterface(typeof(IPasteAction), DiagramComponent) as IPasteAction;
				if(m_ActualPasteAction != null) {
					args.CanExecute = true;
				}
			}
		}

		/// <summary>
		/// Copy runs before delete because the delete clears the selection first.
		/// </summary>
		protected void CutSelection(object o, ExecutedRoutedEventArgs args) {
			CopySelection(o, args);
			DeleteSelection(o, args);
		}

		protected void CanCutSelection(object o, CanExecuteRoutedEventArgs args) {
			CanCopySelection(o, args);
			CanDeleteSelection(o, args);
		}

		/// <summary>
		/// Adds every child of every layer within one select-action transaction, then resyncs
		/// handles.
		/// </summary>
		protected void SelectAll(object o, ExecutedRoutedEventArgs args) {
			ISelectAction selectAction = ActionsResolver.ResolveActionInterface(typeof(ISelectAction), DiagramComponent) as ISelectAction;
			selectAction.StartAction(DiagramComponent);
			foreach(DiagramTreeLayer layer in DiagramComponent.DiagramTree.Layers) {
				foreach(FrameworkElement fe in layer.Children) {
					selectAction.DoSelect((DependencyObject)DiagramComponent, (DependencyObject)fe, RALROVO.Diagrams.Wpf.Selection.SelectedSetOperationKind.Add, RALROVO.Diagrams.Wpf.Selection.SelectType.AddElementsOnly);
				}
			}
			selectAction.EndAction(DiagramComponent);
			UpdateCurrentSetHandles();
		}

		/// <summary>
		/// Clears the selection within one select-action transaction, then resyncs handles.
		/// </summary>
		protected void DeselectAll(object o, ExecutedRoutedEventArgs args) {
			ISelectAction selectAction = ActionsResolver.ResolveActionInterface(typeof(ISelectAction), DiagramComponent) as ISelectAction;
			selectAction.StartAction(DiagramComponent);
			selectAction.Clear(DiagramComponent);
			selectAction.EndAction(DiagramComponent);
			UpdateCurrentSetHandles();
		}

		/// <summary>
		/// ContextMenuClosed undoes this assignment and both subscriptions.
		/// </summary>
		protected void ContextMenu(object o, ExecutedRoutedEventArgs args){
			DiagramComponent.ContextMenu = DiagramContextMenu;
			if(DiagramContextMenu != null) {
				DiagramContextMenu.Closed += ContextMenuClosed;
				DiagramContextMenu.Opened += ContextMenuOpened;
			}
		}
		/// <summary>
		/// Reports a click on the first tree-picked element: the obsolete event runs first, then
		/// ClickEvent bubbles from that element with the mouse position relative to it. Nothing
		/// happens when nothing is picked.
		/// </summary>
		[Obsolete("will be removed soon")]
		protected void SingleClick(object o, ExecutedRoutedEventArgs args) {
			if(Environment.TreePickedObjects.Count > 0) {
				EditHandler handler = SingleClicked;
				if(handler != null) {
					handler(Environment.TreePickedObjects[0], args);
				}
				var mce = new InteractionEventArgs(Environment.TreePickedObjects[0], null, Mouse.GetPosition(Environment.TreePickedObjects[0]));
				mce.RoutedEvent = ClickEvent;
				Environment.TreePickedObjects[0].RaiseEvent(mce);
			}
		}
		/// <summary>
		/// Works like SingleClick, using DoubleClicked and DoubleClickEvent.
		/// </summary>
		[Obsolete("will be removed soon")]
		protected void DoubleClick(object o, ExecutedRoutedEventArgs args) {
			if(Environment.TreePickedObjects.Count > 0) {
				EditHandler handler = DoubleClicked;
				if(handler != null) {
					handler(Environment.TreePickedObjects[0], args);
				}
				var mce = new InteractionEventArgs(Environment.TreePickedObjects[0], null, Mouse.GetPosition(Environment.TreePickedObjects[0]));
				mce.RoutedEvent = DoubleClickEvent;
				Environment.TreePickedObjects[0].RaiseEvent(mce);
			}
		}
		#endregion
	}
}
