/*
 * Holds a controller's task list as ControllerTaskView children and tracks whether any of them was
 * edited. Each child added to Children gets a subscription in m_SubscriptionMap that raises this
 * list's HasChange when the child reports a change. Removing a child or resetting the list
 * disposes that subscription and detaches the child's lookup from this list's composite lookup.
 * CommitChanges renumbers task ids before clearing the flags on the list and on each task, and the
 * constructor registers the add-task command. The composite lookup is attached to the parent's
 * lookup on focus or activation and detached in Dispose.
 */
namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.Specialized;
    using System.Runtime.CompilerServices;
    
    
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Lookup;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Controls.Wpf;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

    #region class ControllerTasksView
    public class ControllerTasksView : ListViewModelBase<ControllerTaskView>, IControllerSubEditor
    {
        #region fields
        /// <summary>
        /// Composite lookup that collects the lookups of selected tasks. It is set to null in
        /// Dispose, which is why each use checks it first.
        /// </summary>
        private LookupBase m_Lookup;
        /// <summary>
        /// One disposable per subscribed task, keyed by the task instance; Dictionary.Add in
        /// Subscribe throws if the same instance is subscribed twice.
        /// </summary>
        private Dictionary<object, IDisposable> m_SubscriptionMap = new Dictionary<object,IDisposable>();
        #endregion // fields
        #region properties & events
        public string Name
        {
            // Localized display name through GT.
            get { return GT._("Tasks"); }
        }

        public System.Windows.Media.Imaging.BitmapSource Icon
        {
            // Image loaded through the bitmap cache from the solution assembly's resources.
            get { return BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/tasks_16_enabled.png"); }
        }
        #endregion // properties & events

        #region life cycle
        public ControllerTasksView()
        {
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, _ => new CompositeLookup());
            ContextsList.Add(this);
            ParentInfo = new ParentInfo();
            // Registers add-item, plus sort, multiselect sort and filter clearing with predicates
            // that always return false, so those three commands stay disabled for this list.
            CommandList.AddRange(new System.Windows.Input.ICommand[] {
                new RoutedCommandModel<string>(BaseCommands.AddItem, _ =>
                {
                    // Picks a name based on "task" that no existing child uses.
                    var newName = SolutionRules.DetermineNonCollidingNewName("task", Children.Select(x => x.Name).ToArray());
                    // New tasks start as normal operation tasks with id 0, priority 0, no
                    // programs, and freewheeling parameters with a sleep ratio of 50; the id is
                    // set later by CommitChanges.
                    var newTask = new ControllerTaskView(RALROVO.SharkPLC.ExecutableImage.TaskCategory.NormalOperationTask, newName, 0, 0, Enumerable.Empty<RALROVO.SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference>(), new SharkPLC.IDE.Definitions.SolutionModel.TaskFreewheelingParameters { SleepRatio = 50 }, false);
                    Children.Add(newTask);

                }, SharkPLC.IDE.Definitions.Behavior.Rules.SolutionRules.GlobalCommandCanExecutePredicate),
                new RoutedCommandModel<object>(BaseCommands.Sort, _ => { }, _ => false),
                new RoutedCommandModel<object>(BaseCommands.SortMultiselect, _ => { }, _ => false),
                new RoutedCommandModel<object>(BaseCommands.ClearFilterValues, _ => { }, _ => false),
            });
        }
        #endregion // life cycle

        #region methods

        #region overrides

        protected override void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // A reset supplies no old items, so all subscriptions and task lookups are torn down
            // from the map and rebuilt from the current Children.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                //Cleanup the mappings.
                foreach (var d in m_SubscriptionMap.Values)
                    d.Dispose();
                var lookup = m_Lookup;
                if (lookup != null)
                {
                    foreach (var x in m_SubscriptionMap.Keys)
                    {
                        lookup.RemoveChild(GlobalContext.LookupManager.GetLookup(x));
                    }
                }
                m_SubscriptionMap.Clear();

                //Add mappings.
                foreach (var a in Children.OfType<ControllerTaskView>())
                    Subscribe(a);

            }
            else if (args.NewItems != null)
            {
                //Add mappings
                foreach (var a in args.NewItems.OfType<ControllerTaskView>())
                    Subscribe(a);
            }
            else if (args.OldItems != null)
            {
                // For each removed task, the subscription is disposed and dropped from the map and
                // the task's lookup is detached; the indexer throws if the task was never
                // subscribed.
                foreach (var a in args.OldItems.OfType<ControllerTaskView>())
                {
                    m_SubscriptionMap[a].Dispose();
                    m_SubscriptionMap.Remove(a);
                    var lookup = m_Lookup;
                    if (lookup != null) lookup.RemoveChild(GlobalContext.LookupManager.GetLookup(a));
                }
            }
            // Any add, removal or reset counts as an edit of the list.
            HasChange = true;
        }

        /// <summary>
        /// The handler ORs the task's flag into the list's flag. A task becoming changed marks the
        /// list, while a task clearing its flag leaves the list flag as it is.
        /// </summary>
        private void Subscribe(ControllerTaskView item)
        {
            //Register as changed item.
            m_SubscriptionMap.Add(item, new IDisposable[]{
                item.AddPropertyChangedHandler(x => { HasChange = x.HasChange || HasChange; }, "HasChange"),
            }.ToDisposable());
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            var lookup = m_Lookup;
            // Attaches the composite lookup under the parent's lookup; OnActivated does the same.
            if (lookup != null) ParentInfo.Lookup().AddChild(lookup);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnActivated()
        {
            var lookup = m_Lookup;
            if (lookup != null) ParentInfo.Lookup().AddChild(lookup);
        }
        #endregion // overrides

        #endregion // methods

        #region IChild<object> Member

        public IParentInfo<object> ParentInfo { get; private set; }

        #endregion

        #region IEditable Member

        public void CommitChanges()
        {
            // Ids are reassigned only when something changed: normal operation tasks first, in
            // list order from 0, then all other tasks. For example, children [A normal, B other, C
            // normal] get A=0, C=1, B=2.
            if (HasChange)
            {
                byte prevId = 0;
                foreach (var task in Children.OfType<ControllerTaskView>())
                    if (task.TaskCategory == RALROVO.SharkPLC.ExecutableImage.TaskCategory.NormalOperationTask)
                        task.Id = prevId++;
                foreach (var task in Children.OfType<ControllerTaskView>())
                    if (task.TaskCategory != RALROVO.SharkPLC.ExecutableImage.TaskCategory.NormalOperationTask)
                        task.Id = prevId++;
            }

            // Renumbering sets changed ids and raises those tasks' HasChange, which the
            // subscriptions forward to this list, so the list flag is cleared only afterwards.
            // Each task's CommitChanges then clears its own flag, which the OR handler does not
            // turn back into true.
            HasChange = false;
            foreach (var task in Children.OfType<ControllerTaskView>())
                task.CommitChanges();
        }

        public void DiscardChanges()
        {
            // Clears the list flag before the children; a task clearing its flag cannot set it
            // again through the OR handler.
            HasChange = false;
            foreach (var task in Children.OfType<ControllerTaskView>())
                task.DiscardChanges();
        }
        bool m_HasChange;
        public bool HasChange
        {
            get { return m_HasChange; }
            private set { DoPropertyChange(ref m_HasChange, () => HasChange, value); }
        }
        #endregion

        #region IDisposable Member
        public void Dispose()
        {
            // Detaches the composite lookup from the parent and nulls it, so handlers that run
            // later skip the lookup work.
            var lookup = m_Lookup;
            if (lookup != null)
                ParentInfo.Lookup().RemoveChild(lookup);
            m_Lookup = null;

            // Children implementing IDisposable are disposed.
            foreach (var d in Children.OfType<IDisposable>())
                d.Dispose();
        }
        #endregion
    }
    #endregion // class ControllerTasksView

}
