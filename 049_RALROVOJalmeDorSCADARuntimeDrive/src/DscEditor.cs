/*
 * Editor entry points for the DSC driver. SetCommunicationParameters edits one variable's
 * DscAddress in a modal DscAddressEditor. SetDriverParameter edits the driver-wide
 * DscDriverParameters in DscDriverParametersForm. Each method first creates and attaches a
 * parameter object when none exists, then hands that attached object to its dialog. The dialog's
 * GetData or GetControls is called only when the user confirms with OK.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Dsc.Editor
{
	public class DscEditor:IDriverEditor
	{
		public DscEditor()
		{
		}
		/// <summary>
		/// Returns the driver's own GUID, which ties this editor to DscDriver.
		/// </summary>
		public Guid EditorGUID
		{
		  get {return DscDriver.DriverGUID;}
		}

		public bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver)
		{
			bool rslt=false;

                        // "as" gives null both when no parameters are set and when they are of
                        // another type. In either case a new DscAddress replaces them.
                        DscAddress address_params=comm_params.CommunicationParameters as DscAddress;

			if(address_params==null)
			{
               address_params=new DscAddress();
			    comm_params.CommunicationParameters=address_params;
			}

			using(DscAddressEditor dialog=new DscAddressEditor(address_params))
			{
				// The method returns true only on OK. On cancel it returns false, yet a newly
				// created DscAddress stays attached to the variable.
				if(dialog.ShowDialog()==DialogResult.OK)
				{

					dialog.GetData();
					rslt=true;
				}
			}
			return rslt;
		}

		public bool HasDriverParameters
		{
		  get{return true;}
	   }

		public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)		
		{
      if(driver.DriverParameters==null)
      {
		  driver.DriverParameters=new DscDriverParameters();
      }
  	   // This direct cast throws InvalidCastException if DriverParameters holds another type,
  	   // unlike the "as" check used for addresses.
  	   DscDriverParameters driver_parameters=(DscDriverParameters)(driver.DriverParameters);
			using(DscDriverParametersForm dialog=new DscDriverParametersForm(driver_parameters))
			{
				if(dialog.ShowDialog()==DialogResult.OK)
				{
					// The method returns nothing, so callers cannot tell OK from cancel.
					dialog.GetControls();
				}
			}			
   }
	}
}
