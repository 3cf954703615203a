/*
 * Region adapter for DockingManager controls. Rather than putting views into the control directly,
 * it attaches a sync behavior chosen by the region's name, and that behavior feeds the region's
 * views into the manager's source collections.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using Microsoft.Practices.Composite.Regions;
using Xceed.Wpf.AvalonDock;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class DockingManagerAdapter : RegionAdapterBase<DockingManager>
    {
        public DockingManagerAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }
        protected override void Adapt(IRegion region, DockingManager regionTarget)
        {
            base.AttachBehaviors(region,regionTarget);
        }
        protected override void AttachBehaviors(IRegion region, DockingManager regionTarget)
        {
            // A null region is rejected before any behavior is added.
            if (region == null)
                throw new ApplicationException("Region is null!");
            
            // Names are compared exactly and case-sensitively; a region with any other name gets
            // only the base behaviors.
            if (region.Name == "Documents")
            {
                region.Behaviors.Add(DockingManagerDocumentsSyncBehavior.Key, new DockingManagerDocumentsSyncBehavior() { HostControl = regionTarget });
            }
            if (region.Name == "Anchorables")
            {
                region.Behaviors.Add(DockingManagerDocumentsSyncBehavior.Key, new DockingManagerAnchorablesSyncBehavior() { HostControl = regionTarget });
            }
            base.AttachBehaviors(region,regionTarget);
        }
        protected override IRegion CreateRegion()
        {
            // Each adapted DockingManager gets a plain Region, which keeps every added view in its
            // Views collection.
            return new Region();
        }
    }
}
