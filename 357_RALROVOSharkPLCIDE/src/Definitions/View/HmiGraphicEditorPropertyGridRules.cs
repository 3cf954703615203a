/*
 * Decides whether property-grid entries for HMI gadgets and pages may be edited. Two static
 * registries map a gadget or page model to the view currently showing it. Views call Attach and
 * Detach, and TryGetEditor walks from the stored view to its enclosing
 * HmiGraphicTemplateEditorView. The rule generators look up the property's target this way, and
 * when that editor reports no editing support they return rules whose writeability predicate is
 * always false; otherwise they return empty rules. Each registry is a ConditionalWeakTable guarded
 * by its own lock.
 */
using RALROVO.ApplicationModel;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class HmiGraphicEditorPropertyGridRules
    {
        /// <summary>
        /// Tracks relation between gadget editor model and its view so that we can check if an editor for model is acutally selected
        /// </summary>
        public static class GadgetEditorSelectionContext
        {
            /// <summary>
            /// Keys are held weakly, so a mapping does not keep a gadget model alive; entries are
            /// keyed by the view's WrappedItem.
            /// </summary>
            readonly static ConditionalWeakTable<GadgetBase, GadgetBaseView> s_Attachments = new ConditionalWeakTable<GadgetBase, GadgetBaseView>();
            readonly static object s_Gate = new object();

            public static void Attach(GadgetBaseView view)
            {
                lock (s_Gate)
                {
                    // ConditionalWeakTable.Add throws on an existing key, so the old entry is
                    // removed first and a newer view replaces the older one for the same model.
                    s_Attachments.Remove(view.WrappedItem);
                    s_Attachments.Add(view.WrappedItem, view);
                }
            }

            public static void Detach(GadgetBaseView view)
            {
                lock (s_Gate)
                {
                    GadgetBaseView auxView;
                    // The entry is removed only when it still points to this same view instance,
                    // so an old view detaching after a new one attached leaves the newer mapping
                    // intact.
                    if (s_Attachments.TryGetValue(view.WrappedItem, out auxView))
                    {
                        if (auxView == view)
                        {
                            s_Attachments.Remove(view.WrappedItem);
                        }
                    }
                }
            }

            public static bool TryGetEditor(GadgetBase model, out HmiGraphicTemplateEditorView editor)
            {
                editor = null;
                lock (s_Gate)
                {
                    GadgetBaseView gadgetView;
                    if (!s_Attachments.TryGetValue(model, out gadgetView))
                    {
                        return false;
                    }

                    // GetPredecessor can yield null when the view is not inside a template editor,
                    // in which case the method returns false.
                    editor = gadgetView.GetPredecessor<HmiGraphicTemplateEditorView>();
                }
                return editor != null;
            }
        }

        /// <summary>
        /// Tracks relation between page model and its view so that we can check if an editor for model is acutally selected
        /// </summary>
        public static class GraphicEditorPageSelectionContext
        {
            readonly static ConditionalWeakTable<GraphicEditorPageImpl, IHmiPageView> s_Attachments = new ConditionalWeakTable<GraphicEditorPageImpl, IHmiPageView>();
            readonly static object s_Gate = new object();

            public static void Attach(GraphicEditorPageImpl model, IHmiPageView view)
            {
                lock (s_Gate)
                {
                    // Removing before adding lets a re-attach replace the view for the same page
                    // model instead of throwing on the duplicate key.
                    s_Attachments.Remove(model);
                    s_Attachments.Add(model, view);
                }
            }

            public static void Detach(GraphicEditorPageImpl model, IHmiPageView view)
            {
                lock (s_Gate)
                {
                    IHmiPageView auxView;
                    // Same-instance check as for gadgets: a stale view cannot remove a newer page
                    // mapping.
                    if (s_Attachments.TryGetValue(model, out auxView))
                    {
                        if (auxView == view)
                        {
                            s_Attachments.Remove(model);
                        }
                    }
                }
            }

            public static bool TryGetEditor(GraphicEditorPageImpl model, out HmiGraphicTemplateEditorView editor)
            {
                editor = null;
                lock (s_Gate)
                {
                    IHmiPageView pageView;
                    if (!s_Attachments.TryGetValue(model, out pageView))
                    {
                        return false;
                    }

                    // The stored view may itself be null, hence the null-conditional call.
                    editor = pageView?.GetPredecessor<HmiGraphicTemplateEditorView>();
                }

                return editor != null;
            }
        }

        sealed class GadgetEditabilityRule : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // A gadget with no attached view, or with a view outside an editor, gets empty
                // rules; only a located editor without editing support makes its properties
                // read-only.
                if (target is GadgetBase gadget &&
                    GadgetEditorSelectionContext.TryGetEditor(gadget, out HmiGraphicTemplateEditorView editor))
                {
                    if (!editor.SupportsEditing)
                    {
                        return new SimplePropertyGridRules<T>
                        {
                            WriteabilityPredicate = _ => false
                        };
                    }
                }

                return EmptyRules<T>();
            }
        }

        sealed class PageEditabilityRule : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The target is matched against GraphicEditorPageImpl, the type the page registry
                // is keyed by, although the rule is registered for the page definitions below.
                if (target is GraphicEditorPageImpl graphicEditorPageImpl &&
                    GraphicEditorPageSelectionContext.TryGetEditor(graphicEditorPageImpl, out HmiGraphicTemplateEditorView editor))
                {
                    if (!editor.SupportsEditing)
                    {
                        return new SimplePropertyGridRules<T>
                        {
                            WriteabilityPredicate = _ => false
                        };
                    }
                }

                return EmptyRules<T>();
            }

            #region SimplePropertyGridContracts
            /// <summary>
            /// Registers the page rule for both normal and mirrored graphic editor pages.
            /// </summary>
            [ItemDefinition]
            [Definition(typeof(GraphicEditorPage))]
            [Definition(typeof(MirroredGraphicEditorPage))]
            readonly static SimplePropertyGridPart s_PageEditabilityContextRule = new PageEditabilityRule();
            #endregion
        }

        #region SimplePropertyGridContracts
        /// <summary>
        /// Registers the gadget rule for every GadgetBase definition.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(GadgetBase))]
        readonly static SimplePropertyGridPart s_GeneralWritabilityRule = new GadgetEditabilityRule();
        #endregion
    }
}
