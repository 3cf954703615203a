using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus.Editor
{
	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class DriverParametersForm : DriverSettingsForm
	{
		public DriverParametersForm(ModbusDriverParameters settings) : base(settings, "Modbus driver") { }

		public void GetControls() { CopyBack(); }
	}
}
