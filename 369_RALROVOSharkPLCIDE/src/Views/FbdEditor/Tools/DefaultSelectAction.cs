/*
 * Runs the diagram's standard selection inside two scopes: an activity context keyed by the
 * selectable-adapter token, and a lookup transaction on the global lookup. If the context cannot
 * be created, the selection request is dropped.
 */
namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    using System.Collections.Generic;
    using System.Windows;
    using RALROVO.Diagrams.Wpf;
    using RALROVO.Diagrams.Wpf.ActionsBase;
    using RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation;
    using static RALROVO.Diagrams.Wpf.Selection;
    using RALROVO.Diagrams.Graphs.Wpf;
    using RALROVO.Diagrams.Wpf.Commands;
    using RALROVO.Diagrams.Wpf.Event;
    using RALROVO.Diagrams.Wpf.HandlesBase;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Security.Infrastructure;
    using RALROVO.ApplicationModel.Services;
    using RALROVO.ApplicationModel.Transactions;
    using RALROVO.ApplicationModel.ViewModel;
    using RALROVO.ApplicationModel.ViewModel.Infrastructure;
    using RALROVO.ApplicationModel.ViewModel.Collections;
    using RALROVO.Controls.Wpf.Infrastructure.Events;
    using RALROVO.Controls.Wpf.Infrastructure.Utility;
    using RALROVO.Controls.Wpf.PagedDocuments;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Win32;
    using RALROVO.Core;
    using RALROVO.Core.Nt;
    using RALROVO.Core.Text;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.Compiler;
    using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
    using RALROVO.SharkPLC.IDE.Views.PouEditor;
    using RALROVO.SharkPLC.IDE.Views.Modal;
    using RALROVO.SharkPLC.IDE.Definitions.Solution;
    using RALROVO.SharkPLC.IDE.Services.DebugEngine;
    using RALROVO.SharkPLC.IDE.Services.SolutionManagement;
    using RALROVO.SharkPLC.IDE.Services.PouEditor;
    using RALROVO.SharkPLC.IDE.Services.Refactor;
    using RALROVO.SharkPLC.IDE.Services.Output;
    using RALROVO.SharkPLC.IDE.Views.FbdEditor.Dialogs;
    using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;
    using SharkPLC.IDE.Views.SharkEntity;
    using SharkPLC.IDE.Models;
    using FbdEditorProperties = RALROVO.SharkPLC.IDE.Views.FbdEditor.FbdEditorProperties;

    public class DefaultSelectAction : SelectAction
    {
        public override void DoSelect(DependencyObject o, List<DependencyObject> elems, SelectedSetOperationKind selKind, SelectType selType)
        {
            KeyedSingletonActivityContext selectableContext;
            // When TryCreate fails, nothing is selected or cleared and no error is raised, so the
            // diagram keeps its previous selection.
            if (!KeyedSingletonActivityContext.TryCreate(ViewToViewModelAdapters.SelectableAdapterApplicationToken, out selectableContext))
            {
                return;
            }

            // The nested usings dispose in reverse order: the activity context is disposed first,
            // then the lookup transaction. The context is created before the transaction opens,
            // but it is disposed inside the transaction's scope.
            using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
            using (selectableContext)
            {
                // All four arguments go to the base selection unchanged; this override adds only
                // the surrounding scopes, so any selection logic belongs in the base class.
                base.DoSelect(o, elems, selKind, selType);
            }
        }
    }
}
