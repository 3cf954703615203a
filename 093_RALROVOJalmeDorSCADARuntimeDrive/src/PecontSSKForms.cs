using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.PecontSSK.Editor
{
	/// <summary>The address dialog PecontSSKEditor opens; GetData keeps the edits (after OK).</summary>
	public class PecontSSKAddressEditorForm : DriverSettingsForm
	{
		public PecontSSKAddressEditorForm(PecontSSKHWAddress address) : base(address, "PecontSSK address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog PecontSSKEditor opens; GetControls keeps the edits (after OK).</summary>
	public class PecontSSKDriverParametersForm : DriverSettingsForm
	{
		public PecontSSKDriverParametersForm(PecontSSKDriverParameters parameters) : base(parameters, "PecontSSK driver") { }

		public void GetControls() { CopyBack(); }
	}
}
