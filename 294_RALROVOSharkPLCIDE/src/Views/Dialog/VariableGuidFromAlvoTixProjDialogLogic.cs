using RALROVO.ApplicationModel;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// The dialog that lists an AlvoTix project's variables as a tree to take a variable's GUID from
    /// (written from its item views, VariableItemView/VariableItemModel, which add and remove
    /// themselves in its flat view; the dialog's window and the command opening it never came).
    /// </summary>
    public class VariableGuidFromAlvoTixProjDialog : ViewModelBase, IFlatListView<VariableItemView>
    {
        public IObservableList<VariableItemView> FlatView { get; } = new ObservableCollectionImpl<VariableItemView>();
    }
}
