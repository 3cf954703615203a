using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class BKPrecisionAddressEditor : DriverSettingsForm
	{
		public BKPrecisionAddressEditor(BKPrecisionAddress settings) : base(settings, "BKPrecision address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class BKPrecisionDriverParametersForm : DriverSettingsForm
	{
		public BKPrecisionDriverParametersForm(BKPrecisionDriverParameters settings) : base(settings, "BKPrecision driver") { }

		public void GetControls() { CopyBack(); }
	}
}
