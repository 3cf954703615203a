using System.Globalization;

namespace RALROVO.Core.Gettext
{
    /// <summary>
    /// Formats (translated) user-facing texts in the current culture: SH.Format(GT._("{0} items"), n).
    /// </summary>
    public static class SH
    {
        public static string Format(string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format, args);
    }
}
