/*
 * Assigned-properties editor built on AssignedPropertiesModbusItemEditor items; it only adds a
 * view key and passes its targets to the base.
 */
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Views
{
    internal class CaldelioModbusEditor : AssignedPropertiesEditor<AssignedPropertiesModbusItemEditor>
    {
        public const string DefaultViewKey = "AssignableProperties_Modbus";

        public CaldelioModbusEditor(object[] targets) : base(targets)
        {

        }
    }
}
