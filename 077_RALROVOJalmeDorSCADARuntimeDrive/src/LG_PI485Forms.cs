using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.LG_PI485.Editor
{
	/// <summary>The address dialog LG_PI485Editor opens; GetData keeps the edits (after OK).</summary>
	public class LG_PI485AddressEditorForm : DriverSettingsForm
	{
		public LG_PI485AddressEditorForm(LG_PI485Address address) : base(address, "LG_PI485 address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog LG_PI485Editor opens; GetControls keeps the edits (after OK).</summary>
	public class LG_PI485DriverParametersForm : DriverSettingsForm
	{
		public LG_PI485DriverParametersForm(LG_PI485DriverParameters parameters) : base(parameters, "LG_PI485 driver") { }

		public void GetControls() { CopyBack(); }
	}
}
