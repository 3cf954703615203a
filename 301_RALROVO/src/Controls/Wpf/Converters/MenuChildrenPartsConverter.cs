/*
 * Works on MenuPart trees for menu conversion. When the menu-updated event fires, the first
 * visible part at each level is hidden if it is marked as expanded. CreateExpanded turns a part
 * into an observable list holding either the part alone or the part followed by its sub-parts.
 * Sibling order comes from MenuItemComparer, which compares full path names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Definitions.Services;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.CommandBarElement;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using JetBrains.Annotations;
using Microsoft.Practices.Composite.Presentation.Events;
using CommonServiceLocator;

namespace RALROVO.Controls.Wpf.Converters
{
    public partial class MenuChildrenPartsConverter : IValueConverter
    {
        public class MenuItemComparer : IComparer<MenuPart>
        {
            public static MenuItemComparer Instance { get; } = new MenuItemComparer();

            public int Compare(MenuPart x, MenuPart y)
            {
                return x.Path.Fullname.CompareTo(y.Path.Fullname);
            }
        }

        #region Fields

        /// <summary>
        /// Subscribed when the type's static fields are initialized. The handler runs on the UI
        /// thread with the roots of the event's first item.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_OnMenuUpdatedEvent =
            ApplicationEvents.MenuUpdatedEvent.Subscribe(
                t => UpdateFirstItemVisibility(t.Item1.Roots),
                ThreadOption.UIThread);

        #endregion Fields

        #region Public Methods and Operators

        public object ConvertBack(
            [CanBeNull] object value,
            [CanBeNull] Type targetType,
            [CanBeNull] object parameter,
            [CanBeNull] CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Public Methods and Operators

        #region Methods

        private static void UpdateFirstItemVisibility(IEnumerable<MenuPart> items)
        {
            // Example: for visible siblings "Edit/Copy" (isexpanded true) and "Edit/Paste", the
            // first is "Edit/Copy", and it is hidden. A part without isexpanded metadata counts as
            // not expanded and stays visible. The recursion then covers every sub-part, whether
            // hidden or not.
            MenuPart first = items.OrderBy(x => x, MenuItemComparer.Instance).FirstOrDefault(x => x.Visibility);
            if (first != null &&
                (bool) first.Metadata.GetOrDefault("isexpanded", (object) false))
            {
                first.Visibility = false;
            }

            foreach (MenuPart item in items)
            {
                UpdateFirstItemVisibility(item.SubParts);
            }
        }

        private static IObservableEnumerable<MenuPart> CreateExpanded(MenuPart value)
        {
            // An unexpanded part gives a one-item list. An expanded part gives itself followed by
            // its SubParts, joined through bindable LINQ.
            if (!(bool) value.Metadata["isexpanded"])
            {
                return DummyObservable<MenuPart>.Create(new[] { value });
            }

            return new[] { value }.AsBindable().Concat(value.SubParts.AsBindable()).AsObservable();
        }

        #endregion Methods
    }
}
