/*
 * Describes the 2C module. Its constructor configures a single Raw entry named C1_C2 at index 0,
 * and the overrides return the type's fixed GUID and a newly constructed instance.
 */
using System;
using System.Windows.Forms;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Pbus
{
    /// <summary>
    /// Class defining PBus Module
    /// </summary>
    class module_2c : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("B305CD24-CE14-4152-906A-DF8CAFD8441F");

        public module_2c()
            : base("2C","2x 7bit counter",0)
        {
            // One Raw entry covers both counters under a combined name, rather than one entry per
            // counter.
            ModuleStruct[] moduleStruct = {
              new ModuleStruct(0, ModuleFunction.Raw, 0, "C1_C2")};
            ConfigureModule(moduleStruct);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }

        public override IDeviceTool VirtualClone()
        {
            module_2c m = new module_2c();
            return m;                      
        }
    }
}
