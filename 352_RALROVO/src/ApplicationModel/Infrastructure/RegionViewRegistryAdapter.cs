/*
 * Exports the region library's view registry under IRegionViewRegistry, constructed by MEF with
 * the exported IServiceLocator, which the base registry uses to create registered views.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Composite.Presentation.Regions;
using CommonServiceLocator;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Composite.Regions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	[Export(typeof(IRegionViewRegistry))]
	public class RegionViewRegistryAdapter : RegionViewRegistry
	{
		[ImportingConstructor]
		public RegionViewRegistryAdapter(IServiceLocator locator)
			: base(locator)
		{ }
	}
}
