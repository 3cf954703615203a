using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Teco.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class TecoAddressEditor : DriverSettingsForm
	{
		public TecoAddressEditor(TecoAddress settings, bool editable) : base(settings, "Teco address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class TecoDriverParametersForm : DriverSettingsForm
	{
		public TecoDriverParametersForm(TecoDriverParameters settings) : base(settings, "Teco driver") { }

		public void GetControls() { CopyBack(); }
	}
}
