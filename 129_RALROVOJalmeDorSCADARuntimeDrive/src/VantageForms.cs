using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.VantageMeteo.Editor
{
	/// <summary>The address dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class VantageAddressEditor : DriverSettingsForm
	{
		public VantageAddressEditor(VantageAddress settings) : base(settings, "Vantage address") { }

		public void GetControls(VantageAddress address) { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class ParamsEditor : DriverSettingsForm
	{
		public ParamsEditor(VantageDriverParams settings) : base(settings, "Vantage driver") { }

		public void GetControls() { CopyBack(); }
	}
}
