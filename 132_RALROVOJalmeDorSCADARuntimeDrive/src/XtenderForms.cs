using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Xtender.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class XtenderAddressEditorForm : DriverSettingsForm
	{
		public XtenderAddressEditorForm(XtenderHWAddress settings) : base(settings, "Xtender address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class XtenderDriverParametersForm : DriverSettingsForm
	{
		public XtenderDriverParametersForm(XtenderDriverParameters settings) : base(settings, "Xtender driver") { }

		public void GetControls() { CopyBack(); }
	}
}
