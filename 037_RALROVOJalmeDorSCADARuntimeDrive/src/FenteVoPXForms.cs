using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class FenteVoPXAddressEditorForm : DriverSettingsForm
	{
		public FenteVoPXAddressEditorForm(FenteVoPXHWAddress settings) : base(settings, "FenteVoPX address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class FenteVoPXDriverParametersForm : DriverSettingsForm
	{
		public FenteVoPXDriverParametersForm(FenteVoPXDriverParameters settings) : base(settings, "FenteVoPX driver") { }

		public void GetControls() { CopyBack(); }
	}
}
