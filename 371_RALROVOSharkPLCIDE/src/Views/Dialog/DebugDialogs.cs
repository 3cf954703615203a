using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    // The dialogs' logic the debug engine's commands show (371; 312's and 424's commissioning choose
    // their controllers with SelectControllersDialog too), written from those callers. Their WPF views never
    // came and are not written: WPF does not run here.

    /// <summary>
    /// What to do with the retrieved variables; the project status tells the user how the controller's
    /// project stands to the local one. The view's buttons set the result.
    /// </summary>
    public class RetrieveVariablesDialog : DialogLogicBase<RetrieveVariablesDialogAction>
    {
        public RemoteProjectStatus RemoteProjectStatus { get; }

        public RetrieveVariablesDialog(RemoteProjectStatus remoteProjectStatus)
        {
            RemoteProjectStatus = remoteProjectStatus;
        }

        public void SetResult(RetrieveVariablesDialogAction action)
        {
            Result = action;
            HasResult = true;
        }
    }

    /// <summary>
    /// The controllers the debug (or commissioning) takes part in: every item's IncludeInDebug, any choice a result.
    /// </summary>
    public class SelectControllersDialog : DialogLogicBase<SelectControllersResult>
    {
        public SelectControllersDialog(SelectControllersResult init)
        {
            Result = init;
            HasResult = true;
        }

        public IEnumerable<SelectControllersResultItem> DeployItems => Result.DeployItems;
    }

    public class SelectControllersResult
    {
        public IEnumerable<SelectControllersResultItem> DeployItems;
    }

    public class SelectControllersResultItem : PropertyChangedNotifierBase
    {
        private bool m_IncludeInDebug;

        public Item Controller { get; }

        public bool IncludeInDebug { get { return m_IncludeInDebug; } set { DoPropertyChange(ref m_IncludeInDebug, nameof(IncludeInDebug), value); } }

        public SelectControllersResultItem(Item controller, bool includeInDebug)
        {
            Controller = controller;
            m_IncludeInDebug = includeInDebug;
        }
    }

    /// <summary>
    /// A controller and its variables collection to save variable values into: an existing collection of the
    /// controller, or (where allowed) a new one of the given name.
    /// </summary>
    public class SelectControllerAndVarsResult
    {
        public Item Controller;
        public Item Collection;
        public bool CreateNewCollection;
        public string NewCollectionName;
    }

    public class SelectControllerAndVarsCollection : DialogLogicBase<SelectControllerAndVarsResult>
    {
        private Item m_Controller;
        private Item m_Collection;
        private bool m_CreateNewCollection;
        private string m_NewCollectionName;

        public bool CreateNewAllowed { get; }

        /// <summary>The controllers offered: the given selector's, else every controller of the solution.</summary>
        public SelectorView<Item> ControllerSelector { get; }

        public IEnumerable<Item> Collections => m_Controller == null ? Enumerable.Empty<Item>() : m_Controller.Descendants().OfType<Item>().WhereIsItem("savedvarscollection");

        public Item Controller { get { return m_Controller; } set { DoPropertyChange(ref m_Controller, nameof(Controller), value); RaisePropertyChanged(nameof(Collections)); UpdateResult(); } }
        public Item Collection { get { return m_Collection; } set { DoPropertyChange(ref m_Collection, nameof(Collection), value); UpdateResult(); } }
        public bool CreateNewCollection { get { return m_CreateNewCollection; } set { DoPropertyChange(ref m_CreateNewCollection, nameof(CreateNewCollection), value && CreateNewAllowed); UpdateResult(); } }
        public string NewCollectionName { get { return m_NewCollectionName; } set { DoPropertyChange(ref m_NewCollectionName, nameof(NewCollectionName), value); UpdateResult(); } }

        private readonly bool m_EmptySelectError;

        private SelectControllerAndVarsCollection(bool createNewAllowed, SelectorView<Item> controllerSelector, bool emptySelectError)
        {
            CreateNewAllowed = createNewAllowed;
            m_EmptySelectError = emptySelectError;
            ControllerSelector = controllerSelector ?? new SelectorView<Item> { ItemsSource = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>().ToArray() };
            Controller = ControllerSelector.ItemsSource.FirstOrDefault();
        }

        /// <summary>
        /// emptySelectError: a result needs a controller and a collection (else the dialog may close with none).
        /// </summary>
        public static SelectControllerAndVarsCollection Create(bool createNewAllowed = true, SelectorView<Item> controllerSelector = null, bool emptySelectError = false)
        {
            return new SelectControllerAndVarsCollection(createNewAllowed, controllerSelector, emptySelectError);
        }

        private void UpdateResult()
        {
            Result = new SelectControllerAndVarsResult { Controller = Controller, Collection = Collection, CreateNewCollection = CreateNewCollection, NewCollectionName = NewCollectionName };
            HasResult = !m_EmptySelectError || Controller != null && (CreateNewCollection ? !string.IsNullOrEmpty(NewCollectionName) : Collection != null);
        }
    }

    /// <summary>
    /// The controller whose variables are switched, and whether manual mode is set or cleared.
    /// </summary>
    public class SetVariableManualMode : DialogLogicBase<Item>
    {
        private bool m_ManualMode = true;

        public IEnumerable<Item> Controllers { get; }

        public bool ManualMode { get { return m_ManualMode; } set { DoPropertyChange(ref m_ManualMode, nameof(ManualMode), value); } }

        public Item Controller { get { return Result; } set { Result = value; HasResult = value != null; } }

        private SetVariableManualMode()
        {
            Controllers = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>().ToArray();
            Controller = Controllers.FirstOrDefault();
        }

        public static SetVariableManualMode Create()
        {
            return new SetVariableManualMode();
        }
    }
}
