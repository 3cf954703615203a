using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
    /// <summary>
    /// A row of the Modbus server editor's coils and registers lists: one data point item
    /// (written from its users, CoilsView/RegistersView and their grid rules, which read
    /// WrappedItem and IsSelected).
    /// </summary>
    public class ModbusServerEditorItemView : ModelViewModel<Item>, RALROVO.Controls.Wpf.IFocusSelectOnLoad
    {
        public ModbusServerEditorItemView(Item dataPoint) : base("MODBUSSERVER_EDITOR", dataPoint)
        {
        }

        // Set by the lists when the row to select is not yet shown (as 255's server variable rows).
        public bool FocusOnLoad { get; set; }

        public bool SelectOnLoad { get; set; }
    }
}
