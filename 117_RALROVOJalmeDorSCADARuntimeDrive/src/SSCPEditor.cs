using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP.Editor
{
    /// <summary>
    /// Extensions for editing .DLL SSCP 
    /// </summary>
    public class SSCPEditor : IDriverEditor
    {
        /// <summary>
        /// Contructor by Defolt
        /// </summary>
        public SSCPEditor()
        {            
        }

        #region IDriverEditor

        ///<summary>
        /// GUID driver editor
        ///</summary>
        public System.Guid EditorGUID
        {
            // The editor shares the driver's GUID so the host can pair it with the SSCP driver.
            get { return SSCPDriver.DriverGUID; }
        }

        /// <summary>
        /// Set communication parameters
        /// </summary>
        /// <param name="comm_params">Reference to CommunicationVariable with ICommunicationParameters as object</param>
        /// <param name="channel">Channel for which to set communication</param>
        /// <param name="driver">driver for which to set communication</param>
        /// <returns>True if save data is been chenged</returns>
        public bool SetCommunicationParameters(CommunicationVariable comm_params, RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel channel, RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDataUpdatingDriver driver)
        {
            bool isModified = false;

            //Сначала проверим, а есть ли уже сфорированая запись.
            SSCPHWAddress address = comm_params.CommunicationParameters as SSCPHWAddress;  //Авдер SSCP

            // A missing address and one of another type are treated alike: both are replaced by an
            // empty SSCPHWAddress.
            if (address == null)
            {
                //Если еще нет, то создадим пустую.
                address = new SSCPHWAddress();
                //И сразу запишем в переменную.
                comm_params.CommunicationParameters = address;
            }

            //Редактируем параметры
            using (SSCPAddressEditorForm addressEditForm = new SSCPAddressEditorForm(address))
            {
                if (addressEditForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Data is copied back only on OK; on any other result the address keeps its
                    // earlier values.
                    addressEditForm.GetData();
                    isModified = true;
                }
            }

            // False means the dialog was not confirmed, even if an empty address was attached
            // above.
            return isModified;
        }

        /// <summary>
        /// Contain driver editor parameters for editing
        /// </summary>
        public bool HasDriverParameters
        {
            get { return true; }
        }

        /// <summary>
        /// Edit driver parameter
        /// </summary>
        /// <param name="driver">driver that edit</param>
        /// <param name="channel">channel which contain this driver</param>
        /// <param name="evaluation">Evaluation window. While undefined: null</param>
        public void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation)
        {
            if (driver.DriverParameters == null)
            {
                driver.DriverParameters = new SSCPDriverParameters();
            }

            // The cast throws InvalidCastException if DriverParameters already holds an object of
            // another type; only null is replaced above.
            SSCPDriverParameters param = (SSCPDriverParameters)driver.DriverParameters;

            using (SSCPDriverParametersForm SSCPDriverParametersFrm = new SSCPDriverParametersForm(param))
            {
                if (SSCPDriverParametersFrm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Changes reach the parameters only on OK; the method returns nothing, so the
                    // caller cannot tell whether anything was saved.
                    SSCPDriverParametersFrm.GetControls();
                }
            }
        }

        #endregion

    }
}
