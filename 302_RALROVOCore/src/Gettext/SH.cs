using System.Globalization;

namespace RALROVO.Core.Gettext
{
    /// <summary>
    /// Formats (translated) user-facing texts in the current culture: SH.Format(GT._("{0} items"), n), or
    /// GT._("{0} items").Format(n) as the IDE modules write it.
    /// </summary>
    public static class SH
    {
        public static string Format(this string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format, args);
    }
}
