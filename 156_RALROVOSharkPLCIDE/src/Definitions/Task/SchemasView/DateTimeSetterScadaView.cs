/*
 * Adapts the date/time setter gadget view for SCADA export by replacing its set-value action with
 * a ScadaSetValueAction that sends INIT to the source variable's URI on left mouse down.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView
{
    public class DateTimeSetterScadaView : DateTimeSetterGadgetView
    {
        public DateTimeSetterScadaView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {

        }

        protected override void UpdateSetAction()
        {
            // The previous action is removed from the layout panel before being replaced, so
            // repeated calls don't pile up actions added here.
            if (m_Part_SetValueAction != null)
            {
                m_Part_LayoutPanel.WrappedItem.Actions.Remove(m_Part_SetValueAction);
                m_Part_SetValueAction = null;
            }
            m_Part_SetValueAction = new ScadaSetValueAction{ Value = "INIT" };

            if (m_Part_SetValueAction != null)
            {
                // With no source variable the reference is null, but the action is still added.
                m_Part_SetValueAction.VariableReference = m_SourceVariable != null ? m_SourceVariable.Uri : null;
                m_Part_SetValueAction.Event = "onLeftDown";
                m_Part_LayoutPanel.WrappedItem.Actions.Add(m_Part_SetValueAction);
            }
        }
    }
}
