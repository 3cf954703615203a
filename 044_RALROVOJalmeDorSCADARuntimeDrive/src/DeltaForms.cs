using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class DeltaAddressEditorForm : DriverSettingsForm
	{
		public DeltaAddressEditorForm(DeltaHWAddress settings) : base(settings, "Delta address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class DeltaDriverParametersForm : DriverSettingsForm
	{
		public DeltaDriverParametersForm(DeltaDriverParameters settings) : base(settings, "Delta driver") { }

		public void GetControls() { CopyBack(); }
	}
}
