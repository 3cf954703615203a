/*
 * Exports the region library's RegionManager under IRegionManager, so GlobalContext and other
 * importers obtain it from MEF instead of constructing it directly.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Composite.Presentation.Regions;
using CommonServiceLocator;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Composite.Regions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	[Export(typeof(IRegionManager))]
	public class RegionManagerAdapter : RegionManager { }
}
