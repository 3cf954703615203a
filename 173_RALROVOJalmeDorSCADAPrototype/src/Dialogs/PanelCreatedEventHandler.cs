/*
 * Callback signature that receives the new panel dialog as its sender.
 */
namespace RALROVO.JalmeDor.SCADA.Prototype.Dialogs
{
    public delegate void PanelCreatedEventHandler(NewPanelDialog sender);
}
