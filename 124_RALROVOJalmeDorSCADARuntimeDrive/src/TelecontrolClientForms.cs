using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolClient.Editor
{
	/// <summary>The address dialog the editor opens; GetData keeps the edits (after OK).</summary>
	public class TelecontrolAddressEditorForm : DriverSettingsForm
	{
		public TelecontrolAddressEditorForm(TelecontrolClientHWAddress settings) : base(settings, "TelecontrolClient address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class TelecontrolDriverParametersForm : DriverSettingsForm
	{
		public TelecontrolDriverParametersForm(TelecontrolClientDriverParameters settings) : base(settings, "TelecontrolClient driver") { }

		public void GetControls() { CopyBack(); }
	}
}
