/*
 * Provides the design-time editor for the FenteVoPX driver, opening modal dialogs to edit a
 * variable's hardware address and the driver-wide parameters. Each method first makes sure a
 * parameter object of the right type is attached to its target, then hands it to a form and calls
 * the form's read-back method only when the dialog returns OK.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Drawing.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX.Editor
{
	public class FenteVoPXEditor : IDriverEditor
	{
		public FenteVoPXEditor()
		{
		}

		public Guid EditorGUID
		{
			get
			{
				// Shares the driver's identifier so this editor is matched to FenteVoPXDriver.
				return FenteVoPXDriver.DriverGUID;
			}
		}


		public bool SetCommunicationParameters( CommunicationVariable comm_params,
							IDataUpdateChannel channel,
							IDataUpdatingDriver driver )
		{
			bool result = false;

			// Any existing parameters of a different type are replaced by an empty address, so the
			// dialog always edits a FenteVoPXHWAddress attached to the variable.
			FenteVoPXHWAddress cur_add = comm_params.CommunicationParameters as FenteVoPXHWAddress;
			if( cur_add == null )
			{
				cur_add = new FenteVoPXHWAddress();
				// The address is attached before the dialog opens, so a cancelled edit still
				// leaves the new empty address on the variable.
				comm_params.CommunicationParameters = cur_add;
			}

			using( FenteVoPXAddressEditorForm frm_address_editor = new FenteVoPXAddressEditorForm( cur_add ) )
			{
				if( frm_address_editor.ShowDialog() == DialogResult.OK )
				{
					// This runs only on OK, so the method returns true only on OK and false for
					// any other dialog result.
					frm_address_editor.GetData();
					result = true;
				}
			}

			return result;
		}

		public bool HasDriverParameters
		{
			get
			{
				return true;
			}
		}

		public void SetDriverParameter( IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation )
		{
			// Defaults are created on first use, but a non-null parameter object of another type
			// makes the cast below throw InvalidCastException.
			if( driver.DriverParameters == null )
				driver.DriverParameters = new FenteVoPXDriverParameters();

			FenteVoPXDriverParameters drv_parms = (FenteVoPXDriverParameters)driver.DriverParameters;

			using( FenteVoPXDriverParametersForm frm_drv_params = new FenteVoPXDriverParametersForm( drv_parms ) )
			{
				if( frm_drv_params.ShowDialog() == DialogResult.OK )
				{
					// No result is reported to the caller here, and the evaluation argument is not
					// used.
					frm_drv_params.GetControls();
				}
			}
		}

	}
}
