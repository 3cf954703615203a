/*
 * Checks an HMI graphic template against limits read from the target device's hardware
 * capabilities. There are two limits: a maximum page count and a maximum number of gadgets on the
 * selected page. Each result is stored under a fixed key in the shared validation dictionary.
 * Capability changes, page collection changes and selected-page changes from the base class all
 * lead into UpdatePageCount and UpdateGadgetCount. To keep the gadget count live, it subscribes to
 * the selected page's gadget collection and to the children of template gadgets on it, and tears
 * these down when the selection changes or on Dispose. A limit of 0 removes the matching result
 * instead of reporting it.
 */
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public class GraphicalTemplateValidatorInstance : GraphicalTemplateValidatorInstanceBase
    {
        /// <summary>
        /// Cached limits, where 0 means no limit and clears the matching result. These are already
        /// 0 when the base constructor first calls OnCapabilitiesChanged, because field
        /// initializers run before the base constructor. Comparing against them lets a capability
        /// event that leaves a value unchanged skip recounting.
        /// </summary>
        int m_MaxGadgetsPerPage = 0;
        int m_MaxPages = 0;

        /// <summary>
        /// Handler on the selected page's top-level gadget collection.
        /// </summary>
        IDisposable m_SelectedPageSubscription = null;
        /// <summary>
        /// One Children handler per tracked template gadget on the selected page, so gadgets added
        /// inside templates also change the count. It is null until a graphic page is selected.
        /// </summary>
        Dictionary<GadgetTemplateView, IDisposable> m_TemplateSubscriptions = null;
        public GraphicalTemplateValidatorInstance(HmiGraphicTemplateEditorView editor, global::RALROVO.ApplicationModel.Infrastructure.Document.Item targetDevice, string capskey) : base(editor, targetDevice, capskey)
        {
        }
        protected override void OnCapabilitiesChanged(global::RALROVO.ApplicationModel.Infrastructure.Document.Item target)
        {
            var hwcaps = TerminalProperties.HwCapabilities.Get(target);
            // Keys are built from the caps key given to the constructor: a key of "x" reads
            // "x.pagecount" and "x.gadgetsperpage". 0 is passed as the fallback value.
            int maxPages = hwcaps.TryGetValue<int>(SH.Format("{0}.pagecount", m_CapsKey), 0);
            int maxGadgets = hwcaps.TryGetValue<int>(SH.Format("{0}.gadgetsperpage", m_CapsKey), 0);

            if (m_MaxPages != maxPages)
            {
                m_MaxPages = maxPages;
                UpdatePageCount();
            }
            if (m_MaxGadgetsPerPage != maxGadgets)
            {
                m_MaxGadgetsPerPage = maxGadgets;
                // The gadget limit applies only to the selected page, so only that page is
                // recounted.
                UpdateGadgetCount(m_SelectedPage as IGraphicEditorGraphicPageView);
            }
        }
        protected override void OnPagesCollectionChanged(global::System.Collections.Specialized.INotifyCollectionChanged arg1, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs arg2)
        {
            UpdatePageCount();
            // The page count is refreshed before the base class rebuilds its per-page IsSelected
            // handlers.
            base.OnPagesCollectionChanged(arg1, arg2);
        }
        private void UpdatePageCount()
        {
            var editor = m_ParentEditor;
            if (editor == null)
                return;
            var pages = editor.Pages;
            int pageCount = pages == null ? 0 : pages.Count();
            int maxPages = m_MaxPages;
            // With no limit, any earlier result is dropped so a stale error does not stay visible.
            if (maxPages == 0)
            {
                m_ValidationDictionary.Remove("Some.Namespace.PageCount");
                return;
            }
            ValidationResult.Levels level = ValidationResult.Levels.Success;
            // Reaching the limit still passes: 5 pages with a limit of 5 is Success, while 6 is
            // Error.
            if (pageCount > maxPages)
            {
                level = ValidationResult.Levels.Error;
            }
            RangeValidationResult result = RangeValidationResult.Create(level, GT._("Page Count"), 0, maxPages, pageCount);
            m_ValidationDictionary["Some.Namespace.PageCount"] = result;
        }
        private void UpdateGadgetCount(IGraphicEditorGraphicPageView page)
        {
            int maxGadgets = m_MaxGadgetsPerPage;
            // Without a graphic page or without a limit there is nothing to check, so the old
            // result is removed.
            if (page == null || maxGadgets == 0)
            {
                m_ValidationDictionary.Remove("Some.Namespace.GadgetCount");
                return;
            }
            // Background elements are not counted. For example, 12 gadgets of which 2 are
            // background gives a count of 10, which passes a limit of 10.
            int gadgetCount = page.AllGadgets.Count() - page.BackgroundElements.Count;
            ValidationResult validation;
            if (maxGadgets < gadgetCount)
            {
                validation = RangeValidationResult.Create(ValidationResult.Levels.Error, GT._("Gadget Count"), 0, maxGadgets, gadgetCount);
            }
            else
            {
                validation = RangeValidationResult.Create(ValidationResult.Levels.Success, GT._("Gadget Count"), 0, maxGadgets, gadgetCount);
            }
            m_ValidationDictionary["Some.Namespace.GadgetCount"] = validation;
        }
        #region Nested Gadgets Bounds Check
        protected override void OnSelectedPageChanged(IHmiPageView newPage, IHmiPageView previousPage)
        {
            // The previous page's handlers are released first so a deselected page stops
            // triggering recounts.
            if (m_SelectedPageSubscription != null)
            {
                m_SelectedPageSubscription.Dispose();
                m_SelectedPageSubscription = null;
            }
            if(m_TemplateSubscriptions != null)
            {
                foreach(var item in m_TemplateSubscriptions.Values)
                {
                    item.Dispose();
                }
                m_TemplateSubscriptions = null;
            }

            var page = newPage as IGraphicEditorGraphicPageView;
            // This runs even when the new page is null or not a graphic page, which removes the
            // gadget result.
            UpdateGadgetCount(page);
            if (page != null)
            {
                m_TemplateSubscriptions = new Dictionary<GadgetTemplateView, IDisposable>();
                // Only template gadgets present now get a Children handler here; templates added
                // later are hooked in OnPageGadgetsCollectionChanged.
                foreach (var item in page.AllGadgets.OfType<GadgetTemplateView>())
                    m_TemplateSubscriptions.Add(item, item.Children.AddCollectionChangedHandler(OnPageGadgetsCollectionChanged));

                m_SelectedPageSubscription = page.Gadgets.AddCollectionChangedHandler(OnPageGadgetsCollectionChanged);
            }
        }
        private void OnPageGadgetsCollectionChanged(global::System.Collections.Specialized.INotifyCollectionChanged arg1, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs arg2)
        {
            // Any change in the page's gadgets or in a tracked template's children recounts the
            // selected page.
            UpdateGadgetCount(m_SelectedPage as IGraphicEditorGraphicPageView);
            if(arg2.NewItems != null)
                if (arg2.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || arg2.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                    foreach (var item in arg2.NewItems)
                        if (item is GadgetTemplateView gtv)
                        {
                            // If a template is already tracked, its old handler is disposed before
                            // the new one replaces it, so one gadget never holds two handlers.
                            if (m_TemplateSubscriptions.TryGetValue(gtv, out var value))
                                value.Dispose();
                            m_TemplateSubscriptions[gtv] = gtv.Children.AddCollectionChangedHandler(OnPageGadgetsCollectionChanged);
                        }
            // Removed or replaced templates lose both their Children handler and their dictionary
            // entry.
            if(arg2.OldItems != null)
                if (arg2.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || arg2.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                    foreach (var item in arg2.OldItems)
                        if(item is GadgetTemplateView gtv && m_TemplateSubscriptions.TryGetValue(gtv, out var value))
                        {
                            value.Dispose();
                            m_TemplateSubscriptions.Remove(gtv);
                        }
        }
        #endregion

        public override void Dispose()
        {
            // This class's own handlers are released before base.Dispose drops the editor and the
            // base subscriptions.
            if(m_TemplateSubscriptions != null)
            {
                foreach (var item in m_TemplateSubscriptions.Values)
                {
                    item.Dispose();
                }
                m_TemplateSubscriptions = null;
            }

            if(m_SelectedPageSubscription != null)
            {
                m_SelectedPageSubscription.Dispose();
                m_SelectedPageSubscription = null;
            }

            base.Dispose();
        }
    }
}
