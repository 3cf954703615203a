using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Dsc.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class DscAddressEditor : DriverSettingsForm
	{
		public DscAddressEditor(DscAddress settings) : base(settings, "Dsc address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class DscDriverParametersForm : DriverSettingsForm
	{
		public DscDriverParametersForm(DscDriverParameters settings) : base(settings, "Dsc driver") { }

		public void GetControls() { CopyBack(); }
	}
}
