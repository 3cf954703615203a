using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class HMP64MAddressEditorForm : DriverSettingsForm
	{
		public HMP64MAddressEditorForm(HMP64MHWAddress settings) : base(settings, "HMP64M address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class HMP64MDriverParametersForm : DriverSettingsForm
	{
		public HMP64MDriverParametersForm(HMP64MDriverParameters settings) : base(settings, "HMP64M driver") { }

		public void GetControls() { CopyBack(); }
	}
}
