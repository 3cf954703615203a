/*
 * Describes the 8D20E module. The constructor lists eight DigitalInput entries, E1 to E8 at
 * indexes 0 to 7, and passes them to ConfigureModule. GetToolGuid returns one static GUID for the
 * type, and VirtualClone returns a fresh instance rebuilt by the constructor.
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
    class module_8d20e : PBusModule
    {
        /// <summary>
        /// This GUID is written in lower case, unlike most of the others. The Guid constructor
        /// reads hex digits in either case, so the parsed value is the same.
        /// </summary>
        private static readonly Guid MyGuid = new Guid("ccb4df7b-0e89-44e5-96a6-9983cd20cdee");

        public module_8d20e()
            : base("8D20E","8x Potential free inputs",0)
        {
            ModuleStruct[] moduleStruct = {
                new ModuleStruct(0, ModuleFunction.DigitalInput, 0, "E1"),
                new ModuleStruct(0, ModuleFunction.DigitalInput, 1, "E2"),
                new ModuleStruct(0, ModuleFunction.DigitalInput, 2, "E3"),
                new ModuleStruct(0, ModuleFunction.DigitalInput, 3, "E4"),
                new ModuleStruct(0, ModuleFunction.DigitalInput, 4, "E5"),
                new ModuleStruct(0, ModuleFunction.DigitalInput, 5, "E6"),
                new ModuleStruct(0, ModuleFunction.DigitalInput, 6, "E7"),
                new ModuleStruct(0, ModuleFunction.DigitalInput, 7, "E8") };
            ConfigureModule(moduleStruct);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }

        /// <summary>
        /// Nothing is copied from this object; the clone holds only what the constructor sets up.
        /// </summary>
        public override IDeviceTool VirtualClone()
        {
            module_8d20e m = new module_8d20e();
            return m;                      
        }
    }
}
