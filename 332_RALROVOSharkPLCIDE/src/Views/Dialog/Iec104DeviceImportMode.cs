/*
 * The value is chosen in the import dialog and passed to the device import task as its import
 * mode.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog {
    public enum Iec104DeviceImportMode {
        Add = 0,
        MergeVariable = 1,
        MergeAddress = 2
    }
}
