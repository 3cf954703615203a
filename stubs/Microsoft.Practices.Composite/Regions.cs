// Stand-in for Prism v2's regions (Microsoft.Practices.Composite.Regions, .Presentation.Regions and
// .Presentation.Regions.Behaviors): regions holding views, the region manager with its attached
// properties, adapter mappings, region adapters for ItemsControl/ContentControl/Selector, the view
// registry and the default region behaviors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommonServiceLocator;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;

namespace Microsoft.Practices.Composite.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
        bool Remove(string regionName);
        bool ContainsRegionWithName(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager CreateRegionManager();
    }

    public interface IRegion : INotifyPropertyChanged
    {
        IViewsCollection Views { get; }
        IViewsCollection ActiveViews { get; }
        object Context { get; set; }
        string Name { get; set; }
        IRegionManager Add(object view);
        IRegionManager Add(object view, string viewName);
        IRegionManager Add(object view, string viewName, bool createRegionManagerScope);
        void Remove(object view);
        void Activate(object view);
        void Deactivate(object view);
        object GetView(string viewName);
        IRegionManager RegionManager { get; set; }
        IRegionBehaviorCollection Behaviors { get; }
    }

    public interface IRegionBehavior
    {
        IRegion Region { get; set; }
        void Attach();
    }

    public interface IRegionBehaviorCollection : IEnumerable<KeyValuePair<string, IRegionBehavior>>
    {
        void Add(string key, IRegionBehavior regionBehavior);
        bool ContainsKey(string key);
        IRegionBehavior this[string key] { get; }
    }

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    public class ViewRegisteredEventArgs : EventArgs
    {
        public ViewRegisteredEventArgs(string regionName, Func<object> getViewDelegate) { RegionName = regionName; GetView = getViewDelegate; }
        public string RegionName { get; private set; }
        public Func<object> GetView { get; private set; }
    }

    public interface IRegionViewRegistry
    {
        event EventHandler<ViewRegisteredEventArgs> ContentRegistered;
        IEnumerable<object> GetContents(string regionName);
        void RegisterViewWithRegion(string regionName, Type viewType);
        void RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);
    }

    public static class RegionManagerExtensions
    {
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Type viewType)
        {
            ServiceLocator.Current.GetInstance<IRegionViewRegistry>().RegisterViewWithRegion(regionName, viewType);
            return regionManager;
        }

        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Func<object> getContentDelegate)
        {
            ServiceLocator.Current.GetInstance<IRegionViewRegistry>().RegisterViewWithRegion(regionName, getContentDelegate);
            return regionManager;
        }

        public static IRegionManager AddToRegion(this IRegionManager regionManager, string regionName, object view)
        {
            return regionManager.Regions[regionName].Add(view);
        }
    }

    public class RegionBehaviorCollection : IRegionBehaviorCollection
    {
        private readonly IRegion m_Region;
        private readonly Dictionary<string, IRegionBehavior> m_Behaviors = new Dictionary<string, IRegionBehavior>();

        public RegionBehaviorCollection(IRegion region) { m_Region = region; }

        public void Add(string key, IRegionBehavior regionBehavior)
        {
            if (m_Behaviors.ContainsKey(key)) throw new ArgumentException("A behavior with this key is already added: " + key);
            // A null behavior is stored here and then fails with a NullReferenceException on the
            // next line, so it stays in the collection; Prism v2 rejects a null behavior with
            // ArgumentNullException before storing anything.
            m_Behaviors.Add(key, regionBehavior);
            regionBehavior.Region = m_Region;
            regionBehavior.Attach();
        }

        public bool ContainsKey(string key) { return m_Behaviors.ContainsKey(key); }
        public IRegionBehavior this[string key] { get { return m_Behaviors[key]; } }
        public IEnumerator<KeyValuePair<string, IRegionBehavior>> GetEnumerator() { return m_Behaviors.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    using Microsoft.Practices.Composite.Regions;
    using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;

    // Prism v2 declares the behavior factory here and the host-aware behavior in .Behaviors (the shell imports only these).
    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);
        bool ContainsKey(string behaviorKey);
        IRegionBehavior CreateFromKey(string key);
    }

    /// <summary>Access to the region manager's attached properties and its UpdatingRegions event (lets tests swap the static RegionManager).</summary>
    public interface IRegionManagerAccessor
    {
        event EventHandler UpdatingRegions;
        string GetRegionName(DependencyObject element);
        IRegionManager GetRegionManager(DependencyObject element);
    }

    public class UpdateRegionsException : Exception
    {
        public UpdateRegionsException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The views of a region, or the active ones (a filter over the same items).</summary>
    public class ViewsCollection : IViewsCollection
    {
        private readonly ObservableCollection<ItemMetadata> m_Items;
        private readonly Predicate<ItemMetadata> m_Filter;
        private List<object> m_Shown = new List<object>();

        public ViewsCollection(ObservableCollection<ItemMetadata> list, Predicate<ItemMetadata> filter)
        {
            m_Items = list;
            m_Filter = filter;
            m_Items.CollectionChanged += (s, e) => Refresh();
        }

        internal void Refresh()
        {
            var now = m_Items.Where(x => m_Filter(x)).Select(x => x.Item).ToList();
            if (now.SequenceEqual(m_Shown)) return;
            var added = now.Except(m_Shown).ToList();
            var removed = m_Shown.Except(now).ToList();
            m_Shown = now;
            var h = CollectionChanged;
            if (h == null) return;
            if (removed.Count > 0) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
            if (added.Count > 0) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
            if (added.Count == 0 && removed.Count == 0) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(object value) { return m_Shown.Contains(value); }
        public IEnumerator<object> GetEnumerator() { return m_Shown.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }

    /// <summary>
    /// This is a plain class in this stub, with only IsActive raising MetadataChanged. Prism v2's
    /// ItemMetadata is a DependencyObject whose Name and IsActive are dependency properties.
    /// </summary>
    public class ItemMetadata
    {
        public ItemMetadata(object item) { Item = item; }
        public object Item { get; private set; }
        public string Name { get; set; }
        private bool m_IsActive;
        public bool IsActive
        {
            get { return m_IsActive; }
            set { if (m_IsActive == value) return; m_IsActive = value; var h = MetadataChanged; if (h != null) h(this, EventArgs.Empty); }
        }
        public event EventHandler MetadataChanged;
    }

    public class Region : IRegion
    {
        private readonly ObservableCollection<ItemMetadata> m_Items = new ObservableCollection<ItemMetadata>();
        private ViewsCollection m_Views;
        private ViewsCollection m_ActiveViews;
        private object m_Context;
        private string m_Name;
        private IRegionManager m_RegionManager;

        public Region() { Behaviors = new RegionBehaviorCollection(this); }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name) { var h = PropertyChanged; if (h != null) h(this, new PropertyChangedEventArgs(name)); }

        public IRegionBehaviorCollection Behaviors { get; private set; }

        public virtual IViewsCollection Views { get { return m_Views ?? (m_Views = new ViewsCollection(m_Items, x => true)); } }

        public virtual IViewsCollection ActiveViews { get { return m_ActiveViews ?? (m_ActiveViews = new ViewsCollection(m_Items, x => x.IsActive)); } }

        public object Context { get { return m_Context; } set { if (m_Context != value) { m_Context = value; OnPropertyChanged("Context"); } } }

        public string Name
        {
            get { return m_Name; }
            set
            {
                if (m_Name != null && m_Name != value) throw new InvalidOperationException("The region name cannot be changed once set.");
                m_Name = value;
                OnPropertyChanged("Name");
            }
        }

        public IRegionManager RegionManager { get { return m_RegionManager; } set { if (m_RegionManager != value) { m_RegionManager = value; OnPropertyChanged("RegionManager"); } } }

        public IRegionManager Add(object view) { return Add(view, null, false); }
        public IRegionManager Add(object view, string viewName) { return Add(view, viewName, false); }

        public virtual IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
        {
            IRegionManager manager = createRegionManagerScope ? RegionManager.CreateRegionManager() : RegionManager;
            if (m_Items.Any(x => x.Item == view)) throw new InvalidOperationException("The view is already in the region.");
            if (viewName != null && m_Items.Any(x => x.Name == viewName)) throw new InvalidOperationException("A view named " + viewName + " is already in the region.");
            var dependencyObject = view as DependencyObject;
            if (dependencyObject != null)
            {
                Microsoft.Practices.Composite.Presentation.Regions.RegionManager.SetRegionManager(dependencyObject, manager);
            }
            var metadata = new ItemMetadata(view) { Name = viewName };
            metadata.MetadataChanged += (s, e) => { ((ViewsCollection)ActiveViews).Refresh(); };
            m_Items.Add(metadata);
            return manager;
        }

        public virtual void Remove(object view)
        {
            var metadata = m_Items.FirstOrDefault(x => x.Item == view);
            if (metadata == null) throw new ArgumentException("The view is not in the region.");
            metadata.IsActive = false;
            m_Items.Remove(metadata);
            var dependencyObject = view as DependencyObject;
            if (dependencyObject != null && Microsoft.Practices.Composite.Presentation.Regions.RegionManager.GetRegionManager(dependencyObject) == RegionManager)
                dependencyObject.ClearValue(Microsoft.Practices.Composite.Presentation.Regions.RegionManager.RegionManagerProperty);
        }

        public virtual void Activate(object view)
        {
            var metadata = m_Items.FirstOrDefault(x => x.Item == view);
            if (metadata == null) throw new ArgumentException("The view is not in the region.");
            metadata.IsActive = true;
        }

        public virtual void Deactivate(object view)
        {
            var metadata = m_Items.FirstOrDefault(x => x.Item == view);
            if (metadata == null) throw new ArgumentException("The view is not in the region.");
            metadata.IsActive = false;
        }

        public virtual object GetView(string viewName)
        {
            // A null or empty name is simply looked up here and gives null when no view has that
            // name. Prism v2 rejects a null or empty viewName with an ArgumentException.
            var metadata = m_Items.FirstOrDefault(x => x.Name == viewName);
            return metadata == null ? null : metadata.Item;
        }
    }

    public class AllActiveRegion : Region
    {
        public override IViewsCollection ActiveViews { get { return Views; } }
        public override void Deactivate(object view) { throw new InvalidOperationException("Views of an all-active region cannot be deactivated."); }
    }

    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            var current = ActiveViews.FirstOrDefault();
            if (current != null && current != view) Deactivate(current);
            base.Activate(view);
        }
    }

    /// <summary>The region manager: its regions, and the attached properties that create regions on elements.</summary>
    public class RegionManager : IRegionManager
    {
        private static readonly WeakDelegatesManager s_UpdatingRegions = new WeakDelegatesManager();
        private readonly RegionCollection m_Regions;

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnSetRegionNameCallback));
        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager), null);
        public static readonly DependencyProperty RegionContextProperty = DependencyProperty.RegisterAttached("RegionContext", typeof(object), typeof(RegionManager), null);

        public RegionManager() { m_Regions = new RegionCollection(this); }

        public IRegionCollection Regions { get { return m_Regions; } }
        public IRegionManager CreateRegionManager() { return new RegionManager(); }

        public static void SetRegionName(DependencyObject regionTarget, string regionName) { regionTarget.SetValue(RegionNameProperty, regionName); }
        public static string GetRegionName(DependencyObject regionTarget) { return regionTarget.GetValue(RegionNameProperty) as string; }
        public static void SetRegionManager(DependencyObject target, IRegionManager value) { target.SetValue(RegionManagerProperty, value); }
        public static IRegionManager GetRegionManager(DependencyObject target) { return (IRegionManager)target.GetValue(RegionManagerProperty); }
        public static void SetRegionContext(DependencyObject target, object value) { target.SetValue(RegionContextProperty, value); }
        public static object GetRegionContext(DependencyObject target) { return target.GetValue(RegionContextProperty); }

        public static event EventHandler UpdatingRegions
        {
            add { s_UpdatingRegions.AddListener(value); }
            remove { s_UpdatingRegions.RemoveListener(value); }
        }

        /// <summary>Lets every element waiting for its region (DelayedRegionCreationBehavior) create it now.</summary>
        public static void UpdateRegions()
        {
            try { s_UpdatingRegions.Raise(null, EventArgs.Empty); }
            catch (Exception ex) { throw new UpdateRegionsException("An exception occurred while creating a region.", ex.InnerException ?? ex); }
        }

        private static void OnSetRegionNameCallback(DependencyObject element, DependencyPropertyChangedEventArgs args)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(element)) return;
            // When no location provider is set, this stub silently skips region creation for the
            // element. Prism v2 calls ServiceLocator.Current directly, so the lookup fails instead
            // of being skipped.
            var locator = ServiceLocator.IsLocationProviderSet ? ServiceLocator.Current : null;
            if (locator == null) return;
            var behavior = locator.GetInstance<DelayedRegionCreationBehavior>();
            behavior.TargetElement = element;
            behavior.Attach();
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly IRegionManager m_Manager;
            private readonly List<IRegion> m_List = new List<IRegion>();
            public RegionCollection(IRegionManager manager) { m_Manager = manager; }

            public IRegion this[string regionName]
            {
                get
                {
                    var region = m_List.FirstOrDefault(x => x.Name == regionName);
                    if (region == null) throw new KeyNotFoundException("The region manager does not contain the region " + regionName);
                    return region;
                }
            }

            public void Add(IRegion region)
            {
                if (region.Name == null) throw new InvalidOperationException("The region has no name.");
                if (ContainsRegionWithName(region.Name)) throw new ArgumentException("A region named " + region.Name + " is already registered.");
                m_List.Add(region);
                region.RegionManager = m_Manager;
            }

            public bool Remove(string regionName)
            {
                var region = m_List.FirstOrDefault(x => x.Name == regionName);
                if (region == null) return false;
                m_List.Remove(region);
                region.RegionManager = null;
                return true;
            }

            public bool ContainsRegionWithName(string regionName) { return m_List.Any(x => x.Name == regionName); }
            public IEnumerator<IRegion> GetEnumerator() { return m_List.ToList().GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }

    internal class WeakDelegatesManager
    {
        private readonly List<Composite.Events.DelegateReference> m_Listeners = new List<Composite.Events.DelegateReference>();
        public void AddListener(Delegate listener) { lock (m_Listeners) m_Listeners.Add(new Composite.Events.DelegateReference(listener, false)); }
        public void RemoveListener(Delegate listener) { lock (m_Listeners) m_Listeners.RemoveAll(x => { var t = x.Target; return t == null || t.Equals(listener); }); }
        public void Raise(params object[] args)
        {
            List<Delegate> targets;
            lock (m_Listeners)
            {
                m_Listeners.RemoveAll(x => x.Target == null);
                targets = m_Listeners.Select(x => x.Target).ToList();
            }
            foreach (var d in targets) d.DynamicInvoke(args);
        }
    }

    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> m_Mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (m_Mappings.ContainsKey(controlType)) throw new InvalidOperationException("A mapping for " + controlType + " is already registered.");
            m_Mappings[controlType] = adapter;
        }

        /// <summary>The adapter of the type or its nearest base type.</summary>
        public IRegionAdapter GetMapping(Type controlType)
        {
            for (Type t = controlType; t != null; t = t.BaseType)
            {
                IRegionAdapter adapter;
                if (m_Mappings.TryGetValue(t, out adapter)) return adapter;
            }
            throw new KeyNotFoundException("No region adapter is registered for " + controlType);
        }
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory) { RegionBehaviorFactory = regionBehaviorFactory; }

        protected IRegionBehaviorFactory RegionBehaviorFactory { get; set; }

        public IRegion Initialize(T regionTarget, string regionName)
        {
            if (regionName == null) throw new ArgumentNullException("regionName");
            IRegion region = CreateRegion(regionName);
            if (region.Name == null) region.Name = regionName;
            SetObservableRegionOnHostingControl(region, regionTarget);
            Adapt(region, regionTarget);
            AttachBehaviors(region, regionTarget);
            AttachDefaultBehaviors(region, regionTarget);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName) { return Initialize((T)regionTarget, regionName); }

        protected virtual void AttachDefaultBehaviors(IRegion region, T regionTarget)
        {
            if (RegionBehaviorFactory == null) return;
            var dependencyObject = regionTarget as DependencyObject;
            foreach (string key in RegionBehaviorFactory)
            {
                if (region.Behaviors.ContainsKey(key)) continue;
                IRegionBehavior behavior = RegionBehaviorFactory.CreateFromKey(key);
                var hostAware = behavior as IHostAwareRegionBehavior;
                if (hostAware != null) hostAware.HostControl = dependencyObject;
                region.Behaviors.Add(key, behavior);
            }
        }

        protected virtual void AttachBehaviors(IRegion region, T regionTarget) { }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected virtual IRegion CreateRegion() { return new Region(); }

        protected virtual IRegion CreateRegion(string regionName) { return CreateRegion(); }

        private static void SetObservableRegionOnHostingControl(IRegion region, T regionTarget)
        {
            var targetElement = regionTarget as DependencyObject;
            if (targetElement != null) RegionHost.SetRegion(targetElement, region);
        }
    }

    /// <summary>Holds the region created on a hosting element.</summary>
    public static class RegionHost
    {
        public static readonly DependencyProperty RegionProperty = DependencyProperty.RegisterAttached("ObservableRegion", typeof(IRegion), typeof(RegionHost), null);
        public static void SetRegion(DependencyObject target, IRegion region) { target.SetValue(RegionProperty, region); }
        public static IRegion GetRegion(DependencyObject target) { return (IRegion)target.GetValue(RegionProperty); }
    }

    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            bool itemsSourceIsSet = regionTarget.ItemsSource != null;
            if (itemsSourceIsSet) throw new InvalidOperationException("ItemsControl's ItemsSource is already set; it cannot host a region.");
            if (regionTarget.Items.Count > 0)
            {
                foreach (object childItem in regionTarget.Items.Cast<object>().ToList()) region.Add(childItem);
                regionTarget.Items.Clear();
            }
            regionTarget.ItemsSource = region.Views;
        }

        protected override IRegion CreateRegion() { return new AllActiveRegion(); }
    }

    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            if (regionTarget.Content != null) throw new InvalidOperationException("ContentControl's Content is already set; it cannot host a region.");
            region.ActiveViews.CollectionChanged += (s, e) => { regionTarget.Content = region.ActiveViews.FirstOrDefault(); };
            region.Views.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                    region.Activate(e.NewItems[0]);
            };
        }

        protected override IRegion CreateRegion() { return new SingleActiveRegion(); }
    }

    public class SelectorRegionAdapter : RegionAdapterBase<Selector>
    {
        public SelectorRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

        protected override void Adapt(IRegion region, Selector regionTarget) { }

        protected override void AttachBehaviors(IRegion region, Selector regionTarget)
        {
            region.Behaviors.Add(SelectorItemsSourceSyncBehavior.BehaviorKey, new SelectorItemsSourceSyncBehavior { HostControl = regionTarget });
            base.AttachBehaviors(region, regionTarget);
        }

        protected override IRegion CreateRegion() { return new Region(); }
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IServiceLocator m_ServiceLocator;
        private readonly Dictionary<string, Type> m_RegisteredBehaviors = new Dictionary<string, Type>();

        public RegionBehaviorFactory(IServiceLocator serviceLocator) { m_ServiceLocator = serviceLocator; }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType)) throw new ArgumentException(behaviorType + " is no region behavior.");
            if (!m_RegisteredBehaviors.ContainsKey(behaviorKey)) m_RegisteredBehaviors.Add(behaviorKey, behaviorType);
        }

        public IRegionBehavior CreateFromKey(string key)
        {
            if (!m_RegisteredBehaviors.ContainsKey(key)) throw new ArgumentException("No behavior is registered under " + key);
            return (IRegionBehavior)m_ServiceLocator.GetInstance(m_RegisteredBehaviors[key]);
        }

        public bool ContainsKey(string behaviorKey) { return m_RegisteredBehaviors.ContainsKey(behaviorKey); }
        public IEnumerator<string> GetEnumerator() { return m_RegisteredBehaviors.Keys.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class RegionViewRegistry : IRegionViewRegistry
    {
        private readonly IServiceLocator m_Locator;
        private readonly List<KeyValuePair<string, Func<object>>> m_Registered = new List<KeyValuePair<string, Func<object>>>();

        public RegionViewRegistry(IServiceLocator locator) { m_Locator = locator; }

        public event EventHandler<ViewRegisteredEventArgs> ContentRegistered;

        public IEnumerable<object> GetContents(string regionName)
        {
            return m_Registered.Where(x => x.Key == regionName).Select(x => x.Value()).ToList();
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            RegisterViewWithRegion(regionName, () => m_Locator.GetInstance(viewType));
        }

        public void RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            m_Registered.Add(new KeyValuePair<string, Func<object>>(regionName, getContentDelegate));
            var h = ContentRegistered;
            if (h != null) h(this, new ViewRegisteredEventArgs(regionName, getContentDelegate));
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Regions.Behaviors
{
    using Microsoft.Practices.Composite.Regions;

    public interface IHostAwareRegionBehavior : IRegionBehavior
    {
        DependencyObject HostControl { get; set; }
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        private IRegion m_Region;
        public IRegion Region
        {
            get { return m_Region; }
            set { if (IsAttached) throw new InvalidOperationException("The behavior is already attached."); m_Region = value; }
        }
        public bool IsAttached { get; private set; }
        public void Attach()
        {
            if (m_Region == null) throw new InvalidOperationException("The behavior has no region.");
            IsAttached = true;
            OnAttach();
        }
        protected abstract void OnAttach();
    }

    /// <summary>Adds the views registered for the region's name (now and later) to the region.</summary>
    public class AutoPopulateRegionBehavior : RegionBehavior
    {
        public const string BehaviorKey = "AutoPopulate";
        private readonly IRegionViewRegistry m_RegionViewRegistry;

        public AutoPopulateRegionBehavior(IRegionViewRegistry regionViewRegistry) { m_RegionViewRegistry = regionViewRegistry; }

        protected override void OnAttach()
        {
            if (string.IsNullOrEmpty(Region.Name)) Region.PropertyChanged += Region_PropertyChanged;
            else StartPopulatingContent();
        }

        private void StartPopulatingContent()
        {
            foreach (object view in CreateViewsToAutoPopulate()) AddViewIntoRegion(view);
            m_RegionViewRegistry.ContentRegistered += OnViewRegistered;
        }

        protected virtual IEnumerable<object> CreateViewsToAutoPopulate() { return m_RegionViewRegistry.GetContents(Region.Name); }

        protected virtual void AddViewIntoRegion(object viewToAdd) { Region.Add(viewToAdd); }

        private void Region_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name" && !string.IsNullOrEmpty(Region.Name))
            {
                Region.PropertyChanged -= Region_PropertyChanged;
                StartPopulatingContent();
            }
        }

        public virtual void OnViewRegistered(object sender, ViewRegisteredEventArgs e)
        {
            if (e.RegionName == Region.Name) AddViewIntoRegion(e.GetView());
        }
    }

    /// <summary>Waits until the element's region manager is reachable, then creates its region through the adapter mapped to its type.</summary>
    public class DelayedRegionCreationBehavior
    {
        private readonly RegionAdapterMappings m_RegionAdapterMappings;
        private WeakReference m_ElementWeakReference;
        private bool m_RegionCreated;

        public DelayedRegionCreationBehavior(RegionAdapterMappings regionAdapterMappings) { m_RegionAdapterMappings = regionAdapterMappings; }

        public DependencyObject TargetElement
        {
            get { return m_ElementWeakReference != null ? m_ElementWeakReference.Target as DependencyObject : null; }
            set { m_ElementWeakReference = new WeakReference(value); }
        }

        public void Attach()
        {
            RegionManager.UpdatingRegions += OnUpdatingRegions;
            var element = TargetElement as FrameworkElement;
            if (element != null) element.Unloaded += (s, e) => Detach();
        }

        public void Detach() { RegionManager.UpdatingRegions -= OnUpdatingRegions; }

        public void OnUpdatingRegions(object sender, EventArgs e) { TryCreateRegion(); }

        private void TryCreateRegion()
        {
            DependencyObject target = TargetElement;
            if (target == null) { Detach(); return; }
            if (m_RegionCreated) return;
            // The name and the manager are read through the static RegionManager here. Prism v2
            // reads them through the behavior's RegionManagerAccessor, an IRegionManagerAccessor
            // that tests can replace; this stub offers no such hook.
            string regionName = RegionManager.GetRegionName(target);
            IRegionManager manager = FindRegionManager(target);
            if (manager == null || regionName == null) return;
            IRegionAdapter adapter = m_RegionAdapterMappings.GetMapping(target.GetType());
            IRegion region = adapter.Initialize(target, regionName);
            if (!manager.Regions.ContainsRegionWithName(regionName) || manager.Regions[regionName] != region)
            {
                // A region whose name is already registered with the manager is dropped without an
                // error here, and the element is still marked as created. Prism v2 does not ignore
                // this failure when it adds the created region.
                try { manager.Regions.Add(region); } catch (ArgumentException) { }
            }
            m_RegionCreated = true;
            Detach();
        }

        private static IRegionManager FindRegionManager(DependencyObject target)
        {
            for (DependencyObject d = target; d != null; d = LogicalTreeHelper.GetParent(d) ?? ((d is System.Windows.Media.Visual) ? System.Windows.Media.VisualTreeHelper.GetParent(d) : null))
            {
                var manager = RegionManager.GetRegionManager(d);
                if (manager != null) return manager;
            }
            return null;
        }
    }

    /// <summary>Keeps the region's context and the host's RegionContext attached property equal.</summary>
    public class SyncRegionContextWithHostBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        public const string BehaviorKey = "SyncRegionContextWithHost";
        public DependencyObject HostControl { get; set; }

        protected override void OnAttach()
        {
            if (HostControl == null) return;
            // The host's context is copied into the region only once, at attach time; after that,
            // only region-to-host changes are pushed. In Prism v2 the region and the host's
            // observable region context stay in sync in both directions.
            Region.Context = RegionManager.GetRegionContext(HostControl);
            Region.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Context" && RegionManager.GetRegionContext(HostControl) != Region.Context)
                    RegionManager.SetRegionContext(HostControl, Region.Context);
            };
        }
    }

    /// <summary>Gives each view the region's context through the RegionContext attached property.</summary>
    public class BindRegionContextToDependencyObjectBehavior : RegionBehavior
    {
        public const string BehaviorKey = "ContextToDependencyObject";

        protected override void OnAttach()
        {
            Region.PropertyChanged += (s, e) => { if (e.PropertyName == "Context") SetContext(Region.Views); };
            Region.Views.CollectionChanged += (s, e) => { if (e.NewItems != null) SetContext(e.NewItems.Cast<object>()); };
            SetContext(Region.Views);
        }

        private void SetContext(IEnumerable<object> views)
        {
            // Each view gets the context through RegionManager.RegionContextProperty in this stub.
            // Prism v2 sets the value of each view's observable RegionContext instead.
            foreach (var view in views.OfType<DependencyObject>()) RegionManager.SetRegionContext(view, Region.Context);
        }
    }

    /// <summary>Tells views (and their data contexts) that are IActiveAware when they become active or inactive.</summary>
    public class RegionActiveAwareBehavior : RegionBehavior
    {
        public const string BehaviorKey = "ActiveAware";

        protected override void OnAttach()
        {
            Region.ActiveViews.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (var item in e.NewItems) SetActive(item, true);
                if (e.OldItems != null) foreach (var item in e.OldItems) SetActive(item, false);
            };
        }

        private static void SetActive(object item, bool active)
        {
            var aware = item as IActiveAware;
            if (aware != null) aware.IsActive = active;
            var element = item as FrameworkElement;
            if (element != null && element.DataContext is IActiveAware && element.DataContext != item)
                ((IActiveAware)element.DataContext).IsActive = active;
        }
    }

    /// <summary>Keeps a Selector's items and selection in step with the region's views and active views.</summary>
    public class SelectorItemsSourceSyncBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        public const string BehaviorKey = "SelectorItemsSourceSyncBehavior";
        private bool m_Updating;
        public DependencyObject HostControl { get; set; }

        protected override void OnAttach()
        {
            var selector = (Selector)HostControl;
            if (selector.ItemsSource != null) throw new InvalidOperationException("Selector's ItemsSource is already set; it cannot host a region.");
            foreach (object item in selector.Items.Cast<object>().ToList()) Region.Add(item);
            selector.Items.Clear();
            foreach (object view in Region.Views) selector.Items.Add(view);
            Region.Views.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (var v in e.NewItems) selector.Items.Add(v);
                if (e.OldItems != null) foreach (var v in e.OldItems) selector.Items.Remove(v);
            };
            Region.ActiveViews.CollectionChanged += (s, e) =>
            {
                if (m_Updating) return;
                m_Updating = true;
                try { selector.SelectedItem = Region.ActiveViews.FirstOrDefault(); } finally { m_Updating = false; }
            };
            selector.SelectionChanged += (s, e) =>
            {
                if (m_Updating) return;
                m_Updating = true;
                try
                {
                    foreach (var v in e.RemovedItems) if (Region.Views.Contains(v)) Region.Deactivate(v);
                    foreach (var v in e.AddedItems) if (Region.Views.Contains(v)) Region.Activate(v);
                }
                finally { m_Updating = false; }
            };
        }
    }
}
