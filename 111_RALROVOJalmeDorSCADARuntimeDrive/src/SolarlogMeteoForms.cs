using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarlogMeteo.Editor
{
	/// <summary>The address dialog SolarlogMeteoEditor opens; GetData keeps the edits (after OK).</summary>
	public class SolarlogMeteoAddressEditorForm : DriverSettingsForm
	{
		public SolarlogMeteoAddressEditorForm(SolarlogMeteoHWAddress address) : base(address, "SolarlogMeteo address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog SolarlogMeteoEditor opens; GetControls keeps the edits (after OK).</summary>
	public class SolarlogMeteoDriverParametersForm : DriverSettingsForm
	{
		public SolarlogMeteoDriverParametersForm(SolarlogMeteoDriverParameters parameters) : base(parameters, "SolarlogMeteo driver") { }

		public void GetControls() { CopyBack(); }
	}
}
