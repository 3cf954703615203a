using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Kostal.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class KostalAddressEditorForm : DriverSettingsForm
	{
		public KostalAddressEditorForm(KostalHWAddress settings) : base(settings, "Kostal address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class KostalDriverParametersForm : DriverSettingsForm
	{
		public KostalDriverParametersForm(KostalDriverParameters settings) : base(settings, "Kostal driver") { }

		public void GetControls() { CopyBack(); }
	}
}
