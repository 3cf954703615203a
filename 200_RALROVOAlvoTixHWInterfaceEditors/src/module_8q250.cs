/*
 * Describes the 8Q250 module, an eight-output version of the 11Q250 relay layout. DigitalOutput
 * entries Q1 to Q8 at indexes 0 to 7 go to ConfigureModule, and the overrides supply a fixed GUID
 * and a new instance.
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
    class module_8q250 : PBusModule
    {
        private static readonly Guid MyGuid = new Guid("87da5e9e-e372-4c4f-8486-12719221fe0f");

        public module_8q250()
            : base("8Q250","8x Relay output",0)
        {
            // Each name Qn is paired with index n-1; for example, Q8 pairs with 7. Keep the two in
            // step when adding channels.
            ModuleStruct[] moduleStruct = {
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 0, "Q1"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 1, "Q2"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 2, "Q3"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 3, "Q4"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 4, "Q5"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 5, "Q6"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 6, "Q7"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 7, "Q8") };
            ConfigureModule(moduleStruct);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }

        /// <summary>
        /// Returns a newly constructed module, so its entry table comes from a fresh run of the
        /// constructor.
        /// </summary>
        public override IDeviceTool VirtualClone()
        {
            module_8q250 m = new module_8q250();
            return m;                      
        }
    }
}
