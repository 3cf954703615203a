/*
 * Implements the editor side of the KACO driver: it uses the update driver's GUID as its own and
 * opens modal dialogs for per-variable addresses and driver-wide parameters. Each path first
 * attaches a default parameter object when none exists, so the dialog always has one to edit.
 * Dialogs are disposed by using blocks.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.KACO.Editor
{
	/// <summary>
	/// KACO editor, the user interface for performing communication and driver parameter setting.
	/// </summary>
	public class KACOEditor : IDriverEditor
	{
		public KACOEditor()
		{
		}

		#region IDriverEditor Members

		public System.Guid EditorGUID
		{
			get
			{
				return KACOUpdateDriver.DriverGUID;
			}
		}

		public bool SetCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable comm_params, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
		{
			bool ret = false;

			KACOHWAddress par = comm_params.CommunicationParameters as KACOHWAddress;
			if(par == null)
			{
				par = new KACOHWAddress();
				// The new address is stored on the variable before the dialog opens, so it stays
				// attached even when the user cancels.
				comm_params.CommunicationParameters = par;
			}

			using(KACOAddressEditor ae = new KACOAddressEditor(par))
			{
				if(ae.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{

					ae.GetControls(par);

					// Only an OK result reports success; cancel returns false.
					ret = true;
				}
			}

			return ret;
		}

		public bool HasDriverParameters
		{
			get
			{
                return true;
			}
		}

        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new KACODriverParams();
            }

            // The cast throws if other parameters of another type are already set.
            KACODriverParams DriverParameters = (KACODriverParams)driver.DriverParameters;

            using (ParamsEditor pe = new ParamsEditor(DriverParameters))
            {
                if (pe.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    pe.GetControls();
                }
            }
        }
        
        #endregion
	}
}
