using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MelsecA1S.Editor
{
	/// <summary>The address dialog MelsecEditor opens; GetData keeps the edits (after OK).</summary>
	public class MelsecAddressEditorForm : DriverSettingsForm
	{
		public MelsecAddressEditorForm(MelsecHWAddress address) : base(address, "Melsec address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog MelsecEditor opens; GetControls keeps the edits (after OK).</summary>
	public class MelsecDriverParametersForm : DriverSettingsForm
	{
		public MelsecDriverParametersForm(MelsecDriverParameters parameters) : base(parameters, "Melsec driver") { }

		public void GetControls() { CopyBack(); }
	}
}
