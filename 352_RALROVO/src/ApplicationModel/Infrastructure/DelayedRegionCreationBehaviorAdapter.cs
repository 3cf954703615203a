/*
 * Publishes the delayed region creation behavior as a non-shared MEF export, so each import builds
 * its own instance.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Composite.Presentation.Regions;
using CommonServiceLocator;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Composite.Regions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	[Export(typeof(DelayedRegionCreationBehavior))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class DelayedRegionCreationBehaviorAdapter : DelayedRegionCreationBehavior
	{
		/// <summary>
		/// MEF injects a RegionAdapterMappings export, such as RegionAdapterMappingsAdapter.
		/// </summary>
		[ImportingConstructor]
		public DelayedRegionCreationBehaviorAdapter(RegionAdapterMappings regionMappings)
			: base(regionMappings)
		{ }
	}
}
