/*
 * Exposes a label and an editor view model, both read-only.
 */
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    public interface ILabeledEditor
    {
        string Label { get; }

        IViewModel Editor { get; }
    }
}
