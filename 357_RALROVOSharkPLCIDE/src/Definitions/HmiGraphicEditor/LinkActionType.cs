/*
 * Page has the value 0, so an unset LinkActionType field reads as Page.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public enum LinkActionType
    {
        Page,
        Url,
    }
}
