using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.Controls.Wpf.Converters
{
    // The converter's Convert never came with any copy (301, 221, 430): written from CreateExpanded,
    // a menu's child parts with each expanded part followed by its own sub-parts.
    public partial class MenuChildrenPartsConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable<MenuPart> parts = value as IEnumerable<MenuPart>;
            if (parts == null)
            {
                return null;
            }
            return parts.SelectMany(x => CreateExpanded(x)).ToList();
        }
    }
}
