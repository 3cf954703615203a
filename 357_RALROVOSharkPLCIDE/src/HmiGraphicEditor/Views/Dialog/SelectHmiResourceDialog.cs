/*
 * Holds the selection logic of a dialog that lets the user pick HMI resource items from a tree.
 * CreateDialog builds a SelectHmiResourceDialogTreeView from the root references, the previous
 * item and the accepted item kinds, then wraps it in the dialog. Tree selection events add or
 * remove views in SelectedViews, and each of them, like a SelectedModel change, reruns
 * UpdateResult. UpdateResult filters the views' elements, refills one reused
 * SelectHmiResourceResult and sets HasResult and Result. SelectHmiResourceResult is an IList<Item>
 * that forwards every call to an inner List<Item>.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.SelectVariableDialog;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog
{
    /// <summary>
    /// List of selected Resource Items
    /// </summary>
    public class SelectHmiResourceResult : IList<Item>
    {
        /// <summary>
        /// Created once and never replaced, so the dialog can clear and refill the same instance in
        /// place.
        /// </summary>
        private List<Item> m_Results;

        public SelectHmiResourceResult()
        {
            m_Results = new List<Item>();
        }

        public Item this[int index]
        {
            get { return m_Results[index]; }
            set { m_Results[index] = value; }
        }

        public int Count
        {
            get { return m_Results.Count; }
        }

        /// <summary>
        /// Always false, so callers may add to and remove from the result.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(Item item)
        {
            m_Results.Add(item);
        }

        public void Clear()
        {
            m_Results.Clear();
        }

        public bool Contains(Item item)
        {
            return m_Results.Contains(item);
        }

        public void CopyTo(Item[] array, int arrayIndex)
        {
            m_Results.CopyTo(array, arrayIndex);
        }

        public IEnumerator<Item> GetEnumerator()
        {
            return m_Results.GetEnumerator();
        }

        public int IndexOf(Item item)
        {
            return m_Results.IndexOf(item);
        }

        public void Insert(int index, Item item)
        {
            m_Results.Insert(index, item);
        }

        public bool Remove(Item item)
        {
            return m_Results.Remove(item);
        }

        public void RemoveAt(int index)
        {
            m_Results.RemoveAt(index);
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Results.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// The logic part of a dialog that selects a ResourceItem inside of a solution.
    /// </summary>
    public class SelectHmiResourceDialog : DialogLogicBase<SelectHmiResourceResult>
    {
        #region Private fields

        /// <summary>
        /// Static, so the last pick is shared by every dialog instance and preselects the tree when
        /// CreateDialog receives a null previous item.
        /// </summary>
        private static ItemReference m_LastItem = null;
        /// <summary>
        /// Checked views in the order their selection events arrived; this order decides which item
        /// wins in single selection mode.
        /// </summary>
        protected List<HmiResourceItemView> SelectedViews;
        /// <summary>
        /// Set while UpdateResult runs, so a nested call made during its property notifications
        /// returns at once instead of clearing the list being filled.
        /// </summary>
        private volatile bool m_SkipUpdateResult;
        /// <summary>
        /// Accepted item kinds; null skips the kind filter in UpdateResult.
        /// </summary>
        private string[] m_ValidItems = null;
        /// <summary>
        /// The same instance is handed out as Result every time, so later updates change a
        /// previously returned result as well.
        /// </summary>
        private SelectHmiResourceResult m_Result;
        private string m_HintMessage;
        #endregion

        #region Private properties

        private DataGridSelectionMode m_SelectionMode;

        #endregion

        #region Public properties

        public HmiResourceItemView SelectedView
        {
            get { return ResourceTree.SelectedItem; }
        }

        public ItemReference SelectedModel
        {
            get
            {
                var v = SelectedView;
                return v != null ? v.WrappedItem : null;
            }
        }

        /// <summary>
        /// Hierarchie, in der der Benutzer auswählen können soll.
        /// </summary>
        public SelectHmiResourceDialogTreeView ResourceTree { get; private set; }

        public IEnumerable<object> AllowedTypes { get; private set; }

        /// <summary>
        /// Diese Propertey liefert Informationen zum Auswählen eines passenden Eintrags.
        /// Diese Information ist kontextabhängig(derzeit wird keine Form der Benutzerführung unterstützt)
        /// </summary>
        public string HintMessage
        {
            get { return m_HintMessage; }
            set { DoPropertyChange(ref m_HintMessage, "HintMessage", value); }
        }

        private string m_ErrorMessage;
        /// <summary>
        /// Gets or sets the current error message. If this property is not null, an error message  will be displayed in the dialog.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, "ErrorMessage", value);
                // Makes WPF re-query command CanExecute states, so commands bound to the dialog
                // react to the new error state.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        #region Constructor

        private SelectHmiResourceDialog(SelectHmiResourceDialogTreeView variableTree, DataGridSelectionMode selectionMode, string[] validItems)
        {
            // Thrown before any subscription is made, so a failed construction leaves the tree
            // untouched.
            if (variableTree == null) throw new ArgumentNullException();

            m_ValidItems = validItems;

            m_Result = new SelectHmiResourceResult();
            this.ResourceTree = variableTree;
            // Both subscriptions are undone in OnDisposing.
            this.ResourceTree.PropertyChanged += ResourceTree_PropertyChanged;
            this.ResourceTree.OnChildrenSelectionChanged += ResourceTree_OnChildrenSelectionChanged;
            this.m_SelectionMode = selectionMode;

            SelectedViews = new List<HmiResourceItemView>();

            // The dialog exposes the tree's commands as its own command list.
            CommandList.AddRange(variableTree.CommandList);
            // Computes the initial result; SelectedViews is still empty, so HasResult starts out
            // false.
            UpdateResult();
        }

        private void ResourceTree_OnChildrenSelectionChanged(object sender, ChildrenSelectionEventArgs e)
        {

            // A selection or deselection updates the list, and the result is then rebuilt from
            // scratch.
            if (e.IsSelected)
            {
                SelectedViews.Add(sender as HmiResourceItemView);
            }
            else
            {
                SelectedViews.Remove(sender as HmiResourceItemView);
            }
            UpdateResult();
        }


        void ResourceTree_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the tree's SelectedItem change as changes of both dependent properties.
            // Raising SelectedModel reaches the override below, which rebuilds the result.
            if (e.PropertyName == "SelectedItem")
            {
                OnPropertyChanged("SelectedModel");
                OnPropertyChanged("SelectedView");
            }
        }

        /// <summary>
        /// validItems is a params array: calling with no kinds yields an empty array rather than
        /// null, so the kind filter in UpdateResult still runs.
        /// </summary>
        public static SelectHmiResourceDialog CreateDialog(IEnumerable<ItemReference> rootVariables, ItemReference oldVariable, DataGridSelectionMode selectionMode, params string[] validItems)
        {
            oldVariable = oldVariable ?? m_LastItem;
            return new SelectHmiResourceDialog(new SelectHmiResourceDialogTreeView(rootVariables, oldVariable, selectionMode, validItems), selectionMode, validItems);
        }

        #endregion

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "SelectedModel")
            {
                UpdateResult();
            }
        }



        /// <summary>
        /// Rebuilds the result from SelectedViews. Example: in Single mode with views for items A
        /// and B, where B is not an accepted kind, B is filtered out and Result holds only A. If no
        /// valid item remains, HasResult becomes false and Result is not reassigned, although the
        /// shared list has already been cleared.
        /// </summary>
        private void UpdateResult()
        {
            if (m_SkipUpdateResult) return;
            m_SkipUpdateResult = true;

            try
            {
                HintMessage = null;
                ErrorMessage = null;

                m_Result.Clear();

                // Elements that are not Items are dropped here, before the kind filter runs.
                var tmp = SelectedViews.Select(view => view.Element).OfType<Item>().ToList();

                if (m_ValidItems != null)
                {
                    // The matches are copied with ToList first, so tmp is not modified while the
                    // Where query over it is still being enumerated.
                    tmp.RemoveRange(tmp.Where(item => !item.IsAnyItemOf(m_ValidItems)).ToList());
                }

                if (tmp.Count > 0)
                {
                    if (m_SelectionMode == DataGridSelectionMode.Single)
                    {
                        // Single mode keeps only the earliest selected valid item.
                        m_Result.Add(tmp.FirstOrDefault());
                    }
                    else
                    {
                        m_Result.AddRange(tmp);
                    }

                    // Only the first item is remembered, even in multiple selection mode.
                    m_LastItem = tmp.Select(i => i.GetRef()).FirstOrDefault();

                    HasResult = true;
                }
                else
                {
                    HasResult = false;
                }

                if (HasResult)
                    Result = m_Result;
            }
            finally
            {
                // Reset in finally, so an exception cannot leave the guard set and block every
                // later update.
                m_SkipUpdateResult = false;
            }
        }

        #region Overrides of DialogLogicBase

        /// <summary>
        /// Detaches both handlers before disposing the tree, so the tree keeps no reference back to
        /// this dialog. ResourceTree is null afterwards, which means SelectedView must not be read
        /// after disposal.
        /// </summary>
        protected override void OnDisposing()
        {
            base.OnDisposing();

            if (this.ResourceTree != null)
            {
                this.ResourceTree.OnChildrenSelectionChanged -= ResourceTree_OnChildrenSelectionChanged;
                this.ResourceTree.PropertyChanged -= ResourceTree_PropertyChanged;
                this.ResourceTree.Dispose();
                this.ResourceTree = null;
            }
        }

        #endregion
    }
}
