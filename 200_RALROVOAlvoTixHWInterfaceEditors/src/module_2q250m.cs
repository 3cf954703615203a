/*
 * Describes the 2Q250-M module. It passes two DigitalOutput entries to ConfigureModule and has the
 * same fixed-GUID and fresh-instance clone overrides as the other module classes.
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
    class module_2q250m : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("E72097E8-F46C-4DCE-9AA2-3F9DF8879BA8");

        public module_2q250m()
            : base("2Q250-M","2x Relay output with manual override",0)
        {
            // These indexes count down: Q1 takes 15 and Q2 takes 14. This is the reverse of the
            // relay modules, which number upward from 0.
            ModuleStruct[] moduleStruct = {
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 15, "Q1"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 14, "Q2")};
            ConfigureModule(moduleStruct);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }

        public override IDeviceTool VirtualClone()
        {
            module_2q250m m = new module_2q250m();
            return m;                      
        }
    }
}
