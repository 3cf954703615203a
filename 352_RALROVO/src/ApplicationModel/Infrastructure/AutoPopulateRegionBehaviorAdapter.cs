/*
 * Makes the region library's auto-populate behavior a MEF export; being non-shared, each import
 * receives a fresh instance.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Composite.Presentation.Regions;
using CommonServiceLocator;
using Microsoft.Practices.Composite.Presentation.Regions.Behaviors;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Composite.Regions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	[Export(typeof(AutoPopulateRegionBehavior))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class AutoPopulateRegionBehaviorAdapter : AutoPopulateRegionBehavior
	{
		/// <summary>
		/// MEF fills the registry argument from whichever part exports IRegionViewRegistry.
		/// </summary>
		[ImportingConstructor]
		public AutoPopulateRegionBehaviorAdapter(IRegionViewRegistry regionviewRegistry)
			: base(regionviewRegistry)
		{ }
	}
}
