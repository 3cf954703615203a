using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Mastervolt.Editor
{
	/// <summary>
	/// The address dialog the editor opens; GetData keeps the edits (after OK). With serial number
	/// addressing the driver finds the device by SerialNumber instead of DeviceId (the title says which).
	/// </summary>
	public class MastervoltAddressEditorForm : DriverSettingsForm
	{
		public MastervoltAddressEditorForm(MastervoltHWAddress settings, bool serialNumberAddressing)
			: base(settings, serialNumberAddressing ? "Mastervolt address (by serial number)" : "Mastervolt address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class MastervoltDriverParametersForm : DriverSettingsForm
	{
		public MastervoltDriverParametersForm(MastervoltDriverParameters settings) : base(settings, "Mastervolt driver") { }

		public void GetControls() { CopyBack(); }
	}
}
