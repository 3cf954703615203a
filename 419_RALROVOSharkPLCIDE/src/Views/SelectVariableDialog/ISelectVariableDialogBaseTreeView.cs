/*
 * Defines a flat-list view of DialogVariableView items that tracks which children are selected.
 * Children report their state through OnChildSelected and OnChildDeselected, and listeners follow
 * changes through OnChildrenSelectionChanged.
 */
using RALROVO.ApplicationModel;
using System;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Views.SelectVariableDialog
{
    /// <summary>
    /// The view-model interface
    /// </summary>
    /// <seealso cref="IFlatListView{DialogVariableView}" />
    public interface ISelectVariableDialogBaseTreeView : IFlatListView<DialogVariableView>
    {
        /// <summary>
        /// Uses the WPF DataGridSelectionMode values, Single or Extended.
        /// </summary>
        DataGridSelectionMode DataSelectionMode { get; set; }

        void OnChildDeselected(DialogVariableView dialogVariableView);
        void OnChildSelected(DialogVariableView dialogVariableView);

        void RemoveZombies();

        event EventHandler<ChildrenSelectionEventArgs> OnChildrenSelectionChanged;
    }
}
