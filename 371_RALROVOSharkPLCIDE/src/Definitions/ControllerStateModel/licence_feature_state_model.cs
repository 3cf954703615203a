/*
 * Splits the controller's licence features into a leading RootFeatures group and the remaining
 * WrappedFeatures, so a view can show a few and expand to the rest. LicenceFeaturesModel watches
 * StateModel.LicenceFeatures and redoes the split when that collection or RootFeatureCount
 * changes. The split runs directly on the dispatcher thread or is posted to
 * GlobalContext.UIContext. LicenceFeatureModel derives a display name from a feature's type and
 * key.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class LicenceFeaturesModel : PropertyChangedNotifierBase
	{
		private IDisposable m_FeaturesCollectionSubscription;
		private bool m_IsExpandable;
		private bool m_IsExpanded;
		private int m_RootFeatureCount;

		public StateModel StateModel { get; private set; }
		public IObservableList<LicenceFeatureModel> RootFeatures { get; private set; }
		public IObservableList<LicenceFeatureModel> WrappedFeatures { get; private set; }

		public int RootFeatureCount
		{
			get { return m_RootFeatureCount; }
            set { this.ChangeProperty(ref m_RootFeatureCount, value, () => RootFeatureCount); }
        }
		public bool IsExpandable
		{
			get { return m_IsExpandable; }
			set { this.ChangeProperty(ref m_IsExpandable, value, () => IsExpandable); }
		}
		public bool IsExpanded
		{
			// Reads false while nothing is wrapped, even if the view asked to expand; the stored
			// wish is kept and shows again once IsExpandable turns true.
			get { return m_IsExpanded && m_IsExpandable; }
			set { this.ChangeProperty(ref m_IsExpanded, value, () => IsExpanded); }
		}
		public LicenceFeaturesModel(StateModel stateModel)
		{
			this.StateModel = stateModel;

			this.RootFeatures = new ObservableCollectionEx<LicenceFeatureModel>();
            this.WrappedFeatures = new ObservableCollectionEx<LicenceFeatureModel>();
			// Every current feature starts in RootFeatures with RootFeatureCount not yet applied;
			// the first split comes on the next collection or RootFeatureCount change.
			this.RootFeatures.AddRange(stateModel.LicenceFeatures);
			m_FeaturesCollectionSubscription = stateModel.LicenceFeatures.AddCollectionChangedHandler(OnFeaturesCollectionChanged);
        }
        

        private void UpdateFeatureLayout()
        {
			LicenceFeatureModel[] features = this.StateModel.LicenceFeatures.ToArray();
			// At least 1 root feature when any exist, at most the feature count. With 5 features,
			// a RootFeatureCount of 0 gives 1 root and 4 wrapped, 3 gives 3 and 2, and 8 gives 5
			// and 0; an empty list gives 0 and 0.
			int k1Size = Math.Min(features.Length, Math.Max(1, this.RootFeatureCount));
			int listIndex = 0;

			// Appends when the list is shorter than index, otherwise replaces the slot only when
			// it holds a different object, so unchanged slots are not reassigned.
			Action<IObservableList<LicenceFeatureModel>, LicenceFeatureModel, int> UpdateFeatureView = (views, view, index)
			  => {
				  if (views.Count <= index)
				  {
					  views.Add(view);
					  return;
				  }
				  if (!ReferenceEquals(views[index], view))
				  {
					  views[index] = view;
				  }
			  };
            
            for (int ii=0; ii < features.Length; ++ii)
			{
				if (ii < k1Size)
				{
					UpdateFeatureView(RootFeatures, features[ii], ii);
				}
				else
				{
					UpdateFeatureView(WrappedFeatures, features[ii], listIndex++);
				}
			}
			while (RootFeatures.Count > k1Size) this.RootFeatures.RemoveAt(RootFeatures.Count - 1);
			while (WrappedFeatures.Count > listIndex) this.WrappedFeatures.RemoveAt(WrappedFeatures.Count - 1);

			// A change here re-raises IsExpanded through OnPropertyChanged.
			this.IsExpandable = WrappedFeatures.Count > 0;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case "IsExpandable": this.RaisePropertyChanged("IsExpanded"); return;
                case "RootFeatureCount":
					// The layout edits collections bound to the view, so it runs here on the
					// dispatcher thread or is posted from any other thread.
					if (Application.Current.Dispatcher.Thread == Thread.CurrentThread) UpdateFeatureLayout();
					else GlobalContext.UIContext.Post(_ => UpdateFeatureLayout());
					return;
            }
        }
		private void OnFeaturesCollectionChanged(INotifyCollectionChanged sender, NotifyCollectionChangedEventArgs args)
		{
			if (Application.Current.Dispatcher.Thread == Thread.CurrentThread) UpdateFeatureLayout();
			else GlobalContext.UIContext.Post(_ => UpdateFeatureLayout());
		}
		
		public void OnViewExpandedChanged(bool isExpanded)
		{
			this.IsExpanded = isExpanded;
		}
    }

    public class LicenceFeatureModel : PropertyChangedNotifierBase, IUpdatable<LicenceFeatureModel>
	{
		private LicenceFeature m_FeatureType;
		private string m_FeatureKey;
		public LicenceFeatureModel(string key, LicenceFeature featureType)
		{
			m_FeatureKey = key;
			m_FeatureType = featureType;
		}
		public LicenceFeature FeatureType { get { return m_FeatureType; } set { this.ChangeProperty(ref m_FeatureType, value, () => FeatureType); } }
		public string FeatureKey { get { return m_FeatureKey; } set { this.ChangeProperty(ref m_FeatureKey, value, () => FeatureKey); } }

		public string FeatureName {
			get
			{
				switch(FeatureType)
				{
					case LicenceFeature.MQTT: return GT.@_("MQTT");
					case LicenceFeature.IEC104: return GT.@_("IEC 60870-5-104");
				}
				// Types without a fixed name fall back to the upper-cased key, and to an unknown
				// label when the key is null.
				return FeatureKey?.ToUpper() ?? GT.@_("Unknown");
			}
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			switch(propertyName)
			{
				case "FeatureType":
				// FeatureName depends on both properties, so a change to either also announces it.
				case "FeatureKey": this.RaisePropertyChanged("FeatureName"); break;
			}
		}
		public bool Update(LicenceFeatureModel source)
		{
			this.FeatureType = source.FeatureType;
			this.FeatureKey = source.FeatureKey;
			return true;
		}
	}
}
