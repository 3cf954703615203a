using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace RALROVO.Core.Collections {
	// This class defines a ListCollectionView that adjusts the list of items to reflect the groups as a flat rather than a nested list. 
	public class FlatGroupListCollectionView : ListCollectionView {

		// Instance fields
		private Dictionary<object, Group> m_GroupConversionDictionary;
		/// <summary>
		/// Groups seen on the last rebuild, in first-seen order, which fixes the order of group
		/// rows in the flat list.
		/// </summary>
		private List<Group> m_BaseGroups;
		/// <summary>
		/// Group rows each followed by their items when expanded; read only while grouping.
		/// </summary>
		private List<object> m_FlatList;
		/// <summary>
		/// Stands in for a null group name as a dictionary key.
		/// </summary>
		private static readonly object s_NullGroupName = new object();

		// Construction
		public FlatGroupListCollectionView(IList list) : base(list) {
			InitializeProperties();
		}

		// Initialization
		private void InitializeProperties() {

			// Group information
			m_GroupConversionDictionary = new Dictionary<object, Group>();
			m_BaseGroups = new List<Group>();

			// Flat list
			m_FlatList = new List<object>();
		}

		// Overriding the Groups property
		public override ReadOnlyObservableCollection<object> Groups {
			// Returning null keeps bound controls from nesting the grouped view, so they see only
			// the flat list.
			get { return null; }
		}
        
		// Overriding the Count property
		public override int Count {
			get {
				// While grouping, count, index and lookup all go through the flat list, so group
				// rows take up positions too.
				if(!IsGrouping) {
					return base.Count;
				}
				return m_FlatList.Count;
			}
		}

		// Overriding the IndexOf method
		public override int IndexOf(object item) {
			if(!IsGrouping) {
				return base.IndexOf(item);
			}
			return m_FlatList.IndexOf(item);
		}

		// Overriding the GetItemAt method
		public override object GetItemAt(int index) {
			// Out-of-range indexes give null instead of throwing.
			if(index < 0 || index >= Count) {
				return null;
			}
			if(!IsGrouping) {
				return base.GetItemAt(index);
			}
			return m_FlatList[index];
		}

		// Overriding the OnCollectionChanged method
		protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs args) {

			// If not grouping, use default behavior
			if(!IsGrouping) {
				base.OnCollectionChanged(args);
				return;
			}

			// Reconstruct the group and items structures and notify listeners
			ActualizeGroups();
			// Groups must be rebuilt before the flat list, which reads them; listeners are told
			// only after both are current, with a Reset since source indexes do not match the flat list.
			ActualizeFlatList();
			base.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}

		// Reconstruct the actual base group and item list
		private void ActualizeGroups() {

			// Nothing to do if no groups
			if(base.Groups == null || base.Groups.Count == 0) {
				// With no groups the flat list comes out empty, but the conversion dictionary
				// keeps its old entries, so expansion state survives.
				m_BaseGroups.Clear();
				return;
			}

			// Reconstruct group conversion dictionary
			Dictionary<object, Group> groupDictionary = new Dictionary<object, Group>();
			foreach(CollectionViewGroup group in base.Groups) {
				object groupName = group.Name ?? s_NullGroupName;
				if(!m_GroupConversionDictionary.ContainsKey(groupName)) {
					// Wrappers are reused by group name, so IsExpanded persists across rebuilds of
					// the same group.
					m_GroupConversionDictionary.Add(groupName, new Group(group));
				}
				Group newGroup = m_GroupConversionDictionary[groupName];
				newGroup.Update(group);
				groupDictionary.Add(groupName, newGroup);
			}

			// Find groups to delete
			List<Group> toDelete = new List<Group>();
			// Surviving groups are removed from the lookup, leaving only new groups to append at
			// the end.
			foreach(Group group in m_BaseGroups) {
				object groupName = group.CollectionViewGroup.Name ?? s_NullGroupName;
				if(groupDictionary.ContainsKey(groupName)) {
					groupDictionary.Remove(groupName);
				} else {
					toDelete.Add(group);
				}
			}

			// Delete groups
			foreach(Group group in toDelete) {
				m_BaseGroups.Remove(group);
			}

			// Add new groups
			foreach(Group group in groupDictionary.Values) {
				if(!m_BaseGroups.Contains(group)) {
					m_BaseGroups.Add(group);
				}
			}

			// Register for group property changes
			foreach(Group group in m_BaseGroups) {
				// Only the first handler is attached, so re-registering on every rebuild does not
				// stack subscriptions.
				group.RegisterSinglePropertyChangedEventHandler(group_PropertyChanged);
			}
		}

		// Reconstruct the actual flat item list
		private void ActualizeFlatList() {
			m_FlatList.Clear();
			foreach(Group group in m_BaseGroups) {
				// Inactive groups are left out with their items; collapsed groups show only their
				// header row.
				if(group.IsActive) {
					m_FlatList.Add(group);
					if(group.IsExpanded) {
						foreach(object item in group.Items) {
							m_FlatList.Add(item);
						}
					}
				}
			}
		}

		// Respond to group property changes
		private void group_PropertyChanged(object sender, PropertyChangedEventArgs e) {

			// Re-actualize flat list and notify listeners
			if(e.PropertyName == "IsExpanded" || e.PropertyName == "IsActive") {
				ActualizeFlatList();
				// Expanding or collapsing shifts every later index, so a Reset is raised rather
				// than a finer change.
				base.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
			}
		}

		// This class defines the information that comprises a group
		public class Group : INotifyPropertyChanged, IComparable {

			// Instance fields
			private CollectionViewGroup m_CollectionViewGroup;
			private bool m_IsExpanded;
			private bool m_IsActive;

			// Properties
			public CollectionViewGroup CollectionViewGroup {
				get { return m_CollectionViewGroup; }
				// Replacing the wrapped group changes Items, ItemCount and Name, so all are raised
				// together.
				private set {
					m_CollectionViewGroup = value;
					RaisePropertyChanged("CollectionViewGroup");
					RaisePropertyChanged("Items");
					RaisePropertyChanged("ItemCount");
					RaisePropertyChanged("Name");
				}
			}
			public ReadOnlyObservableCollection<object> Items {
				get { return m_CollectionViewGroup.Items; }
			}
			public int ItemCount {
				get { return m_CollectionViewGroup.ItemCount; }
			}
			public object Name {
				get { return m_CollectionViewGroup.Name; }
			}
			public bool IsExpanded {
				get { return m_IsExpanded; }
				set {
					m_IsExpanded = value;
					RaisePropertyChanged("IsExpanded");
				}
			}
			public bool IsActive {
				get { return m_IsActive; }
				set {
					m_IsActive = value;
					RaisePropertyChanged("IsActive");
				}
			}

			// Construction
			public Group(CollectionViewGroup collectionViewGroup) {
				CollectionViewGroup = collectionViewGroup;
				InitializeProperties();
			}
			private void InitializeProperties() {
				// New groups start active and collapsed.
				m_IsActive = true;
				m_IsExpanded = false;
			}
			public void Update(CollectionViewGroup collectionViewGroup) {

				// Update base info
				CollectionViewGroup = collectionViewGroup;

				// Get Name property and return if nonexistent
				if(collectionViewGroup.Name == null) {
					return;
				}
				// If the group name object has an IsActive property, that value drives the group's
				// IsActive; a missing property or null value leaves it as it was.
				System.Reflection.PropertyInfo isActiveProperty = collectionViewGroup.Name.GetType().GetProperty("IsActive");
				if(isActiveProperty == null) {
					return;
				}

				// Get Name.IsActive property and return if nonexistent
				object isActive = isActiveProperty.GetValue(collectionViewGroup.Name, null);
				if(isActive == null) {
					return;
				}

				// Update to Name.IsActive
				m_IsActive = (bool) isActive;
			}

			// Registering for a single PropertyChanged event
			public void RegisterSinglePropertyChangedEventHandler(PropertyChangedEventHandler propertyChangedEventHandler) {
				if(PropertyChanged == null) {
					PropertyChanged = propertyChangedEventHandler;
				}
			}

			// Implementing INotifyPropertyChanged
			public event PropertyChangedEventHandler PropertyChanged;
			private void RaisePropertyChanged(string propertyName) {
				if(PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}

			// Implementing IComparable
			public int CompareTo(object obj) {
				// Groups whose names are not comparable count as equal.
				if(obj is Group && this.Name is IComparable) {
					return (this.Name as IComparable).CompareTo((obj as Group).Name as IComparable);
				}
				return 0;
			}
		}
	}

	// This class defines a style selector for rows whose items may be either a group or a plain item
	public class FlatGroupListCollectionViewRowStyleSelector : StyleSelector {

		// Instance fields
		private Style m_ItemStyle;
		private Style m_GroupStyle;

		// Properties
		public Style ItemStyle {
			get { return m_ItemStyle; }
			set { m_ItemStyle = value; }
		}
		public Style GroupStyle {
			get { return m_GroupStyle; }
			set { m_GroupStyle = value; }
		}

		// Overriding the SelectStyle method
		public override Style SelectStyle(object item, DependencyObject container) {
			if(item == null) {
				return null;
			}
			// Exact type match, so subclasses of Group get the item style.
			if(item.GetType() == typeof(FlatGroupListCollectionView.Group)) {
				return GroupStyle;
			}
			return ItemStyle;
		}
	}
}
