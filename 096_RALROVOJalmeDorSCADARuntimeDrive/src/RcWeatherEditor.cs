/*
 * Provides the editing side of the RcWeather driver through the IDriverEditor interface.
 * SetCommunicationParameters makes sure the variable holds an RcWeatherHwAddress, shows an address
 * dialog over it, and returns true only when the user confirms. SetDriverParameter makes sure the
 * driver has RcWeatherParameters, shows a parameters form and, on OK, stores the form's result.
 * Both methods block on modal Windows Forms dialogs and dispose them when the dialogs close.
 */
#region Using Directives

using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.RcWeather;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather;

#endregion 

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RcWeather.Editor
{
    public class RcWeatherEditor : IDriverEditor
    {
        #region Constructors

        public RcWeatherEditor()
        {
        }

        #endregion 

        #region IDriverEditor Members

        public Guid EditorGUID
        {
            get
            {
                // Returns the driver's own GUID, so the editor and the driver share one
                // identifier.
                return RcWeatherDriver.DriverGUID;
            }
        }

        public bool SetCommunicationParameters(
            CommunicationVariable comm_params,
            IDataUpdateChannel channel,
            IDataUpdatingDriver driver)
        {
            bool ret = false;
            // 1st time?
            RcWeatherHwAddress addr = comm_params.CommunicationParameters as RcWeatherHwAddress;
            if (addr == null)
            {
                addr = new RcWeatherHwAddress();
                // The new default address is stored before the dialog opens, so it stays on the
                // variable even if the user cancels.
                comm_params.CommunicationParameters = addr;
            }

            RcWeatherDriver wd = driver as RcWeatherDriver;
            if (wd == null)
            {
                // A driver of another type, or null, is replaced by a temporary RcWeatherDriver
                // that is never stored, so the dialog always gets a driver.
                wd = new RcWeatherDriver();
            }

            using (RcWeatherAddressEditor ed = new RcWeatherAddressEditor(addr, wd))
            {
                if (ed.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // GetData runs only after OK; on cancel the method returns false.
                    ed.GetData();
                    ret = true;
                }
            }

            return ret;
        }

        #endregion

        #region IDriverEditor Members


        public bool HasDriverParameters
        {
            get { return true; }
        }
        
        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new RcWeatherParameters();
            }

            // The cast throws InvalidCastException if another driver has already set a different
            // parameters type.
            RcWeatherParameters prms = (RcWeatherParameters)driver.DriverParameters;
            using (RcWeatherDriverParametersForm ed = new RcWeatherDriverParametersForm(prms))
            {
                if (ed.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // On cancel the existing parameter object stays assigned.
                    driver.DriverParameters = ed.WeatherParameters;
                }
            }
        }

        #endregion
    }
}
