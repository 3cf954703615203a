using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text
{
    /// <summary>
    /// The template extractor and updater of the text-menu page, in the pattern of the graphic
    /// template gadget's (HmiTemplateProcessors): the page's text template link.
    /// </summary>
    public static class HmiTemplateProcessorsGraphicText
    {
        /// <summary>The text template the page links to, if it resolves.</summary>
        internal static IEnumerable<IHmiTemplate> TextMenuGraphicEditorPageToTemplate(object arg)
        {
            if (arg is TextMenuGraphicEditorPage page)
            {
                var template = TextMenuGraphicEditorPageProperties.TextTemplateProperty.Get(page)?.Template;
                if (template != null)
                    yield return template;
            }
        }

        /// <summary>
        /// Returns true only when the page links a template whose guid is in the map; the link is
        /// replaced by a new one to the template's copy.
        /// </summary>
        internal static bool UpdateTextMenuGraphicEditorPage(object arg, Dictionary<Guid, ItemReference> guidChanges)
        {
            if (!(arg is TextMenuGraphicEditorPage page))
                return false;
            var link = TextMenuGraphicEditorPageProperties.TextTemplateProperty.Get(page);
            if (link != null && guidChanges.TryGetValue(link.TemplateId, out var newTemplateReference))
            {
                TextMenuGraphicEditorPageProperties.TextTemplateProperty.Set(page, new TemplateLink(newTemplateReference));
                return true;
            }
            return false;
        }
    }
}
