/*
 * Builds a selector view over a given sequence of document items and shows each item by the name
 * GetName returns for it.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class HmiTemplateSelectorView : SelectorView<Item>
    {
        public HmiTemplateSelectorView(IEnumerable<Item> itemsSource) : base(template => template.GetName())
        {
            ItemsSource = itemsSource;
        }
    }
}
