using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Aurora.Editor
{
	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class DriverParametersForm : DriverSettingsForm
	{
		public DriverParametersForm(AuroraDriverParameters parameters) : base(parameters, "Aurora driver") { }

		public void GetControls() { CopyBack(); }
	}
}
