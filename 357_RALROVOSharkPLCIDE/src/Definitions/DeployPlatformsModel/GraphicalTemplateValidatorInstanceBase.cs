/*
 * Shared plumbing for template validators: it follows an HMI template editor, tracks which page is
 * selected, reacts to capability changes of one target device, and publishes results in an
 * observable string-keyed dictionary. The constructor reads capabilities once through Init and
 * then watches the editor's Pages property. Once pages exist, an IsSelected handler on each page
 * routes selection changes to SetSelectedPage. SetSelectedPage calls the derived
 * OnSelectedPageChanged only when the page actually differs. Derived classes fill the dictionary
 * from OnCapabilitiesChanged and OnSelectedPageChanged, and consumers read it through
 * ValidationResults or CreateResultsSubscription.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    #region Graphical Template Validator
    public abstract class GraphicalTemplateValidatorInstanceBase : IDisposable
    {
        protected global::RALROVO.ApplicationModel.Infrastructure.Document.Item m_TargetDevice;
        protected HmiGraphicTemplateEditorView m_ParentEditor;
        protected IHmiPageView m_SelectedPage;
        protected ObservableDictionary<string, ValidationResult> m_ValidationDictionary;
        protected string m_CapsKey;
        private IDisposable m_EditorSubscription;
        private IDisposable m_PagesSubscription;
        /// <summary>
        /// Combined disposable for the IsSelected handlers of all current pages, rebuilt on every
        /// pages collection change.
        /// </summary>
        private IDisposable m_PageSubscriptions;
        private IDisposable m_CapabilitiesSubscription;
        public GraphicalTemplateValidatorInstanceBase(HmiGraphicTemplateEditorView editor, global::RALROVO.ApplicationModel.Infrastructure.Document.Item targetDevice, string capskey)
        {
            m_TargetDevice = targetDevice;
            m_ParentEditor = editor;
            // The dictionary is created before Init because the derived OnCapabilitiesChanged,
            // called from Init, writes results into it.
            m_ValidationDictionary = new ObservableDictionary<string, ValidationResult>();
            m_CapsKey = capskey;
            // Init runs inside the base constructor, so derived overrides execute before the
            // derived constructor body does.
            Init();
            InitializeEditorSubscription(editor);
        }

        public IDictionary<string, ValidationResult> ValidationResults { get { return m_ValidationDictionary; } }

        public IDisposable CreateResultsSubscription(Action<string, ValidationResult> callback)
        {
            EventHandler<NotifyDictionaryChangedEventArgs<string, ValidationResult>> handler = (col, casted) =>
            {
                // A missing new value means the key was removed, so the callback receives null.
                if (!casted.NewValuePresent)
                    callback(casted.Key, (ValidationResult)null);
                else
                    callback(casted.Key, casted.NewValue.Value);
            };
            m_ValidationDictionary.ItemChanged += handler;
            // Disposing the returned object detaches the handler, which ends the callbacks.
            return new ActionDisposable(() => m_ValidationDictionary.ItemChanged -= handler);
        }
        /// <summary>
        /// Инициализирует объект, вызывает <see cref="OnCapabilitiesChanged"/>. Подписывается на <see cref="HwEvents.HWCapabilitiesChanged"/>.
        /// </summary>
        protected virtual void Init()
        {
            // The initial read puts the limits in place before any capability event arrives.
            OnCapabilitiesChanged(m_TargetDevice);
            m_CapabilitiesSubscription = HwEvents.HWCapabilitiesChanged.Subscribe(
                OnCapabilitiesChanged,
                ThreadOption.UIThread,
                items => items == m_TargetDevice);
        }
        protected abstract void OnCapabilitiesChanged(global::RALROVO.ApplicationModel.Infrastructure.Document.Item target);
        #region Nested Gadgets Bounds Check
        protected virtual void OnPagesCollectionChanged(global::System.Collections.Specialized.INotifyCollectionChanged arg1, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs arg2)
        {
            // Old page handlers are dropped first, so pages removed from the editor stop reporting
            // selection.
            DisposeHelpers.Cleanup(ref m_PageSubscriptions);
            var editor = m_ParentEditor;
            if (editor == null)
                return;
            var pages = editor.Pages;
            if (pages == null)
                return;
            m_PageSubscriptions = pages.Select(p => Install(p)).Where(i => i != null).ToDisposable();
        }
        protected virtual IDisposable Install(IHmiPageView p)
        {
            return p.AddPropertyChangedHandler(UpdateActivePage, nameof(IHmiPageView.IsSelected));
        }
        protected void UpdateActivePage(IHmiPageView page)
        {
            IHmiPageView selectedPage;
            // If the page that raised the event is now selected, it wins. If it was deselected,
            // the editor is searched for whichever page is selected, which may be none.
            if (page != null && page.IsSelected)
                selectedPage = page;
            else selectedPage = GetSelectedPageInEditor();
            SetSelectedPage(selectedPage);
        }
        protected IHmiPageView GetSelectedPageInEditor()
        {
            var editor = m_ParentEditor;
            if (editor != null)
            {
                var pages = editor.Pages;
                if (pages != null)
                    return pages.FirstOrDefault(p => p.IsSelected);
            }
            return null;
        }
        protected abstract void OnSelectedPageChanged(IHmiPageView newPage, IHmiPageView previousPage);
        protected void SetSelectedPage(IHmiPageView page)
        {
            var oldPage = m_SelectedPage;
            // Reference comparison keeps repeated notifications for the same page from re-running
            // the derived handler.
            if (oldPage == page) return;
            m_SelectedPage = page;
            OnSelectedPageChanged(page, oldPage);
        }
        #endregion

        private void InitializeEditorSubscription(HmiGraphicTemplateEditorView editor)
        {
            m_EditorSubscription = editor.AddPropertyChangedHandler(TryInitializePageSubscriptions, "Pages");
        }
        private void TryInitializePageSubscriptions(HmiGraphicTemplateEditorView editor)
        {
            if (editor.Pages == null)
                return;
            m_PagesSubscription = editor.Pages.AddCollectionChangedHandler(OnPagesCollectionChanged);
            // A synthetic Reset runs the pages handler once for the pages already present; then
            // the current selection is pushed through.
            OnPagesCollectionChanged(editor.Pages, new global::System.Collections.Specialized.NotifyCollectionChangedEventArgs(global::System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            UpdateActivePage(GetSelectedPageInEditor());
        }

        public virtual void Dispose()
        {
            DisposeHelpers.Cleanup(ref m_CapabilitiesSubscription);
            DisposeHelpers.Cleanup(ref m_EditorSubscription, ref m_PagesSubscription, ref m_PageSubscriptions);
            // Nulling the editor makes later page callbacks return early.
            m_ParentEditor = null;
        }
    }
    #endregion
}
