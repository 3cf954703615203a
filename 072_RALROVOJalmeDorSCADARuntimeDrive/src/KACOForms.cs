using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor
{
	/// <summary>The address dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class KACOAddressEditor : DriverSettingsForm
	{
		public KACOAddressEditor(KACOHWAddress settings) : base(settings, "KACO address") { }

		public void GetControls(KACOHWAddress address) { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class ParamsEditor : DriverSettingsForm
	{
		public ParamsEditor(KACODriverParams settings) : base(settings, "KACO driver") { }

		public void GetControls() { CopyBack(); }
	}
}
