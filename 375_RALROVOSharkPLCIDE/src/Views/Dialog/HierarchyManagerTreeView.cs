/*
 * Builds a tree of certificate views over an observable asset list and keeps a flat, sorted list
 * of the visible rows beside it. The constructor turns each Certificate asset into a
 * CertificateView and registers a composite lookup. It then subscribes to changes in that
 * projection, so added, removed or reset roots update FlatView through the views'
 * AddSelfAndVisibleChildren and RemoveSelfAndVisibleChildren. The default collection view of
 * FlatView is ordered by each item's AbsoluteOrder. Dispose unsubscribes first, then removes and
 * disposes the views and detaches the lookup.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class HierarchyManagerTreeView 
        : ListViewModelBase<CertificateView>
            , IChild<object>
            , IGuiContextProvider
            , ICommandable
            , ILocallyCommandable
            , IFlatListView<CertificateView>, IDisposable
    {
        #region class members

        public const string DefaultViewKey = "HIERARCHY_TREEVIEW";
        public const int DepthStep = 15;
        public IObservableList<CertificateView> FlatView { get; }
        public IParentInfo<object> ParentInfo { get; }
        /// <summary>
        /// The sort key is AbsoluteOrder for a CertificateView and 0 for any other item; the static
        /// constructor makes the order ascending.
        /// </summary>
        private static readonly SortBase s_CustomSort = Sort.Create<int>(target => (target is CertificateView statusView) ? (statusView.AbsoluteOrder, true) : (0, true));

        #endregion
        #region volatiles
        protected volatile LookupBase m_Lookup;
        private IDisposable m_ChildrenSubscription;

        #endregion
        #region static fields

        #endregion
        #region static methods

        /// <summary>
        /// Counters are static, so they are shared by every instance, and nothing here removes an
        /// entry.
        /// </summary>
        private static ConcurrentDictionary<string, int> s_OrderCounters = new ConcurrentDictionary<string, int>();

        static HierarchyManagerTreeView()
        {
            s_CustomSort.SortDirection = ListSortDirection.Ascending;
            s_CustomSort.SortOrder = 1;
        }

        public static int GetOrder(string identifier, int toDepth)
        {
            // AddOrUpdate returns the new running total, so subtracting toDepth gives the total
            // before this call. For example, ("a", 3) stores 3 and returns 0, and a later ("a", 2)
            // stores 5 and returns 3.
            return s_OrderCounters.AddOrUpdate(identifier, toDepth, (k, v) => v + toDepth) - toDepth;
        }

        #endregion

        #region Construction

        private readonly IObservableList<IX509Asset> m_ManagedAssets;

        public HierarchyManagerTreeView(string identifier, IObservableList<IX509Asset> assets) : base(true)
        {
            m_ManagedAssets = assets;
            ParentInfo = new ParentInfo();
            FlatView = new ObservableCollectionImpl<CertificateView>();
            var glm = GlobalContext.LookupManager;
            m_Lookup = glm.GetLookup(this, _ => new CompositeLookup(), true);
            ContextsList.Add(this);
            // OfType drops assets that are not Certificate, and the bindable projection follows
            // later changes to assets.
            var localItems = assets.AsBindable().OfType<Certificate>().Select(child => new CertificateView(child, identifier, true));
            Children = localItems.AsObservableList(false);
            (CollectionViewSource.GetDefaultView(FlatView) as ListCollectionView).CustomSort = s_CustomSort;
            m_ChildrenSubscription = Children.AddCollectionChangedHandler(
                view => view.AddSelfAndVisibleChildren(this),
                view => view.RemoveSelfAndVisibleChildren(this),
                () =>
                {
                    FlatView.Clear();
                    foreach (var child in Children)
                    {
                        child.AddSelfAndVisibleChildren(this);
                    }
                });
            // The handler reacts only to later changes, so the roots that already exist are added
            // here.
            foreach (var child in Children)
            {
                FlatView.Add(child);
            }
        }

        #endregion

        public IEnumerable<CertificateView> FlatChildren
        {
            get
            {
                foreach (var child in Children)
                {
                    yield return child;
                    foreach (var c in child.FlatChildren)
                    {
                        yield return c;
                    }
                }
            }
        }

        public void DeleteItem(CertificateView view)
        {
            // The asset is matched by reference against the view's wrapped item. Its rows leave
            // FlatView before the asset leaves the managed list.
            var dsr = m_ManagedAssets.FirstOrDefault(c => (object)c == view.WrappedItem);
            view.RemoveSelfAndVisibleChildren(this);
            m_ManagedAssets.Remove(dsr);
        }

        public void Dispose()
        {
            // Detaching first stops later changes to Children from adding rows back while teardown
            // runs.
            m_ChildrenSubscription?.Dispose();
            m_ChildrenSubscription = null;
            // FlatChildren walks the live tree lazily, so it is copied before any rows are
            // removed.
            var segments = FlatChildren.ToList();
            foreach (var child in this.Children)
            {
                child.RemoveSelfAndVisibleChildren(this);
            }
            foreach (var segment in segments)
            {
                segment.Dispose();
            }
            FlatView.Clear();
            // Swapping in null lets only one caller receive the lookup, so a repeated Dispose
            // skips the detach.
            var lookup = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
            if (lookup != null)
            {
                ((LookupBase)GlobalContext.LookupManager.UIContextLookup).RemoveChild(lookup);
            }
        }
    }
}
