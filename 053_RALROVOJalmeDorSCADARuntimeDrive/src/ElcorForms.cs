using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class ElcorAddressEditorForm : DriverSettingsForm
	{
		public ElcorAddressEditorForm(ElcorHWAddress settings) : base(settings, "Elcor address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class ElcorDriverParametersForm : DriverSettingsForm
	{
		public ElcorDriverParametersForm(ElcorDriverParameters settings) : base(settings, "Elcor driver") { }

		public void GetControls() { CopyBack(); }
	}
}
