/*
 * Presents a controller's alarm channels as an editable list of AlarmChannelView children, with
 * local edits kept apart from the stored data until they are committed. The constructor builds one
 * child per stored definition and registers add, sort and clear-filter commands. It also
 * subscribes to the controller's property changes, so that an outside change to the channel list
 * rebuilds the children. OnChildrenCollectionChanged and Subscribe keep a per-child HasChange
 * subscription and the lookup tree in step with the Children collection. CommitChanges writes the
 * editable children back, DiscardChanges reloads from the controller, and Dispose releases every
 * subscription. A static metadata class supplies the three grid column rules for this view.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using Bindable.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;

using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using FilterHelper = RALROVO.ApplicationModel.View.Filtering.Helper;
using SortHelper = RALROVO.ApplicationModel.View.Sorting.Helper;

#endregion

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
    /// <summary>
    /// AlarmChannels View
    /// </summary>
    public partial class AlarmChannelsView : ListViewModelBase<AlarmChannelView> , IControllerSubEditor, IGuiContextProvider, IFocusable, ICommandable, IEditable, ILocallyCommandable, IColumnProvider, IViewModel, IChild<object>, IDisposable
    {
        #region Fields

        private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

        /// <summary>
        /// Composite lookup owned by this view; it is attached to the parent's lookup on focus or
        /// activation and detached in Dispose, and the lookups of removed children are taken out of
        /// it.
        /// </summary>
        private LookupBase m_Lookup;
        /// <summary>
        /// Maps each subscribed child view to the disposable that ends its HasChange subscription;
        /// the keys are also used to find the child lookups to remove on a Reset.
        /// </summary>
        private Dictionary<object, IDisposable> m_SubscriptionMap;
        private IDisposable m_ControllerSubscription;
        private Boolean m_HasChange;
        private Document.Item m_Controller;
        private PropertyChangedEventHandler m_CurrentFilterPropertyChangedHandler;
        private PropertyChangedEventHandler m_CurrentSortPropertyChangedHandler;
        private NotifyCollectionChangedEventHandler m_ColumnsCollectionChangedHandler;
        private IBindableQuery m_Columns;
        /// <summary>
        /// Set during CommitChanges and DiscardChanges so that a controller change notification
        /// arriving meanwhile does not start another DiscardChanges.
        /// </summary>
        private Boolean m_SuppresViewUpdate;
        #endregion
        #region Properties

        public FilterBase CurrentFilter { get; private set; }

        public SortBase CurrentSort { get; private set; }


        public string Name
        {
            get { return GT._("Messaging"); }
        }

        public BitmapSource Icon
        {
            get { return BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/messaging_16_enabled.png", default(BitmapCachingOptions), true); }
        }

        /// <summary>
        /// Reads and writes the list straight on the controller item, so setting it replaces the
        /// whole stored list; the getter may return null, which callers check.
        /// </summary>
        public IEnumerable<AlarmChannelDefinition> AlarmChannels
        {
            get 
            { 
                return Definitions.SolutionModel.AlarmChannels
                                    .AlarmChannelsProperty.Get(m_Controller); 
            }
            set 
            { 
                Definitions.SolutionModel.AlarmChannels
                             .AlarmChannelsProperty.Set(m_Controller, value); 
            }
        }
        
        #endregion

        #region Construction

        public AlarmChannelsView(Document.Item controller) 
        {
            // While this is true, children added here do not mark the view as changed in
            // OnChildrenCollectionChanged.
            m_Initializing = true;
            {
                m_Controller = controller;
                ParentInfo = new ParentInfo();
                m_SubscriptionMap = new Dictionary<object, IDisposable>();

                // Gets or creates this view's lookup, using a new CompositeLookup as the factory.
                m_Lookup = GlobalContext.LookupManager.GetLookup(
                    this, 
                    x => new CompositeLookup(), 
                    true);
                ContextsList.Add(this);

                if (AlarmChannels != null)
                    foreach(AlarmChannelDefinition item in AlarmChannels)
                        Children.Add(new AlarmChannelView(item, false));
         }
            m_Initializing = false;

            CommandList.AddRange(
                new RoutedCommandModel<string>(BaseCommands.AddItem,
                        x =>
                        {
                            // Picks a name built from "alrchannel" that differs from every current
                            // child name, so repeated adds never duplicate a name.
                            string strName = SolutionRules.DetermineNonCollidingNewName(
                                "alrchannel", Children.Select(y => y.Name).ToArray());

                            // Default parameters...
                            var parameters = new AlarmChannelSmtpParameters();
                            // The owner is the item wrapped by the nearest ControllerEditor
                            // ancestor, so this command needs the view to sit under such an
                            // editor.
                            AlarmChannelParameters.OwnerProperty.Set(parameters,
                                                                     this.GetPredecessor<ControllerEditor>().WrappedItem.GetRef());

                            var item = new AlarmChannelView(strName, Enumerable.Empty<string>(),
                                                            parameters,
                                                            false);
                            // Adding the child raises OnChildrenCollectionChanged, which
                            // subscribes to it and sets HasChange; nothing is stored until
                            // CommitChanges.
                            Children.Add(item);
                        },
                        x => SolutionRules.GlobalCommandCanExecutePredicate(x)),
                new RoutedCommandModel<object>(BaseCommands.Sort,
                        x => SortHelper.SetSort(CurrentSort as SortUnion, x as SortBase),
                        x => true),
                new RoutedCommandModel<object>(BaseCommands.SortMultiselect,
                        x => SortHelper.SetSortMultiselect(CurrentSort as SortUnion, x as SortBase),
                        x => true),
                new RoutedCommandModel<object>(BaseCommands.ClearFilterValues,
                        async x =>
                            {
                                // Walks the current filter and all its descendants in turn,
                                // awaiting each returned CommandContext before clearing the next,
                                // so the clears run one after another.
                                if (CurrentFilter == null)
                                    return;

                                foreach (FilterBase filter in FilterHelper.DescendantsAndSelf(CurrentFilter))
                                {
                                    var ctx = FilterHelper.ClearFilterValue(filter) as CommandContext;
                                    if (ctx != null)
                                        await ctx.AttachConfigureAwait();
                                }
                            },
                        x => true)
                );

            // The handler itself filters by property name; the returned disposable is released in
            // Dispose.
            m_ControllerSubscription = m_Controller.AddPropertyChangedHandler(OnWrappedItemPropertyChanged, String.Empty);
        }

        private Boolean m_Initializing;
        private void OnWrappedItemPropertyChanged(Document.Item obj, String propertyName)
        {
            // Only a change to the stored channel list matters; it throws away local edits and
            // rebuilds the children from the controller.
            if (propertyName == Definitions.SolutionModel.AlarmChannels.AlarmChannelsProperty.Name)
            {
                if (!m_SuppresViewUpdate)
                    DiscardChanges();
            }
        }

        protected override void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // A Reset carries no list of old items, so every subscription is dropped, every
            // tracked child lookup is removed, and the current children are subscribed again from
            // scratch.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (IDisposable disp in m_SubscriptionMap.Values)
                    disp.Dispose();

                LookupBase compLookup = m_Lookup;
                if (compLookup != null)
                    foreach (object item in m_SubscriptionMap.Keys)
                        compLookup.RemoveChild(GlobalContext.LookupManager.GetLookup(item, true));

                m_SubscriptionMap.Clear();

                foreach (AlarmChannelView subView in Children.OfType<AlarmChannelView>())
                    Subscribe(subView);
            }
            else 
            {
                if (args.NewItems != null)
                    foreach (AlarmChannelView subView in args.NewItems.OfType<AlarmChannelView>())
                        Subscribe(subView);

                if (args.OldItems != null)
                {
                    LookupBase compositeLookup = m_Lookup;

                    foreach (var alrview in args.OldItems.OfType<AlarmChannelView>())
                    {
                        // Every removed child must have been subscribed when added; the indexer
                        // throws KeyNotFoundException for a view that is not in the map.
                        m_SubscriptionMap[alrview].Dispose();
                        m_SubscriptionMap.Remove(alrview);

                        if (compositeLookup != null)
                            compositeLookup.RemoveChild(GlobalContext.LookupManager.GetLookup(alrview, true));
                    }
                }
            }
            
            // Any structural change after construction marks the list dirty; DiscardChanges resets
            // the flag afterwards.
            if (!m_Initializing)
                HasChange = true;
        }

        private void Subscribe(AlarmChannelView item)
        {
            IDisposable[] disps = 
                {
                    item.AddPropertyChangedHandler(x =>
                        {
                            // The flag only accumulates: a child becoming dirty sets HasChange,
                            // but a child turning clean never clears it. For example, with
                            // children A and B, if A goes true and then false, HasChange stays
                            // true.
                            HasChange = x.HasChange || HasChange;
                        }, "HasChange")
                };

            // Dictionary.Add throws on a duplicate key, so one view instance cannot be subscribed
            // twice unless it was removed first.
            m_SubscriptionMap.Add(item, disps.ToDisposable());
        }
        #endregion

        #region IFocusable Members


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // Reads the field into a local, since Dispose sets it to null; focus and activation
            // both attach this view's lookup to the parent's lookup.
            LookupBase lookup = m_Lookup;
            if (lookup != null)
                ParentInfo.Lookup().AddChild(lookup);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnActivated()
        {
            LookupBase lookup = m_Lookup;
            if (lookup != null)
                ParentInfo.Lookup().AddChild(lookup);
        }


        #endregion

        #region IParentInfoProvider Members

        public IParentInfo<object> ParentInfo { get; private set; }

        #endregion

        #region IEditable Members

        public void CommitChanges()
        {
            try
            {
                m_SuppresViewUpdate = true;

                // Read-only children are left out of the stored list; the query is turned into an
                // array before it is assigned to the controller.
                AlarmChannels = (from alrview in Children
                                 where !alrview.ReadOnly
                                 select alrview.GetDefinition()).ToArray();

                // Cleared before the children commit; because of the accumulating handler,
                // children turning clean cannot set it back to true.
                HasChange = false;

                foreach (AlarmChannelView item in Children.OfType<AlarmChannelView>())
                    item.CommitChanges();
            }
            finally
            {
                m_SuppresViewUpdate = false;
            }

        }

        public void DiscardChanges()
        {
            try
            {
                m_SuppresViewUpdate = true;

                // The removals and additions below go through OnChildrenCollectionChanged, which
                // marks the list dirty; the flag is reset once the children are rebuilt.
                Children.Clear();

                if (AlarmChannels != null)
                    Children.AddRange(
                        from alrdef in AlarmChannels
                        select new AlarmChannelView(alrdef, false));

                HasChange = false;

                foreach (AlarmChannelView item in Children.OfType<AlarmChannelView>())
                    item.DiscardChanges();
            }
            finally
            {
                m_SuppresViewUpdate = false;
            }
        }

        /// <summary>
        /// Set only inside this class; changes go through DoPropertyChange under the name
        /// "HasChange", which the parent can watch.
        /// </summary>
        public Boolean HasChange
        {
            get { return m_HasChange; }
            private set
            {
                DoPropertyChange(ref m_HasChange, "HasChange", value);
            }
        }
        #endregion

        #region Private Implementation

        private Tuple<object, IViewModel> TranslateIdataItem(object dataitem)
        {
            return Tuple.Create(dataitem, (IViewModel)dataitem);
        }

        /// <summary>
        /// Schedules a refresh of the default WPF collection view over Children with
        /// DelayedRefresh(200); the cast assumes that view is a ListCollectionView.
        /// </summary>
        private void IssueViewCollRefresh()
        {
            ListCollectionView view = (ListCollectionView)
                CollectionViewSource.GetDefaultView(this.Children);

            view.DelayedRefresh(200);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Detaches the lookup first, then ends the controller and child subscriptions, and finally
        /// unhooks any filter, sort and column handlers. Each step checks for null, so calling
        /// Dispose again does no harm.
        /// </summary>
        public void Dispose()
        {
            LookupBase lookup = m_Lookup;
            if (lookup != null)
                ParentInfo.Lookup().RemoveChild(lookup);

            m_Lookup = null;

            if (m_ControllerSubscription != null)
            {
                m_ControllerSubscription.Dispose();
                m_ControllerSubscription = null;
            }

            if (m_SubscriptionMap != null)
            {
                // The values are copied into a list before disposing and clearing the map.
                foreach (IDisposable item in m_SubscriptionMap.Values.ToList())
                    item.Dispose();

                m_SubscriptionMap.Clear();
            }

            if (m_CurrentFilterPropertyChangedHandler != null)
            {
                CurrentFilter.PropertyChanged -= m_CurrentFilterPropertyChangedHandler;
                m_CurrentFilterPropertyChangedHandler = null;
                CurrentFilter = null;
            }

            if (m_CurrentSortPropertyChangedHandler != null)
            {
                CurrentSort.PropertyChanged -= m_CurrentSortPropertyChangedHandler;
                m_CurrentSortPropertyChangedHandler = null;
                CurrentSort = null;
            }

            if (m_Columns != null)
            {
                if (m_ColumnsCollectionChangedHandler != null)
                {
                    m_Columns.CollectionChanged -= m_ColumnsCollectionChangedHandler;
                    m_ColumnsCollectionChangedHandler = null;
                }

                m_Columns.Dispose();
                m_Columns = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Describes the data-grid columns of the alarm channel list: Name, Type and Parameters, each
    /// with its own comparison key and a distinct priority.
    /// </summary>
    internal static class ControllerMessagingViewMetadata
    {
        /// <summary>
        /// Sorts by the channel view's Name and filters by whether the name contains the filter
        /// text.
        /// </summary>
        private static readonly ResourceColumnDataGridRules ColumnRules_Name = new ResourceColumnDataGridRules(
                "ControllerEditorMessaging_Name")
        {
            ComparisonKey = Tuple.Create("Name"),

            Sort = Sort.Create<String>(x =>
                        Tuple.Create((x as AlarmChannelView).Name, true)),
            Filter = ContainFilter.Create<String>(x =>
                        ValueTuple.Create((x as AlarmChannelView).Name, true)),

            Priority = -100,
        };

        /// <summary>
        /// Sorts and filters on the string form of ChannelKind.
        /// </summary>
        private static readonly ResourceColumnDataGridRules ColumnRules_Type = new ResourceColumnDataGridRules(
                "ControllerEditorMessaging_Type")
        {
            ComparisonKey = Tuple.Create("Type"),

            Sort = Sort.Create<String>(x =>
                        Tuple.Create((x as AlarmChannelView).ChannelKind.ToString(), true)),
            Filter = ContainFilter.Create<String>(x =>
                        ValueTuple.Create((x as AlarmChannelView).ChannelKind.ToString(), true)),

            Priority = -200,
        };

        /// <summary>
        /// Has no sort or filter rule, so this column cannot be sorted or filtered through these
        /// rules.
        /// </summary>
        private static readonly ResourceColumnDataGridRules ColumnRules_Parameters = new ResourceColumnDataGridRules(
                "ControllerEditorMessaging_Parameters")
        {
            ComparisonKey = Tuple.Create("Parameters"),

            Priority = -300,
        };

        /// <summary>
        /// Attached to AlarmChannelsView through its attributes; for any target it returns the same
        /// three shared rule instances, in the order Name, Type, Parameters.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(AlarmChannelsView))]
        private static Document.IDefinitionChunk m_AlarmChannelsViewRules
            = new EnumeratedSimpleDataGridRulesGenerator()
                {
                    Rules = (object target) =>
                        new[]
                        {
                            ColumnRules_Name,
                            ColumnRules_Type,
                            ColumnRules_Parameters,
                        }
                };
    }
}
