using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views.Utility;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// The dialog that lists an AlvoTix project's variables to take variables from (written from its callers: the
    /// AlvoTix Link "add variable" command and the data point's GUID editor, which open it in extended or single
    /// selection, and its item views, VariableItemView/VariableItemModel, which add and remove themselves in its flat
    /// view; its window never came). Its result is the selected variables: name, GUID and the ST type their value
    /// takes (none for a value no elementary type holds).
    /// </summary>
    public class VariableGuidFromAlvoTixProjDialog : DialogLogicBase<IEnumerable<Tuple<string, Guid, LibraryElementReference>>>, IFlatListView<VariableItemView>
    {
        string m_ProjectFileName;

        public VariableGuidFromAlvoTixProjDialog(DataGridSelectionMode selectionMode)
        {
            SelectionMode = selectionMode;
        }

        public DataGridSelectionMode SelectionMode { get; }

        public IObservableList<VariableItemView> FlatView { get; } = new ObservableCollectionImpl<VariableItemView>();

        /// <summary>
        /// The AlvoTix project file whose variables are listed, one row each (read by AlvoTixProjectVariablesProvider).
        /// </summary>
        public string ProjectFileName
        {
            get => m_ProjectFileName;
            set
            {
                m_ProjectFileName = value;
                FlatView.Clear();
                foreach (var variable in AlvoTixProjectVariablesProvider.GetVariables(value, false) ?? new List<VariableDescriptor>())
                    new VariableItemView(new VariableItemModel(variable.Name, variable)).AddSelfAndVisibleChildren(this);
                RaisePropertyChanged(nameof(ProjectFileName));
            }
        }

        /// <summary>
        /// The rows the view has selected: their variables are the result (none selected: no result).
        /// </summary>
        public IEnumerable<VariableItemView> SelectedRows
        {
            set
            {
                var selected = value.Where(row => row.IsLeaf)
                    .Select(row => Tuple.Create(row.FullName, row.Guid, TypeOf(row.Type)))
                    .ToArray();
                Result = selected;
                HasResult = selected.Length > 0;
            }
        }

        static LibraryElementReference TypeOf(VariableDescriptor.AlvoTixVariableType type)
        {
            switch (type)
            {
                case VariableDescriptor.AlvoTixVariableType.Double: return LibraryElementReference.Create(ElementaryType.Lreal);
                case VariableDescriptor.AlvoTixVariableType.Bool: return LibraryElementReference.Create(ElementaryType.Bool);
                case VariableDescriptor.AlvoTixVariableType.Int64: return LibraryElementReference.Create(ElementaryType.Lint);
                case VariableDescriptor.AlvoTixVariableType.DateTime: return LibraryElementReference.Create(ElementaryType.Dt);
                default: return null;
            }
        }
    }
}
