/*
 * Provides the editor for the Strike driver. It reports the driver's GUID as its own and edits a
 * variable's communication parameters by showing a modal address dialog over a StrikeHWAddress.
 * Driver-level parameters are not offered, so SetDriverParameter does nothing.
 */
using System;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Strike.Editor
{
    public class StrikeEditor : IDriverEditor
    {
        public StrikeEditor()
        {
        }

        #region IDriverEditor Members

        #region Properties
        public Guid EditorGUID
        {
            get { return StrikeUpdateDriver.DriverGUID; }
        }
        #endregion //Properties

        #region Methods
        public bool SetCommunicationParameters(CommunicationVariable comm_params,
            IDataUpdateChannel channel, IDataUpdatingDriver driver)
        {
            bool rslt = false;

            StrikeHWAddress cp = comm_params.CommunicationParameters as
                StrikeHWAddress;

            // A missing or differently typed parameter object is replaced by a fresh
            // StrikeHWAddress before the dialog opens, so it stays attached even if the user
            // cancels.
            if (cp == null)
            {
                cp = new StrikeHWAddress();
                comm_params.CommunicationParameters = cp;
            }

            using (StrikeAddressEditor dlg =
                new StrikeAddressEditor(cp))
            {
                // GetData is called only when the user confirms; on cancel or close the method
                // returns false.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    dlg.GetData();
                    rslt = true;
                }
            }

            return rslt;
        }

        public bool HasDriverParameters
        {
            get { return false; }
        }
        public void SetDriverParameter(IDataUpdatingDriver driver,
            IDataUpdateChannel channel, object evaluation)
        {
        }
        #endregion //Methods

        #endregion //IDriverEditor Members
    }
}
