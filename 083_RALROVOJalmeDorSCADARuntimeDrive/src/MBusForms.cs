using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus.Editor
{
	/// <summary>
	/// The address dialog the editor opens: the grid edits a copy of the address set in
	/// EditedMBusHWAddress, which gives the copy back (the editor stores it after OK).
	/// </summary>
	public class MBusEditorForm : DriverSettingsForm
	{
		public MBusEditorForm() : base(new MBusHWAddress(), "M-Bus address") { }

		public MBusHWAddress EditedMBusHWAddress
		{
			get { return (MBusHWAddress)Grid.SelectedObject; }
			set { Grid.SelectedObject = value.CloneCommunicationParameters(); }
		}
	}

	/// <summary>The driver parameters dialog the editor opens; GetControls keeps the edits (after OK).</summary>
	public class MBusDriverParametersForm : DriverSettingsForm
	{
		public MBusDriverParametersForm(MBusDriverParameters settings) : base(settings, "M-Bus driver") { }

		public void GetControls() { CopyBack(); }
	}
}
