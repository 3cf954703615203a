using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// What the HMI template manager (312) does with graphic templates, registered by the module:
    /// walk a template (its pages, a page's gadgets), find the templates a template gadget links
    /// and re-point them after a copy, serialize a template and restore one from its serializer.
    /// Written from the module's registrations, in the pattern of the text templates'
    /// HmiTemplateProcessorsText (262).
    /// </summary>
    public static class HmiTemplateProcessors
    {
        /// <summary>Yields the template's pages.</summary>
        internal static IEnumerable<object> GraphicTemplateTraverser(object arg)
        {
            if (arg is HmiGraphicTemplate template)
            {
                foreach (var page in template.EditorPages)
                    yield return page;
            }
        }

        /// <summary>Yields the page's gadgets.</summary>
        internal static IEnumerable<object> GraphicEditorPageTraverser(object arg)
        {
            if (arg is GraphicEditorPageImpl page)
            {
                foreach (var gadget in page.Gadgets)
                    yield return gadget;
            }
        }

        /// <summary>The template a template gadget links to, if it resolves.</summary>
        internal static IEnumerable<IHmiTemplate> TemplateGadgetToTemplateExtractor(object arg)
        {
            return HmiGraphicTemplateManager.GadgetToReferencedTemplateExtractor(arg as GadgetBase);
        }

        internal static IRalrovoSerializable GraphicTemplateSerializer(IHmiTemplate arg)
        {
            return HmiGraphicTemplateManager.SerializeTemplate(arg as HmiGraphicTemplate);
        }

        /// <summary>
        /// Returns true only when the gadget links a template whose guid is in the map; the link is
        /// replaced by a new one to the template's copy.
        /// </summary>
        internal static bool UpdateTemplateGadget(object arg, Dictionary<Guid, ItemReference> guidChanges)
        {
            if (!(arg is GadgetBase gadget) || !GadgetProperties.TemplateProperty.IsDefinedFor(gadget))
                return false;

            var link = GadgetProperties.TemplateProperty.Get(gadget);
            if (link != null && guidChanges.TryGetValue(link.TemplateId, out var newTemplateReference))
            {
                GadgetProperties.TemplateProperty.Set(gadget, GraphicTemplateLink.Create(newTemplateReference));
                return true;
            }
            return false;
        }

        internal static void RestoreGraphicalTemplateFromSerializer(IRalrovoSerializable serializer, Item newItem, Item hmiProject)
        {
            if (serializer is HmiGraphicTemplateSerializer graphicTemplateSerializer)
                HmiGraphicTemplateManager.RestoreGraphicalTemplateDocument(graphicTemplateSerializer, newItem, hmiProject);
        }
    }
}
