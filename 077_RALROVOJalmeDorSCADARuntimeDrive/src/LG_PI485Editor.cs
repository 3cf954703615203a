/*
 * Gives the LG_PI485 driver its design-time editors. It attaches a default address object to a
 * communication variable, or a default parameters object to a driver, when one is missing. It then
 * opens a modal form on that object and commits the form's values only when the user confirms with
 * OK.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.LG_PI485.Editor {
  public class LG_PI485Editor : IDriverEditor {
    public LG_PI485Editor() {
    }

    #region IDriverEditor Members

    public Guid EditorGUID {
      get { return LG_PI485Driver.DriverGUID; }
    }

    public bool SetCommunicationParameters(Shared.Data.CommunicationVariable comm_params, Shared.Channels.IDataUpdateChannel channel, Shared.DataUpdating.IDataUpdatingDriver driver) {
      bool succeeded = false;
      LG_PI485Address add_params;
      add_params = comm_params.CommunicationParameters as LG_PI485Address;
      // A missing or differently typed address is replaced by a new LG_PI485Address. The new
      // address is stored before the dialog opens, so it stays attached even if the user cancels.
      if (add_params == null) {
        add_params = new LG_PI485Address();
        comm_params.CommunicationParameters = add_params;
      }
      using (LG_PI485AddressEditorForm form = new LG_PI485AddressEditorForm(add_params)) {
        // The method returns true only after OK; cancelling leaves the result false.
        if (form.ShowDialog() == DialogResult.OK) {
          form.GetData();
          succeeded = true;
        }
      }
      return succeeded;
    }
    public bool HasDriverParameters {
      get { return true; }
    }

    public void SetDriverParameter(Shared.DataUpdating.IDataUpdatingDriver driver, Shared.Channels.IDataUpdateChannel channel, object evaluation) {
      if (driver.DriverParameters == null) {
        driver.DriverParameters = new LG_PI485DriverParameters();
      }
      // This cast throws if DriverParameters already holds an object of another type.
      LG_PI485DriverParameters lg_params = (LG_PI485DriverParameters)driver.DriverParameters;
      using (LG_PI485DriverParametersForm form = new LG_PI485DriverParametersForm(lg_params)) {
        if (form.ShowDialog() == DialogResult.OK) {
          form.GetControls();
        }
      }
    }

    #endregion
  }
}
