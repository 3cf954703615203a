/*
 * Supplies the design-time dialogs for a Melsec driver: one edits a variable's hardware address,
 * the other the driver-wide parameters. Each method attaches a default parameter object if none
 * exists, shows its form, and copies form values back only when the user presses OK.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MelsecA1S.Editor
{
	public class MelsecEditor : IDriverEditor
	{
		public MelsecEditor()
		{
		}

		/// <summary>
		/// Returns the driver's GUID, which pairs this editor with that driver.
		/// </summary>
		public Guid EditorGUID{get{return MelsecDriver.DriverGUID;}}

		public bool SetCommunicationParameters(CommunicationVariable comm_params,IDataUpdateChannel channel,IDataUpdatingDriver driver)
		{
			bool result=false;
			MelsecHWAddress address=comm_params.CommunicationParameters as MelsecHWAddress;
			if(address==null)
			{
				address=new MelsecHWAddress();
				// Attached before the dialog opens, so the new address stays on comm_params even
				// if the user cancels.
				comm_params.CommunicationParameters=address;
			}
			using(MelsecAddressEditorForm dlg=new MelsecAddressEditorForm(address))
			{
				if(dlg.ShowDialog()==DialogResult.OK)
				{
					dlg.GetData();
					result=true;
				}
			}
			// True only when the dialog closed with OK.
			return result;
		}

		public bool HasDriverParameters{get{return true;}}

		public void SetDriverParameter(IDataUpdatingDriver driver,IDataUpdateChannel channel,Object evaluation)
		{
			if(driver.DriverParameters==null)
			{
				driver.DriverParameters=new MelsecDriverParameters();
			}
			// The cast throws InvalidCastException if the driver already holds parameters of
			// another type.
			MelsecDriverParameters param=(MelsecDriverParameters)driver.DriverParameters;
			using (MelsecDriverParametersForm dlg=new MelsecDriverParametersForm(param))
			{
				if(dlg.ShowDialog()==DialogResult.OK)
				{
					dlg.GetControls();
				}
			}

		}
	}
}
