using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// (written from its caller, 340's DeployPlatformsManager: the deploy target selector): a selector
    /// over the solution's items the given predicate takes (controllers and terminals), narrowed by the active
    /// editor's target filter (SetFilter), matched by name as ControllerSelector.
    /// </summary>
    public static partial class SelectorViewFactory
    {
        public static Lazy<ItemSelectorView> CreateItemSelector(Func<Item, bool> predicate)
        {
            return new Lazy<ItemSelectorView>(() => new ItemSelectorView(predicate), true);
        }

        /// <summary>(330's add-probe dialog: its history logs): the same, as the selector its caller holds.</summary>
        public static Lazy<ApplicationModel.ISelectorView<Item>> CreateItem(Func<Item, bool> predicate)
        {
            return new Lazy<ApplicationModel.ISelectorView<Item>>(() => new ItemSelectorView(predicate), true);
        }

        public class ItemSelectorView : SelectorView<Item>
        {
            private readonly Func<Item, bool> m_Predicate;

            public ItemSelectorView(Func<Item, bool> predicate)
                : base(x => x.GetName())
            {
                m_Predicate = predicate;
                SetFilter(_ => true);
            }

            /// <summary>The items are the solution's items the predicate and the filter both take.</summary>
            public void SetFilter(Func<Item, bool> filter)
            {
                ItemsSource = GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>().Where(x => m_Predicate(x) && filter(x)).ToArray();
            }
        }
    }
}
