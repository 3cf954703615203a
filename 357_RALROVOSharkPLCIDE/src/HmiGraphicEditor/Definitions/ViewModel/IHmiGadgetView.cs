namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel
{
    /// <summary>
    /// A view of one HMI gadget, in the editor (IGraphicGadgetView) or live
    /// (ILiveGadgetView); what the gadget view factories create.
    /// </summary>
    public interface IHmiGadgetView
    {
    }
}
