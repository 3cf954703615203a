/*
 * Reads region names and managers from the attached properties that RegionManager defines on a
 * dependency object, and forwards subscriptions to the static UpdatingRegions event.
 */
using System;
using System.Windows;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	internal class DefaultRegionManagerAccessor : IRegionManagerAccessor
	{
		public event EventHandler UpdatingRegions
		{
			add { RegionManager.UpdatingRegions += value; }
			remove { RegionManager.UpdatingRegions -= value; }
		}

		public string GetRegionName(DependencyObject element)
		{
			// Yields null when the property is unset or holds a non-string value.
			return element.GetValue(RegionManager.RegionNameProperty) as string;
		}

		public IRegionManager GetRegionManager(DependencyObject element)
		{
			return element.GetValue(RegionManager.RegionManagerProperty) as IRegionManager;
		}
	}
}
