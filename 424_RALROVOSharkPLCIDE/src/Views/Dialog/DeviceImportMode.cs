/*
 * Ways to import devices: add them, or merge by variable or by address.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public enum DeviceImportMode
    {
        Add,
        MergeVariable,
        MergeAddress
    }
}
