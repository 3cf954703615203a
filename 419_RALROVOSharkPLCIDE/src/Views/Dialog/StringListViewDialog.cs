/*
 * Wraps an IEditable source for a string list dialog; HasResult is set true at construction, so
 * the dialog can be confirmed at once.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Dialog that allows string collection editation
    /// </summary>
    public class StringListViewDialog : DialogLogicBase<object>
    {
        public IEditable Source { get; private set; }

        public StringListViewDialog(IEditable source)
        {
            Source = source;
            HasResult = true;
        }
    }
}
