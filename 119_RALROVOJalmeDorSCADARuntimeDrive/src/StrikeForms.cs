using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Strike.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class StrikeAddressEditor : DriverSettingsForm
	{
		public StrikeAddressEditor(StrikeHWAddress settings) : base(settings, "Strike address") { }

		public void GetData() { CopyBack(); }
	}
}
