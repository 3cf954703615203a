using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Etatherm.Editor
{
	/// <summary>The address dialog EtathermEditor opens; GetData keeps the edits (after OK).</summary>
	public class EtathermAddressEditorForm : DriverSettingsForm
	{
		public EtathermAddressEditorForm(EtathermHWAddress address) : base(address, "Etatherm address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog EtathermEditor opens; GetControls keeps the edits (after OK).</summary>
	public class EtathermDriverParametersForm : DriverSettingsForm
	{
		public EtathermDriverParametersForm(EtathermDriverParameters parameters) : base(parameters, "Etatherm driver") { }

		public void GetControls() { CopyBack(); }
	}
}
