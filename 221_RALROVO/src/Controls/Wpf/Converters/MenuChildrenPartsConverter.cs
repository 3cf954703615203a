/*
 * Keeps menu parts hidden or shown after each menu update, and expands parts into observable
 * sequences for the menu's value converter. A static subscription is created during type
 * initialization and handles every MenuUpdatedEvent on the UI thread. It walks the menu tree from
 * its roots, and at each level it orders parts by full path name and hides the first visible one
 * when its metadata marks it expanded. CreateExpanded turns a part into either the part alone or
 * the part followed by its sub-parts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using Microsoft.Practices.Composite.Presentation.Events;
using Bindable.Linq;

namespace RALROVO.Controls.Wpf.Converters
{
    public partial class MenuChildrenPartsConverter : IValueConverter
    {

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        [EventSubscription]
        private static readonly IDisposable m_OnMenuUpdatedEvent = ApplicationEvents.MenuUpdatedEvent.Subscribe(t =>
        {
            UpdateFirstItemVisibility(t.Item1.Roots);
        }, ThreadOption.UIThread);

        private static void UpdateFirstItemVisibility(IEnumerable<MenuPart> items)
        {
            // A missing "isexpanded" key counts as false. For visible siblings "b" and "c" plus a
            // hidden "a", the order is a, b, c. If "b" is expanded it becomes hidden, and the
            // recursion still visits the sub-parts of every sibling.
            var firstVisible = items.OrderBy(x => x, new MenuItemComparer()).FirstOrDefault(x => x.Visibility);
            if (firstVisible != null && (bool)firstVisible.Metadata.GetOrDefault("isexpanded", (object)false)) firstVisible.Visibility = false;
            foreach (var item in items)
            {
                UpdateFirstItemVisibility(item.SubParts);
            }
        }

        public class MenuItemComparer : IComparer<MenuPart>
        {
            public int Compare(MenuPart x, MenuPart y)
            {
                return x.Path.Fullname.CompareTo(y.Path.Fullname);
            }
        }

        private static IObservableEnumerable<MenuPart> CreateExpanded(MenuPart value)
        {
            // Metadata["isexpanded"] must hold a bool, because it is unboxed directly with no
            // default.
            return
                !(bool)value.Metadata["isexpanded"] ?
                new[] { value }.AsObservable(false) :
                new[] { value }.AsBindable().Concat(value.SubParts.AsBindable()).AsObservable(false);
        }

    }
}
