/*
 * Exports the region library's behavior factory under IRegionBehaviorFactory; MEF constructs it by
 * injecting the exported IServiceLocator, which the base factory uses to create behavior
 * instances.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Composite.Presentation.Regions;
using CommonServiceLocator;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Composite.Regions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	[Export(typeof(IRegionBehaviorFactory))]
	public class RegionBehaviorFactoryAdapter : RegionBehaviorFactory
	{
		[ImportingConstructor]
		public RegionBehaviorFactoryAdapter(IServiceLocator locator)
			: base(locator)
		{ }
	}
}
