/*
 * Region adapter for DockingManager hosts. It creates a plain Region and, depending on the
 * region's name, attaches a sync behavior hosted by the dock manager on top of the base behaviors.
 */
using System;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Xceed.Wpf.AvalonDock;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class DockingManagerAdapter : RegionAdapterBase<DockingManager>
    {
        public DockingManagerAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, DockingManager regionTarget)
        {
            base.AttachBehaviors(region, regionTarget);
        }

        /// <summary>
        /// Only the names "Documents" and "Anchorables" get a sync behavior, each with the dock
        /// manager as its host, and any other region receives just the base behaviors. A null
        /// region throws ApplicationException before anything is attached.
        /// </summary>
        protected override void AttachBehaviors(IRegion region, DockingManager regionTarget)
        {
            if (region == null)
            {
                throw new ApplicationException("Region is null!");
            }
            if (region.Name == "Documents")
            {
                region.Behaviors.Add(DockingManagerDocumentsSyncBehavior.Key, new DockingManagerDocumentsSyncBehavior
                {
                    HostControl = regionTarget
                });
            }
            if (region.Name == "Anchorables")
            {
                region.Behaviors.Add(DockingManagerDocumentsSyncBehavior.Key, new DockingManagerAnchorablesSyncBehavior
                {
                    HostControl = regionTarget
                });
            }
            base.AttachBehaviors(region, regionTarget);
        }

        protected override IRegion CreateRegion()
        {
            return new Region();
        }
    }
}
