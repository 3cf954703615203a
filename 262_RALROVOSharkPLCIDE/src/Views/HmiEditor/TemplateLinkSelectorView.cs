/*
 * Offers HMI text templates for selection, wrapping each one in a TemplateLink and showing its
 * template name, or an empty string when the link has no target.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
	internal class TemplateLinkSelectorView : SelectorView<TemplateLink>
	{
		internal TemplateLinkSelectorView(IEnumerable<HmiTextTemplate> itemsSource)
			: base(link => link.Target != null ? link.Target.TemplateName : "")
		{
			// Select is deferred, so each enumeration creates new TemplateLink wrappers.
			ItemsSource = itemsSource.Select(template => new TemplateLink(template));
		}
	}
}
