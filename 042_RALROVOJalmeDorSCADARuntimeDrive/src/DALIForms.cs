using RALROVO.EvaluationEngine.FBD;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.DALI.Editor
{
	/// <summary>The address dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class DALIAddressEditor : DriverSettingsForm
	{
		public DALIAddressEditor(DALIHWAddress settings) : base(settings, "DALI address") { }

		public void GetControls(DALIHWAddress address) { CopyBack(); }
	}

	/// <summary>
	/// The driver parameters dialog the editor opens; GetControls keeps the edits (after OK). The
	/// editor also hands over the runtime's evaluation, which the parameters' grid doesn't need.
	/// </summary>
	public class DALIDriverParamsEditor : DriverSettingsForm
	{
		public DALIDriverParamsEditor(DALIDriverParams settings, Evaluation evaluation) : base(settings, "DALI driver") { }

		public void GetControls() { CopyBack(); }
	}
}
