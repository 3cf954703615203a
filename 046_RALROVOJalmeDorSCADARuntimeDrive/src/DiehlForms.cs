using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl.Editor
{
	/// <summary>The address dialog DiehlEditor opens; GetData keeps the edits (after OK).</summary>
	public class DiehlAddressEditor : DriverSettingsForm
	{
		public DiehlAddressEditor(DiehlAddress address) : base(address, "Diehl address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog DiehlEditor opens; GetControls keeps the edits (after OK).</summary>
	public class DiehlDriverParametersForm : DriverSettingsForm
	{
		public DiehlDriverParametersForm(DiehlDriverParameters parameters) : base(parameters, "Diehl driver") { }

		public void GetControls() { CopyBack(); }
	}
}
