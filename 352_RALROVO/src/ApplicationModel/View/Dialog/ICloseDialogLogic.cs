/*
 * Close-only dialog settings: a close button label and a title-button hiding flag.
 */
namespace RALROVO.ApplicationModel.View.Dialog
{
    public interface ICloseDialogLogic
    {
        string CloseButtonLabel { get; }
        bool HideWindowTitleButtons { get; }
    }
}
