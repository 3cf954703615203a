/*
 * Two selector views over HMI text templates, both labelled by TemplateName. One lists the
 * templates directly; the other wraps each template in a new TemplateLink.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    public class HmiTemplateSelectorView : SelectorView<HmiTextTemplate>
    {
        public HmiTemplateSelectorView(IEnumerable<HmiTextTemplate> itemsSource)
            : base(template => template.TemplateName)
        {
            ItemsSource = itemsSource;
        }
    }

    internal class TemplateLinkSelectorView : SelectorView<TemplateLink>
    {
        internal TemplateLinkSelectorView(IEnumerable<HmiTextTemplate> itemsSource)
            : base(link => link.Target?.TemplateName ?? "")
        {
            // The Select is lazy, so each enumeration of ItemsSource creates fresh TemplateLink
            // objects.
            this.ItemsSource = System.Linq.Enumerable.Select(itemsSource, template => new TemplateLink(template));
        }
    }
}
