/*
 * Wraps one alarm model object (an AlarmsModel, an IAlarmInfoItem, an AlarmPointModel or an
 * AlarmPathModel) as a tree node that the enclosing AlarmsView shows as a flat list. Expanding a
 * node adds its visible descendants to the view's FlatView, and collapsing it removes them. While
 * the node is expanded, changes to its Children collection are copied into that list. Each node
 * also keeps ChildStates, a count of every non-normal alarm state among its descendants, and
 * recomputes it whenever a child's State or ChildStates changes, so the totals pass upward level
 * by level. Display values come from a lazily built info view whose property changes this node
 * raises again as its own.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Skmd;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.Controls.Wpf;
using RALROVO.Core.DataStructures;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

// The alarm point's definition is the build engine's alarm image definition (340)
using AlarmDefinition = RALROVO.SharkPLC.IDE.Definitions.Tasks.AlarmImageDefinition;

namespace RALROVO.SharkPLC.IDE.Views.Alarms
{
    public class AlarmItemView :
		TreeModelViewModel<Object>,
        IFlatViewItem<AlarmItemView, AlarmsView>,
        ITreeOrder<Object>, ISelectable, IChild<Object>,
        ITreeStructureFilterItem<Object>, IPriorityDebugItem,
        IGuiContextProvider, IActivable,
        ICommandable, ITreeBranch, IDisposable
    {
		#region Private - static
		private static readonly DefinitionManager m_DefinitionManager = DefinitionManager.Current;
        /// <summary>
        /// Shared by every instance and advanced atomically in m_AbsoluteOrder's initializer, so
        /// each node gets a distinct, increasing number in construction order.
        /// </summary>
        private static Int32 m_AbsoluteOrderingCounter = 0;
		#endregion

		Boolean m_IsExpanded;
        /// <summary>
        /// Set only inside the ChildrenCreated callback. UpdateParentTreeBranchStateForChildren
        /// skips the children until it is true.
        /// </summary>
        Boolean m_HasChildrenCreated = false;
        LookupBase m_Lookup;
        Lazy<IAlarmsViewItemView> m_DisplayInfo;
        IEnumerable<Object> m_ChildrenSource;
        IDisposable m_DisplayInfoSubscription;
        IDisposable m_Subscription;

		public IAlarmsViewItemView DisplayInfo
        {
            get { return m_DisplayInfo == null ? null : m_DisplayInfo.Value; }
        }

		public bool IsExpandable
		{
			get
			{
				// The source stays null when the wrapped item is neither an AlarmsModel nor an
				// IAlarmInfoItem, so such nodes never show an expander. Count() enumerates the
				// source on every read.
				if (m_ChildrenSource == null)
					return false;

				return m_ChildrenSource.Count() > 0;
			}
		}

		public Boolean IsExpanded
		{
			get { return m_IsExpanded; }
			// The order of steps matters: AddVisibleChildren and RemoveVisibleChildren both do
			// nothing unless IsExpanded is true. So on expand the flag is set before children are
			// added, and on collapse the children are removed while the flag is still true.
			set
			{
				if (value == m_IsExpanded)
					return;

				// Records that the user changed the expansion. SetIsExpandedInternal restores this
				// flag afterwards so that programmatic changes do not count as user actions.
				this.SetFlag_ExpandByUser(value);

				var browser = this.GetPredecessor<AlarmsView>();

				// A node not yet placed under an AlarmsView only changes its flag. Its descendants
				// get added later through AddSelfAndVisibleChildren, which reads IsExpanded.
				if (browser == null)
				{
					DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
					return;
				}

				if (value)
				{
					DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
					AddVisibleChildren(browser);
				}
				else
				{
					RemoveVisibleChildren(browser);
					DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
				}
			}
		}

		public Int32 Depth
		{
			get
			{
				// Each level adds 15 to its AlarmItemView parent's value. For example, a root is
				// 0, its child is 15 and a grandchild is 30. A parent of any other type counts as
				// a root.
				if (ParentInfo.Parent is AlarmItemView parentView)
					return parentView.Depth + 15;

				return 0;
			}
		}

		Int32 m_AbsoluteOrder = Interlocked.Increment(ref m_AbsoluteOrderingCounter);
		public Int32 AbsoluteOrder
		{
			get { return m_AbsoluteOrder; }
		}

		public AlarmItemView(Object model) :
			base("flatview", model, null, null)
        {
			// The info view is created on the first read of DisplayInfo, for example through Name
			// or State. OnDisplayInfoCreated then forwards its property changes.
			m_DisplayInfo = new Lazy<IAlarmsViewItemView>
				(() =>
				{
					var displayInfo = ViewsManager.GetView<IAlarmsViewItemView>("info", WrappedItem);
					OnDisplayInfoCreated(displayInfo);
					return displayInfo;
				});

			InitializeChildrenSource();

			ParentInfo = new ParentInfo<ViewModelBase>();

			// The per-node lookup is attached to the view's lookup only while the node is
			// selected, through OnSelected and OnDeselected. For alarm points it carries the point
			// under the key "ISelectable".
			m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);

			if (WrappedItem is AlarmPointModel)
				m_Lookup.SetValue("ISelectable", this, WrappedItem as AlarmPointModel);

			ContextsList.AddRange(this, WrappedItem);

			// Builds a command instance for the model from each command its definition assigns.
			// Only instances implementing IRoutedCommandAttacheable are added to CommandList.
			ICommand[] defaultCommands =
				m_DefinitionManager.GetDefinition(model).AssignedCommands
				.Select(x=>x.GetCommandInstance(model)).ToArray();

			CommandList.AddRangeOfType(defaultCommands.OfType<IRoutedCommandAttacheable>());

			// Runs once Children has been built. It marks the children as created, subscribes to
			// changes in the collection and takes the first snapshot of child states.
			ChildrenCreated = () =>
			{
				m_HasChildrenCreated = true;
				m_Subscription = Children.AddCollectionChangedHandler
					(
						(x) => {
							UpdateChildrenStates();
							RaisePropertyChanged("IsExpandable"); 
							if (IsExpanded)
							{
								var browser = this.GetPredecessor<AlarmsView>();
								if (browser != null)
									((AlarmItemView)x).AddSelfAndVisibleChildren(browser);
							}
						},
						(x) => {
							UpdateChildrenStates();
							RaisePropertyChanged("IsExpandable"); 
							if (IsExpanded)
							{
								var browser = this.GetPredecessor<AlarmsView>();
								if (browser != null)
									((AlarmItemView)x).RemoveSelfAndVisibleChildren(browser);
							}
						},
						() =>
						{
							// This handler receives no items, so the previous children are read
							// from m_LastChildren before UpdateChildrenStates overwrites it. Their
							// rows are removed, and then the current children's rows are added.
							var oldChildren = m_LastChildren;
							UpdateChildrenStates();
							RaisePropertyChanged("IsExpandable"); 
							if (IsExpanded)
							{
								var browser = this.GetPredecessor<AlarmsView>();
								if (browser != null)
								{
									foreach (var ch in oldChildren)
										ch.RemoveSelfAndVisibleChildren(browser);
									AddVisibleChildren(browser);
								}
							}
						}
					);
				UpdateChildrenStates();
			};
		}

		#region Public - states
		/// <summary>
		/// One entry of an aggregate: an alarm state and how many descendants are in it. Two
		/// entries are equal when both the state and the count match.
		/// </summary>
		public struct StateWrapper
		{
			public AlarmStateWrapper State;
			public UInt32 Count;

			public override Int32 GetHashCode()
			{
				return
					(State != null ? State.GetHashCode() : 0)
					^ Count.GetHashCode();
			}

			public override Boolean Equals(Object obj)
			{
				return obj is StateWrapper w
					&& w.Count == this.Count
					&& Object.Equals(w.State, this.State);
			}
		}
		/// <summary>
		/// An immutable-by-use array of StateWrapper entries that treats a null array as empty, so
		/// default(StatesCollection) equals a collection built from an empty array.
		/// </summary>
		public struct StatesCollection
		{
			static readonly StateWrapper[] m_Empty = new StateWrapper[0];
			StateWrapper[] m_States;
			public StateWrapper[] States
			{
				get
				{
					return m_States ?? m_Empty;
				}
			}

			public StatesCollection(StateWrapper[] states)
			{
				m_States = states;
			}

			public override Int32 GetHashCode()
			{
				var states = States;
				// The hash XORs the length with each entry's hash, so it ignores order, while
				// Equals compares the entries position by position.
				Int32 v = states.Length;
				for (int i = 0; i < states.Length; i++)
					v ^= states[i].GetHashCode();

				return v;
			}

			public override Boolean Equals(Object obj)
			{
				if (!(obj is StatesCollection coll))
					return false;

				var cs = States;
				var vs = coll.States;
				if (vs == cs)
					return true;

				if (cs.Length != vs.Length)
					return false;

				for (int i = 0; i < cs.Length; i++)
				{
					if (!cs[i].Equals(vs[i]))
						return false;
				}

				return true;
			}

			/// <summary>
			/// Produces text such as "A (2), B (1)", where A and B are the states' own text.
			/// </summary>
			public override String ToString()
			{
				return String.Join(", ", States.Select(s => $"{s.State} ({s.Count})"));
			}
		}

		StatesCollection m_ChildStates = default(StatesCollection);
		IDisposable m_ChildStatesSubscription;
		/// <summary>
		/// The snapshot of the children taken by the last UpdateChildrenStates. The third
		/// collection handler uses it to find rows that are no longer in Children.
		/// </summary>
		AlarmItemView[] m_LastChildren = new AlarmItemView[0];
		public StatesCollection ChildStates
		{
			get
			{
				return m_ChildStates;
			}
			set
			{
				DoPropertyChange(ref m_ChildStates, "ChildStates", value);
			}
		}

		public bool HasChildStates
		{
			get
			{
				return m_ChildStates.States.Length > 0;
			}
		}

		/// <summary>
		/// Moves the property subscriptions to the current children and recomputes ChildStates. The
		/// old subscription is disposed first so that a removed child can no longer trigger
		/// recomputes.
		/// </summary>
		void UpdateChildrenStates()
		{
			AlarmItemView[] children = Children
				.OfType<AlarmItemView>()
				.ToArray();

			if (m_ChildStatesSubscription != null)
			{
				m_ChildStatesSubscription.Dispose();
				m_ChildStatesSubscription = null;
			}
			
			// Listening to both State and ChildStates makes a change anywhere below recompute this
			// node, whose own ChildStates change then notifies its parent.
			m_ChildStatesSubscription = children.Select
				(
					(ch) => ch.AddPropertyChangedHandler(OnChildStatesPropertyChanged, "State", "ChildStates")
				)
				.ToDisposable();

			m_LastChildren = children;
			ChildStates = GetUpdatedChildrenStates();

		}

		/// <summary>
		/// Adds each child's own state if it is not Normal, plus the child's ChildStates counts,
		/// which already cover deeper levels. For example, child A in state X, and child B in
		/// Normal with ChildStates X(2), Y(1), give X(3), Y(1).
		/// </summary>
		StatesCollection GetUpdatedChildrenStates(AlarmItemView[] children = null)
        {
			children = children ?? Children
				.OfType<AlarmItemView>()
				.ToArray();

			Dictionary<AlarmStateWrapper, UInt32> children_states = new Dictionary<AlarmStateWrapper, UInt32>();
			for (int i = 0; i < children.Length; i++)
			{
				var st = children[i].State;
				// Null and Normal states are left out, so a subtree with nothing active gives an
				// empty collection and HasChildStates is false.
				if (st != null && !AlarmStateWrapper.Normal.Equals(st))
				{
					children_states.TryGetValue(st, out UInt32 count);
					children_states[st] = count + 1;
				}

				var grandchildren_states = children[i].ChildStates.States;
				if (grandchildren_states.Length > 0)
				{
					for (int j = 0; j < grandchildren_states.Length; j++)
					{
						children_states.TryGetValue(grandchildren_states[j].State, out UInt32 count);
						children_states[grandchildren_states[j].State] = count + grandchildren_states[j].Count;
					}
				}
				
			}

			return new StatesCollection
				(
					children_states.Select
						(
							kvp =>
								new StateWrapper
								{
									Count = kvp.Value,
									State = kvp.Key
								}
						)
						.ToArray()
				);
		}

        /// <summary>
        /// Recomputes from the current Children but keeps the existing subscriptions. Only
        /// UpdateChildrenStates changes which children are watched.
        /// </summary>
        void OnChildStatesPropertyChanged(AlarmItemView child, string propertyName)
        {
            ChildStates = GetUpdatedChildrenStates();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // A change to IsLastChild is pushed to every created descendant's
            // ParentTreeBranchStates, with this node as the branch.
            if (propertyName == "IsLastChild")
            {
                UpdateParentTreeBranchStateForChildren(this, this.IsLastChild);
            }

            // HasChildStates is derived from ChildStates, so a binding to it is notified here.
            if (propertyName == "ChildStates")
            {
                this.RaisePropertyChanged("HasChildStates");
            }

        }

		#endregion // Public - states

		#region Private - helper methods
		void OnDisplayInfoCreated(IAlarmsViewItemView displayInfo)
		{
			// Re-raises each property change of the info view under the same name, so the
			// forwarding properties such as Name and State update their bindings.
			m_DisplayInfoSubscription = displayInfo.AddPropertyChangedHandler
				((x, propertyName) => this.RaisePropertyChanged(propertyName));
		}

		void InitializeChildrenSource()
		{
			m_ChildrenSource = null;

			// If the wrapped item is both an AlarmsModel and an IAlarmInfoItem, the second check
			// wins and Children is used.
			if (this.WrappedItem is AlarmsModel alarmsModel)
				m_ChildrenSource = alarmsModel.Alarms;

			if (this.WrappedItem is IAlarmInfoItem infoItem)
				m_ChildrenSource = infoItem.Children;

			ChildrenSource = () => m_ChildrenSource;
		}
        #endregion // Private - helper methods

        #region Public - IFlatViewItem support
        /// <summary>
        /// Inserts this node and then, if it is expanded, its visible subtree. Deferring
        /// notifications batches the whole insertion into one change of the flat list.
        /// </summary>
        public void AddSelfAndVisibleChildren(AlarmsView browser)
        {
            using (browser.FlatView.DeferNotifications())
            {
                browser.FlatView.Add(this);
                AddVisibleChildren(browser);
            }
        }
        
		/// <summary>
		/// Recurses through AddSelfAndVisibleChildren, so children of collapsed descendants are
		/// never added.
		/// </summary>
		void AddVisibleChildren(AlarmsView browser)
        {
            if (IsExpanded)
            {
                using (browser.FlatView.DeferNotifications())
                {
                    foreach (var ch in Children)
                    {
                        ((AlarmItemView)ch).AddSelfAndVisibleChildren(browser);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddSelfAndVisibleChildren. It removes this node's row and, if it is expanded,
        /// the rows of its visible subtree.
        /// </summary>
        public void RemoveSelfAndVisibleChildren(AlarmsView browser)
        {
            using (browser.FlatView.DeferNotifications())
            {
                browser.FlatView.Remove(this);
                RemoveVisibleChildren(browser);
            }
        }

        void RemoveVisibleChildren(AlarmsView browser)
        {
            if (IsExpanded)
            {
                using (browser.FlatView.DeferNotifications())
                {
                    foreach (var ch in Children)
                    {
                        ((AlarmItemView)ch).RemoveSelfAndVisibleChildren(browser);
                    }
                }
            }
        }

        public IParentInfo<object> ParentInfo { get; private set; }
		#endregion // Public - IFlatViewItem support

		public String Name
        {
            get
            {
                // This and the properties that follow read the info view, so the first read
                // creates it. After Dispose they return null.
                return DisplayInfo?.Name;
            }
        }

        public Int32? Priority
        {
            get
            {
                return DisplayInfo?.Priority;
            }
        }

        public AlarmStateWrapper State
        {
            get
            {
                return DisplayInfo?.State;
            }
        }

        public DateTime? RaiseTime
        {
            get
            {
                return DisplayInfo?.RaiseTime;
            }
        }

        public DateTime? CancelTime
        {
            get
            {
                return DisplayInfo?.CancelTime;
            }
        }

        public DateTime? AckedTime
        {
            get
            {
                return DisplayInfo?.AckedTime;
            }
        }

        public DateTime? ResetTime
        {
            get
            {
                return DisplayInfo?.ResetTime;
            }
        }

		public VariableModel VariableModel
		{
			get
			{
				// For an alarm point, the variable is taken from its definition, read as the alias
				// AlarmDefinition. For an alarm path, it is taken from the path itself.
				if (WrappedItem is AlarmPointModel point)
				{
					var ad = point.AlarmDefinition as AlarmDefinition;
					return ad.VarModel.Element;
				}

				if (WrappedItem is AlarmPathModel path)
				{
					return path.VariableModel;
				}

				return null;
			}
		}

		#region ISelectable

		/// <summary>
		/// Attaching the node's lookup under the view's lookup exposes the selected item's context
		/// through the view until OnDeselected detaches it.
		/// </summary>
		protected override void OnSelected()
        {
            var browser = this.GetPredecessor<AlarmsView>();

            if (browser != null)
                GlobalContext.LookupManager.GetLookup(browser, true).AddChild(m_Lookup);
        }
		
        protected override void OnDeselected()
        {
            var browser = this.GetPredecessor<AlarmsView>();

            if (browser != null)
                GlobalContext.LookupManager.GetLookup(browser, true).RemoveChild(m_Lookup);
        }
        #endregion // ISelectable

        #region IDisposable

        /// <summary>
        /// Disposes the subscriptions and then drops the info view. The info view is disposed only
        /// if it was already created, so disposing never forces its creation.
        /// </summary>
        void IDisposable.Dispose()
        {
			if (m_ChildStatesSubscription != null)
			{
				m_ChildStatesSubscription.Dispose();
				m_ChildStatesSubscription = null;
			}

			if (m_Subscription != null)
			{
				m_Subscription.Dispose();
				m_Subscription = null;
			}

            if (m_DisplayInfoSubscription != null)
            {
                m_DisplayInfoSubscription.Dispose();
                m_DisplayInfoSubscription = null;
            }

            var oldDisplayInfoView = m_DisplayInfo;

            m_DisplayInfo = null;

            if (oldDisplayInfoView != null && oldDisplayInfoView.IsValueCreated && oldDisplayInfoView.Value is IDisposable)
                (oldDisplayInfoView.Value as IDisposable).Dispose();

			if (m_Subscription != null)
			{
				m_Subscription.Dispose();
				m_Subscription = null;
			}
		}
        #endregion // IDisposable


		Boolean m_IsLastChild = false;
		public Boolean IsLastChild
		{
			get { return m_IsLastChild; }
			set { DoPropertyChange(ref m_IsLastChild, "IsLastChild", value); }
		}

		/// <summary>
		/// Null for a root, or when the parent does not implement ITreeBranch.
		/// </summary>
		public ITreeBranch ParentTreeBranch => ParentInfo?.Parent as ITreeBranch;

		TreeBranchParentStates m_ParentTreeBranchStates;
		public TreeBranchParentStates ParentTreeBranchStates
		{
			get
			{
				// Created on first access, with this node as its owner.
				if (m_ParentTreeBranchStates == null)
					m_ParentTreeBranchStates = new TreeBranchParentStates(this);

				return m_ParentTreeBranchStates;
			}

			set
			{
				DoPropertyChange(ref m_ParentTreeBranchStates, "ParentTreeBranchStates", value);
			}
		}

		/// <summary>
		/// Updates this node's record of the given branch, then passes the same update down through
		/// its created descendants.
		/// </summary>
		public void UpdateParentTreeBranchStateForChildrenAndSelf(ITreeBranch parentBranch, bool value)
		{
			this.ParentTreeBranchStates.UpdateParentState(parentBranch, value);
			this.UpdateParentTreeBranchStateForChildren(parentBranch, value);
		}

		public void UpdateParentTreeBranchStateForChildren(ITreeBranch parentBranch, bool value)
		{
			if (m_HasChildrenCreated)
			{
				foreach (var ch in this.Children.OfType<ITreeBranch>())
				{
					ch.UpdateParentTreeBranchStateForChildrenAndSelf(parentBranch, value);
				}
			}
		}


		/// <summary>
		/// Changes the expansion without keeping the user flag that the IsExpanded setter records,
		/// so a programmatic change leaves ExpandByUser as it was.
		/// </summary>
		internal void SetIsExpandedInternal(Boolean v)
		{
			Boolean expand_by_user = m_TreeFilterFlags.ExpandByUser;
            IsExpanded = v;
			m_TreeFilterFlags.ExpandByUser = expand_by_user;
		}

		#region ITreeStructureFilterItem

		TreeStructureFilterItemFlags ITreeStructureFilterItem<Object>.Flags
		{
			get => m_TreeFilterFlags;
			set => m_TreeFilterFlags = value;
		}

		TreeStructureFilterItemFlags m_TreeFilterFlags = new TreeStructureFilterItemFlags(false, false, false, -1);

		#endregion // ITreeStructureFilterItem
	}

}
