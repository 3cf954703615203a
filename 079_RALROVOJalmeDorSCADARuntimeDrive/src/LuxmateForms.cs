using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Luxmate.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class LuxmateAddressEditorForm : DriverSettingsForm
	{
		public LuxmateAddressEditorForm(LuxmateHWAddress settings) : base(settings, "Luxmate address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class LuxmateDriverParametersForm : DriverSettingsForm
	{
		public LuxmateDriverParametersForm(LuxmateDriverParameters settings) : base(settings, "Luxmate driver") { }

		public void GetControls() { CopyBack(); }
	}
}
