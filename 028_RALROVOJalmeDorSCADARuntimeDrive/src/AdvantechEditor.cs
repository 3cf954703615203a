/*
 * Plugs the Advantech address dialog into the driver editor interface, for editing a variable's
 * communication parameters.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Advantech4000.Editor{
	using System;
	using System.Windows.Forms;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

public class AdvantechEditor : IDriverEditor {
		public AdvantechEditor() {
		}
		#region IDriverEditor Members

		/// <summary>
		/// Matches this editor to AdvantechUpdateDriver by sharing its GUID.
		/// </summary>
		public Guid EditorGUID {
			get {
				return AdvantechUpdateDriver.DriverGUID;
			}
		}//EditorGUID

		/// <summary>
		/// A fresh AdvantechHWAddress replaces missing or foreign parameters before the dialog
		/// opens, and it stays attached even on Cancel. Returns true only on OK, after GetData has
		/// copied the edits.
		/// </summary>
		public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver) {
			bool r = false;
			AdvantechHWAddress address = comm_params.CommunicationParameters as AdvantechHWAddress;
			if (address==null) {
				address = new AdvantechHWAddress();
				comm_params.CommunicationParameters=address;
			}
			using (AdvantechAddressEditor editor = new AdvantechAddressEditor(address)) {
				if (editor.ShowDialog()== DialogResult.OK) {
					editor.GetData();
					r = true;
				}
			}
			return r;
		}

		/// <summary>
		/// No driver-level settings exist, so SetDriverParameter does nothing.
		/// </summary>
		public bool HasDriverParameters {
			get { return false; }
		}

		public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation) {
		}

		#endregion
	}
}
