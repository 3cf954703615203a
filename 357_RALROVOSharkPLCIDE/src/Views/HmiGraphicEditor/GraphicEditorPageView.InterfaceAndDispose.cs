/*
 * Implements the page-view interfaces for one HMI graphic page and tears the page down on
 * disposal. Gadgets are walked with background elements first, then regular gadgets, each in
 * ZIndex order, and the children of templates and popups are flattened in directly after their
 * parent. Deletion, counting, the variable and resource queries, and adding styles all work over
 * these flattened or selected gadget sets. Dispose detaches the selection context and the lookup,
 * disposes the gadgets group by group from the top level down, and releases the collection
 * subscriptions last.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources;
using RALROVO.SharkPLC.IDE.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public partial class GraphicEditorPageView : ModelViewModel<GraphicEditorPage>,
        IGraphicEditorPageView,
        IGraphicEditorGraphicPageView
    {
        public void SelectAllGadgets(bool select = true)
        {
            // The filter runs once into a list, so the loop walks a fixed set while IsSelected
            // changes on its items.
            foreach (var o in Gadgets.OfType<IGraphicGadgetView>().Where(g => (g.IsSelected != select)).ToList())
            {
                o.IsSelected = select;
            }
            // After the flags are set, the object-list provider, if present, drops every item of
            // Gadgets from its own selection.
            RemoveExtraGadgetsFromSelection();
        }

        public void RemoveExtraGadgetsFromSelection()
        {
            // Does nothing when there is no object-list provider.
            m_ObjectListProvider?.DeselectItems(Gadgets.ToList());
        }

        private void OnParentInfoChanged(IParentInfo<object> parInfo)
        {
            // Only a template editor parent triggers OnAddedToParent, and any other parent is
            // ignored.
            if (parInfo.Parent is HmiGraphicTemplateEditorView view)
            {
                OnAddedToParent(view);
            }
        }

        bool IGraphicEditorPageView.IsEmpty => base.WrappedItem.IsEmpty;
        GraphicEditorPageBase IGraphicEditorPageView.WrappedItem => base.WrappedItem;
        int IGraphicEditorPageView.GetGadgetCount()
        {
            // Counts through GetAllGadgets, so nested children are included; one template with two
            // children plus one plain gadget gives 4.
            return GetAllGadgets().Count();
        }

        PageReferenceBase IGraphicEditorPageView.CreatePageReference()
        {
            return new PageReference
            {
                Id = WrappedItem.GetId(),
                Title = Title,
                UserGroup = UserGroup
            };
        }

        bool IGraphicEditorPageView.CanDelete()
        {
            // A delete needs at least one selected gadget and the default editing mode to be
            // current.
            if (!SelectedGadgets.Any())
                return false;
            return EditingModes.Default.IsCurrent();
        }

        void IGraphicEditorPageView.Delete()
        {
            DeleteSelectedGadgets();
        }

        bool IGraphicEditorPageView.CanDeletePage()
        {
            // Returns true when there is no editor or when the editor is not locked.
            return Editor?.IsLocked != true;
        }

        void IGraphicEditorPageView.DeletePage()
        {
            // The editor is read once, so the null check and RemovePage use the same instance.
            var editor = Editor;
            if (editor == null)
                return;

            editor.RemovePage(this);
        }

        void IGraphicEditorPageView.ExportStarted()
        {
        }

        async void IGraphicEditorGraphicPageView.AddToStylesFromSelection()
        {
            // Uses the object list's flat view when a provider exists, unwrapping each selected
            // list item to its gadget view and then to its model; otherwise it falls back to
            // SelectedGadgets.
            var selectedItems = m_ObjectListProvider != null ?
                m_ObjectListProvider.FlatView.OfType<GadgetObjectListItemView>().Where(v => v.IsSelected).Select(v => v.WrappedItem).OfType<IGraphicGadgetView>().Select(v => v.WrappedItem) :
                SelectedGadgets.Select(v => v.WrappedItem);

            // The dialog receives the gadget styles stored on the parent item, and its awaited
            // result goes to AddGadgetsToStyleHandleResult.
            AddGadgetsToStyleHandleResult(await AddGadgetsToStyleShowDialog(selectedItems, HmiGraphicTemplateItemProperties.GadgetStylesProperty.Get(WrappedItem.ParentItem)));
        }


        public IEnumerable<ILinkedVariables> GetVariableHolders()
        {
            // The result is materialized, so callers get a fixed list rather than a lazy walk.
            return GetAllGadgets().OfType<ILinkedVariables>().ToList();
        }

        public IEnumerable<IRelatedFiles> GetResourceHolders()
        {
            return GetAllGadgets().OfType<IRelatedFiles>().ToList();
        }

        /// <summary>
        /// Example: background B (ZIndex 0) and gadget T (ZIndex 1, a template with children c1 and
        /// c2) yield B, T, c1, c2.
        /// </summary>
        private IEnumerable<IGraphicGadgetView> GetAllGadgets()
        {
            foreach (var e in m_BackgroundElements.OrderBy(g => g.ZIndex))
            {
                yield return e;
                foreach (var extra in GetExtraGadgets(e))
                    yield return extra;
            }
            foreach (var e in m_Gadgets.OrderBy(g => g.ZIndex))
            {
                yield return e;
                foreach (var extra in GetExtraGadgets(e))
                    yield return extra;
            }
        }

        public static IEnumerable<IGraphicGadgetView> GetCopyableFlatViews(IEnumerable<IGraphicGadgetView> views, Guid parentGroup = default)
        {
            // Only views whose ParentGroupId matches the current group are yielded; the default
            // empty Guid selects top-level views.
            foreach (var view in views.OrderBy(view => view.ZIndex))
                if (view.ParentGroupId == parentGroup)
                {
                    yield return view;
                    // A group's children are recursed with the group's Id as parent, but only when
                    // the group allows copying them.
                    if (view is IGroupingGraphicGadgetView gv && gv.CanCopyChildren)
                        foreach (var item in GetCopyableFlatViews(gv.Children, gv.Id))
                            yield return item;
                }
        }

        /// <summary>
        /// Template and popup children are returned depth-first in ZIndex order; any other gadget
        /// yields nothing.
        /// </summary>
        public static IEnumerable<IGraphicGadgetView> GetExtraGadgets(IGraphicGadgetView gadget)
        {
            if (gadget is GadgetTemplateView template)
            {
                foreach (var c in template.Children.OrderBy(g => g.ZIndex))
                {
                    yield return c;
                    foreach (var extra in GetExtraGadgets(c))
                        yield return extra;
                }
            }
            else if (gadget is PopupGadgetView popup)
            {
                foreach (var c in popup.Children.OrderBy(g => g.ZIndex))
                {
                    yield return c;
                    foreach (var extra in GetExtraGadgets(c))
                        yield return extra;
                }
            }
        }

        public void Dispose()
        {
            HmiGraphicEditorPropertyGridRules.GraphicEditorPageSelectionContext.Detach(base.WrappedItem, this);

            m_ParentInfoSubscription?.Dispose();
            m_ParentInfoSubscription = null;

            m_LookupSubscription?.Dispose();
            m_LookupSubscription = null;
            if (m_Lookup != null)
            {
                if (ParentInfo.Parent is HmiGraphicTemplateEditorView graphicView)
                    GlobalContext.LookupManager.GetLookup(graphicView, true).RemoveChild(m_Lookup);
            }
            m_Lookup = null;
            // Maps each parent group Id to its member gadgets.
            var hierarchy = Gadgets.OfType<IGraphicGadgetView>().GroupBy(g => g.ParentGroupId).ToDictionary(g => g.Key, g => g.ToList());

            // Breadth-first walk starting at the top level; each group's Id is queued, so its
            // members are disposed after the group itself.
            var queue = new System.Collections.Generic.List<Guid> { Guid.Empty };
            while (queue.Count > 0)
            {
                // The queue is copied because it is modified inside the loop.
                foreach (Guid q in queue.ToList())
                {
                    queue.Remove(q);
                    if (hierarchy.TryGetValue(q, out List<IGraphicGadgetView> hq))
                    {
                        // Removing the key keeps a group from being processed twice.
                        hierarchy.Remove(q);
                        foreach (var g in hq)
                        {
                            if (g is IGroupingGraphicGadgetView gr)
                                queue.Add(gr.Id);

                            g.Dispose();
                            Gadgets.Remove(g);
                        }
                    }
                }
            }
            // Disposes gadgets that the group walk never reached from the top level.
            foreach (var g in Gadgets.OfType<IGraphicGadgetView>().ToList())
            {
                g.Dispose();
                Gadgets.Remove(g);
            }
            foreach (var g in BackgroundElements.OfType<IGraphicGadgetView>().ToList())
            {
                g.Dispose();
                Gadgets.Remove(g);
            }

            // The collection and parent-item subscriptions are released only after all gadgets are
            // disposed.
            m_GadgetCollectionSubscription?.Dispose();
            m_ParentItemSubscription?.Dispose();
            m_ParentItemSubscription = m_GadgetCollectionSubscription = null;
            m_Part_BackgroundImage = null;
        }

        /// <summary>
        /// Compares by ZIndex and treats a null view as ZIndex 0.
        /// </summary>
        private static IComparer<IGraphicGadgetView> m_ZIndexComparer =
            Comparer<IGraphicGadgetView>.Create((x, y) => (x?.ZIndex ?? 0).CompareTo(y?.ZIndex ?? 0));
    }
}
