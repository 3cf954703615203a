using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SolarMax.Editor
{
	/// <summary>The address dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class SolarMaxAddressEditor : DriverSettingsForm
	{
		public SolarMaxAddressEditor(SolarMaxAddress settings) : base(settings, "SolarMax address") { }

		public void GetControls(SolarMaxAddress address) { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class ParamsEditor : DriverSettingsForm
	{
		public ParamsEditor(SolarMaxDriverParams settings) : base(settings, "SolarMax driver") { }

		public void GetControls() { CopyBack(); }
	}
}
