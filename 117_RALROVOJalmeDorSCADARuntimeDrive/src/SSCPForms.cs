using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class SSCPAddressEditorForm : DriverSettingsForm
	{
		public SSCPAddressEditorForm(SSCPHWAddress settings) : base(settings, "SSCP address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class SSCPDriverParametersForm : DriverSettingsForm
	{
		public SSCPDriverParametersForm(SSCPDriverParameters settings) : base(settings, "SSCP driver") { }

		public void GetControls() { CopyBack(); }
	}
}
