using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic.Editor
{
	/// <summary>The address dialog SolutronicEditor opens; GetData keeps the edits (after OK).</summary>
	public class SolutronicAddressEditorForm : DriverSettingsForm
	{
		public SolutronicAddressEditorForm(SolutronicHWAddress address) : base(address, "Solutronic address") { }

		public void GetData() { CopyBack(); }
	}

	/// <summary>The driver parameters dialog SolutronicEditor opens; GetControls keeps the edits (after OK).</summary>
	public class SolutronicDriverParametersForm : DriverSettingsForm
	{
		public SolutronicDriverParametersForm(SolutronicDriverParameters parameters) : base(parameters, "Solutronic driver") { }

		public void GetControls() { CopyBack(); }
	}
}
