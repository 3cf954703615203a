using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer.Editor
{
	/// <summary>The address dialog TelecontrolEditor opens; GetData keeps the edits (after OK).</summary>
	public class TelecontrolAddressEditorForm : DriverSettingsForm
	{
		public TelecontrolAddressEditorForm(TelecontrolServerHWAddress address) : base(address, "Telecontrol address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog TelecontrolEditor opens; GetControls keeps the edits (after OK).</summary>
	public class TelecontrolDriverParametersForm : DriverSettingsForm
	{
		public TelecontrolDriverParametersForm(TelecontrolServerDriverParameters parameters) : base(parameters, "Telecontrol driver") { }

		public void GetControls() { CopyBack(); }
	}
}
