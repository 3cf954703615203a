/*
 * Lists the channel function kinds that the module classes assign to each entry they pass to
 * ConfigureModule, from digital input and output to raw access.
 */
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Pbus
{
    /// <summary>
    /// Enumeration of different module function types
    /// </summary>
    public enum ModuleFunction
    {
	    /// <summary>
	    /// Every value is set explicitly, so reordering the members does not change their numbers.
	    /// </summary>
	    DigitalInput = 0,
	    DigitalOutput = 1,
	    Voltage10Input = 2,
	    Voltage10Output = 3,
	    CurrentInput = 4,
	    CurrentOutput = 5,
	    Resistance1kInput = 6,
	    Resistance100Input = 7,
        Raw = 8,
        RawWrite = 9
    };
}
