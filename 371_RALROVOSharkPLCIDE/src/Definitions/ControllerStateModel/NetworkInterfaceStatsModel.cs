/*
 * Notifying model for one network interface, made of a name and an observable list of property
 * models. Update copies the name and brings the list in line with a source instance through
 * Updater.UpdateList.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpClient;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class NetworkInterfaceStatsModel : PropertyChangedNotifierBase, IUpdatable<NetworkInterfaceStatsModel>
	{
		private string m_Name = "";
		public string Name
		{
			get { return m_Name; }
			set { DoPropertyChange(ref m_Name, "Name", value); }
		}

		readonly IObservableList<NetworkInterfacePropertyModel> m_Properties =
				new ObservableCollectionImpl<NetworkInterfacePropertyModel>();
		public IObservableList<NetworkInterfacePropertyModel> Properties
		{
			get { return m_Properties; }
		}

		public NetworkInterfaceStatsModel(Item controller)
		{
		}
		public bool Update(NetworkInterfaceStatsModel source)
		{
			Name = source.Name;
			// The factory ignores the old item it is passed. It builds a fresh property model,
			// fills it from the source item through Updater.Update and returns it.
			Updater.UpdateList<NetworkInterfacePropertyModel>(m_Properties, source.Properties,
					(NetworkInterfacePropertyModel old, NetworkInterfacePropertyModel @new) =>
					{
						old = new NetworkInterfacePropertyModel();
						Updater.Update(old, @new);
						return old;
					}
				);
			return true;
		}
	}
}
