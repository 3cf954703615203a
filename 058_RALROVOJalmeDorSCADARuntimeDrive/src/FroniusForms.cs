using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius.Editor
{
	/// <summary>The address dialog FroniusEditor opens; GetData keeps the edits (after OK).</summary>
	public class FroniusAddressEditorForm : DriverSettingsForm
	{
		public FroniusAddressEditorForm(FroniusHWAddress address) : base(address, "Fronius address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog FroniusEditor opens; GetControls keeps the edits (after OK).</summary>
	public class FroniusDriverParametersForm : DriverSettingsForm
	{
		public FroniusDriverParametersForm(FroniusDriverParameters parameters) : base(parameters, "Fronius driver") { }

		public void GetControls() { CopyBack(); }
	}
}
