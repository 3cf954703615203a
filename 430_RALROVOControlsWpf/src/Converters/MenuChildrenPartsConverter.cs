/*
 * Keeps menu trees tidy and provides an expanded form of a menu part. A static subscription
 * listens for MenuUpdatedEvent on the UI thread and walks the updated manager's roots recursively.
 * At each level, it hides the first visible part, by path order, when that part is marked
 * "isexpanded". CreateExpanded turns a part into an observable sequence: the part alone, or the
 * part followed by its subparts when it is expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Bindable.Linq;
using Bindable.Linq.ObjectModel;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.Controls.Wpf.Converters
{
	public partial class MenuChildrenPartsConverter : IValueConverter
	{
		/// <summary>
		/// Orders menu parts by the string comparison of their full path names.
		/// </summary>
		public class MenuItemComparer : IComparer<MenuPart>
		{
			public int Compare(MenuPart x, MenuPart y)
			{
				return x.Path.Fullname.CompareTo(y.Path.Fullname);
			}
		}

		[EventSubscription]
		private static readonly IDisposable m_OnMenuUpdatedEvent = ApplicationEvents.MenuUpdatedEvent.Subscribe(delegate (Tuple<MenuManager, IEnumerable<MenuPart>> t)
		{
			UpdateFirstItemVisibility(t.Item1.Roots);
		}, ThreadOption.UIThread);

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		private static void UpdateFirstItemVisibility(IEnumerable<MenuPart> items)
		{
			// Example: visible siblings with paths "A/b" and "A/a" sort so that "A/a" is picked.
			// That part is hidden only when its metadata has "isexpanded" set to true; a missing
			// key counts as false.
			MenuPart menuPart = items.OrderBy((MenuPart x) => x, new MenuItemComparer()).FirstOrDefault((MenuPart x) => x.Visibility);
			if (menuPart != null && (bool)menuPart.Metadata.GetOrDefault("isexpanded", (object)false))
			{
				menuPart.Visibility = false;
			}
			foreach (MenuPart item in items)
			{
				UpdateFirstItemVisibility(item.SubParts);
			}
		}

		private static IObservableEnumerable<MenuPart> CreateExpanded(MenuPart value)
		{
			// Expanded parts yield the part followed by its subparts, as a bindable concatenation
			// that is exposed as observable.
			return (!(bool)value.Metadata["isexpanded"]) ? (new MenuPart[1] { value }).AsObservable() : new MenuPart[1] { value }.AsBindable().Concat(value.SubParts.AsBindable()).AsObservable();
		}
	}
}
