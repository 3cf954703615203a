using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Sinvert.Editor
{
	/// <summary>The address dialog SinvertEditor opens; GetData keeps the edits (after OK).</summary>
	public class SinvertAddressEditorForm : DriverSettingsForm
	{
		public SinvertAddressEditorForm(SinvertHWAddress address) : base(address, "Sinvert address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog SinvertEditor opens; GetControls keeps the edits (after OK).</summary>
	public class SinvertDriverParametersForm : DriverSettingsForm
	{
		public SinvertDriverParametersForm(SinvertDriverParameters parameters) : base(parameters, "Sinvert driver") { }

		public void GetControls() { CopyBack(); }
	}
}
