/*
 * Adapts any Control into a region without adding its views as children; instead the control's
 * DataContext tracks the region's first view. The adapter attaches SetDataContextBehavior, which
 * listens to the region's view collection, reassigns DataContext on every change and clears it on
 * detach. CreateRegion reuses a region already registered under the same name in the global region
 * manager, so several controls can share one region.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using System.Windows.Controls;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// An adapter that creates a <see cref="MenuItem"/>-sharing region.
	/// </summary>
	public class RegionMenuAdapter : RegionAdapterBase<Control>
	{
		public RegionMenuAdapter(IRegionBehaviorFactory regionBehaviorFactory)
			: base(regionBehaviorFactory)
		{ }

		protected override void AttachBehaviors(IRegion region, Control regionTarget)
		{
			// A fresh GUID suffix gives every attachment a unique behavior key, so adapting
			// several controls to the same shared region does not collide on BehaviorKey.
			region.Behaviors.Add("SetDataContextBehavior" + Guid.NewGuid().ToString(), new SetDataContextBehavior() { Region = region, TargetControl = regionTarget });
			base.AttachBehaviors(region, regionTarget);
		}

		protected override void Adapt(IRegion region, Control regionTarget)
		{ } 
		
		protected override IRegion CreateRegion(string regionName)
		{
			if (GlobalContext.RegionManager.Regions.ContainsRegionWithName(regionName))
				return GlobalContext.RegionManager.Regions[regionName];
			return new Region();
		}
	}

	/* Custom necessary behavior */
	public class SetDataContextBehavior : IRegionBehavior
	{
		public const string BehaviorKey = "SetDataContextBehavior";

		public IRegion Region { get; set; }

		public Control TargetControl { get; set; }

		public void Attach()
		{
			INotifyCollectionChanged collection = this.GetCollection();

			if (collection != null)
				collection.CollectionChanged += OnCollectionChanged;
			TargetControl.DataContext = this.Region.Views.FirstOrDefault();
		}

		public void Detach()
		{
			INotifyCollectionChanged collection = this.GetCollection();

			if (collection != null)
				collection.CollectionChanged -= OnCollectionChanged;
			TargetControl.DataContext = null;
		}

		/// <summary>
		/// Any add, remove or reset re-reads the first view; an empty region gives null.
		/// </summary>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Object item = this.Region.Views.FirstOrDefault();
			TargetControl.DataContext = item;
		}

		private INotifyCollectionChanged GetCollection()
		{
			return this.Region.Views;
		}
	}
}
