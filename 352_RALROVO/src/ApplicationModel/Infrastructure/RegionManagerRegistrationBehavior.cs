using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using Microsoft.Practices.Composite.Regions;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// A default region behavior (the shell registers it under BehaviorKey): registers its region in
    /// the region manager of the host control's tree, now or, if the host is not yet in a tree with
    /// one, when it is loaded. Regions an adapter makes outside RegionManager's own region creation
    /// (the shell's AnchorablesSourceRegion) get into the manager this way. Written from its callers.
    /// </summary>
    public class RegionManagerRegistrationBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        public static readonly string BehaviorKey = "RegionManagerRegistration";

        public DependencyObject HostControl { get; set; }

        protected override void OnAttach()
        {
            if (!TryRegister() && HostControl is FrameworkElement element)
            {
                RoutedEventHandler loaded = null;
                loaded = (sender, args) =>
                {
                    if (TryRegister())
                    {
                        element.Loaded -= loaded;
                    }
                };
                element.Loaded += loaded;
            }
        }

        private bool TryRegister()
        {
            IRegionManager manager = FindRegionManager(HostControl);
            if (manager == null || string.IsNullOrEmpty(Region.Name))
            {
                return false;
            }
            if (!manager.Regions.ContainsRegionWithName(Region.Name))
            {
                manager.Regions.Add(Region);
            }
            return true;
        }

        private static IRegionManager FindRegionManager(DependencyObject target)
        {
            for (DependencyObject d = target; d != null; d = LogicalTreeHelper.GetParent(d) ?? (d is Visual ? VisualTreeHelper.GetParent(d) : null))
            {
                IRegionManager manager = RegionManager.GetRegionManager(d);
                if (manager != null)
                {
                    return manager;
                }
            }
            return null;
        }
    }
}
