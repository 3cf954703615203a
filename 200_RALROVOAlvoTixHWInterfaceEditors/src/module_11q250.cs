/*
 * Describes the 11Q250 module. Its constructor builds a table of eleven DigitalOutput entries, Q1
 * to Q11 at indexes 0 to 10, and hands it to ConfigureModule. GetToolGuid returns the type's fixed
 * GUID, and VirtualClone returns a freshly constructed instance.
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
    class module_11q250 : PBusModule
    {
        /// <summary>
        /// The field is static, so every 11Q250 object reports this same GUID.
        /// </summary>
        private static readonly Guid MyGuid = new Guid("57C3A68C-B81A-474C-A053-CC0FF13A3646");

        public module_11q250()
            : base("11Q250","11x Relay output",0)
        {
            // The third argument runs from 0 to 10 while the name runs from Q1 to Q11, so each
            // name is one above its index; for example, Q11 pairs with 10.
            ModuleStruct[] moduleStruct = {
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 0, "Q1"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 1, "Q2"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 2, "Q3"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 3, "Q4"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 4, "Q5"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 5, "Q6"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 6, "Q7"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 7, "Q8"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 8, "Q9"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 9, "Q10"),
                new ModuleStruct(0, ModuleFunction.DigitalOutput, 10, "Q11") };
            ConfigureModule(moduleStruct);
        }

        public override Guid GetToolGuid()
        {
            return MyGuid;
        }

        /// <summary>
        /// Builds a new object through the constructor instead of copying fields, so the clone
        /// carries nothing from this instance beyond what the constructor sets up.
        /// </summary>
        public override IDeviceTool VirtualClone()
        {
            module_11q250 m = new module_11q250();
            return m;                      
        }
    }
}
