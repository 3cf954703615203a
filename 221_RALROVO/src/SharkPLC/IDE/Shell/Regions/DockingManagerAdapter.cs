/*
 * Adapts an AvalonDock DockingManager to a composite region, and each region it creates is a plain
 * Region. Which sync behavior a region gets depends on its exact, case-sensitive name. A region
 * named "Documents" gets the documents sync behavior and one named "Anchorables" gets the
 * anchorables sync behavior, each holding the manager as its host control. Regions with any other
 * name get only the base class behaviors.
 */
using System;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Xceed.Wpf.AvalonDock;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class DockingManagerAdapter : RegionAdapterBase<DockingManager>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DockingManagerAdapter"/>.
        /// </summary>
        /// <param name="regionBehaviorFactory">The factory used to create the region behaviors to attach
        /// to the created regions.</param>
        public DockingManagerAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, DockingManager regionTarget)
        {
            // Views are not pushed into the control here. The sync behaviors attached to the
            // region do that work.
            base.AttachBehaviors(region, regionTarget);
        }

        protected override void AttachBehaviors(IRegion region, DockingManager regionTarget)
        {
            if (region == null)
            {
                // A null region stops the adapter before any behavior is registered.
                throw new ApplicationException("Region is null!");
            }

            if (region.Name == "Documents")
            {
                region.Behaviors.Add(DockingManagerDocumentsSyncBehavior.Key,
                        new DockingManagerDocumentsSyncBehavior
                        { HostControl = regionTarget });
            }

            if (region.Name == "Anchorables")
            {
                // Both behaviors are stored under the documents behavior's key. Each region has
                // one name, so at most one of the two is added here.
                region.Behaviors.Add(DockingManagerDocumentsSyncBehavior.Key,
                        new DockingManagerAnchorablesSyncBehavior
                        { HostControl = regionTarget });
            }

            // The base behaviors are added after the name-specific one.
            base.AttachBehaviors(region, regionTarget);
        }

        protected override IRegion CreateRegion()
        {
            return new Region();
        }
    }
}
