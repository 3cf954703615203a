/*
 * Callback signatures for the schema editor: gadget edited, selection by gadget container, a
 * gadget event, and panel changed.
 */
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;

namespace RALROVO.JalmeDor.SCADA.Prototype.SchemaEditor
{
    public delegate void SchemaDisplayGadgetEdited(GadgetBase sender);
    public delegate void SchemaDisplaySelectionEventHandler(GadgetsContainer gc);
    public delegate void SchemaDisplayEventHandler(GadgetBase sender);
    public delegate void PanelChangedEventHandler(object sender);
}
