/*
 * Holds one property id and its untyped value, raising change notifications through
 * DoPropertyChange, and copies both from another instance in Update.
 */
using RALROVO.Drivers.SscpParser;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class NetworkInterfacePropertyModel : PropertyChangedNotifierBase, IUpdatable<NetworkInterfacePropertyModel>
	{
		private NetworkInterfacePropertyId m_PropertyId;
		public NetworkInterfacePropertyId PropertyId
		{
			get { return m_PropertyId; }
			set { DoPropertyChange(ref m_PropertyId, "PropertyId", value); }
		}

		private object m_Value;
		public object Value
		{
			get { return m_Value; }
			set { DoPropertyChange(ref m_Value, "Value", value); }
		}

		/// <summary>
		/// Copies the id, then the value, and returns true every time, so callers can't tell
		/// whether anything changed.
		/// </summary>
		public bool Update(NetworkInterfacePropertyModel source)
		{
			PropertyId = source.PropertyId;
			Value = source.Value;
			return true;
		}
	}
}
