/*
 * Three hideable status views for networking. The first is a group node over the StateModel, the
 * second a node per interface named after its stats model, and the third a node per interface
 * property showing its type and value as text. The two per-item views subscribe to model changes
 * in their constructors. They then refresh their Name, and for properties also Type and Value,
 * when the watched properties change.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.ControllerState
{
	public class StatusNetworkingGroupsView : StatusInfoViewBase<StateModel>, IHiddeable
	{
		public StatusNetworkingGroupsView(StatusNetworkingGroup model)
			: base(model.StateModel)
		{
			this.Name = GT._("Networking");
		}
	}
	public class NetworkingInterfaceStatsView : StatusInfoViewBase<NetworkInterfaceStatsModel>, IHiddeable
	{
		System.IDisposable m_PropertyChanged;
		public NetworkingInterfaceStatsView(NetworkInterfaceStatsModel model)
			: base(model)
		{
			this.Name = model.Name;
			Description = GT._("Network interface");
			// The subscription handle is kept in a field, and the handler is registered for the
			// model's Name property.
			m_PropertyChanged = model.AddPropertyChangedHandler(OnPropertyChanged,
					"Name");
		}

		void OnPropertyChanged(NetworkInterfaceStatsModel nicStats)
		{
			// reinterpret name
			this.Name = nicStats.Name;
		}
	}
	public class NetworkingInterfacePropertyView : StatusInfoViewBase<NetworkInterfacePropertyModel>, IHiddeable
	{
		System.IDisposable m_PropertyChanged;
		public string Type
		{
			get
			{
				// Compares exact runtime types, so a value of any other type, such as uint or
				// double, reads as Unknown.
				if (WrappedItem.Value.GetType() == typeof(bool))
					return GT._("Bool");
				else if (WrappedItem.Value.GetType() == typeof(int))
					return GT._("Int32");
				else if (WrappedItem.Value.GetType() == typeof(float))
					return GT._("Float");
				else if (WrappedItem.Value.GetType() == typeof(string))
					return GT._("String");
				else
					return GT._("Unknown");
			}
		}
		public string Value
		{
			get
			{
				return WrappedItem.Value.ToString();
			}
		}
		public NetworkingInterfacePropertyView(NetworkInterfacePropertyModel model)
			: base(model)
		{
			this.Name = model.PropertyId.ToString();
			// Announces the derived Type and Value texts for the model's initial value.
			RaisePropertyChanged("Type");
			RaisePropertyChanged("Value");
			// Watches both PropertyId, which drives Name, and Value, which drives the Type and
			// Value texts.
			m_PropertyChanged = model.AddPropertyChangedHandler(OnPropertyChanged,
				"PropertyId", "Value");
		}

		void OnPropertyChanged(NetworkInterfacePropertyModel nicProperty)
		{
			// reinterpret name
			this.Name = nicProperty.PropertyId.ToString();
			// Type and Value are both computed from WrappedItem.Value, so they are re-announced
			// together with WrappedItem after any id or value change.
			RaisePropertyChanged("WrappedItem");
			RaisePropertyChanged("Type");
			RaisePropertyChanged("Value");
		}
	}
}
