/*
 * Declares the callback that device editors pass to shared helpers to build one variable per
 * channel.
 */
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    internal delegate CommunicationVariable CreateVariableDelegate(byte station_number, int number, string variable_name);
}
