/*
 * Exports a plain RegionAdapterMappings under its own type so MEF parts, such as the delayed
 * region creation behavior, can import it.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Composite.Presentation.Regions;
using CommonServiceLocator;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Composite.Regions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	[Export(typeof(RegionAdapterMappings))]
	public class RegionAdapterMappingsAdapter : RegionAdapterMappings { }
}
