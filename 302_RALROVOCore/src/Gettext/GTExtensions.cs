namespace RALROVO.Core.Gettext
{
    /// <summary>
    /// A text marked for translation as an extension, <c>"Failure"._()</c> (424's and 312's
    /// metadata and grids): the same as <see cref="GT._(string)"/>.
    /// </summary>
    public static class GTExtensions
    {
        public static string _(this string msgid) => RALROVO.Core.Gettext.GT._(msgid);

        /// <summary>The same under the name 284's solution fixes and metadata call it.</summary>
        public static string GT(this string msgid) => RALROVO.Core.Gettext.GT._(msgid);

        /// <summary>The same under the name 357's menus call it.</summary>
        public static string LC(this string msgid) => RALROVO.Core.Gettext.GT._(msgid);

        /// <summary><see cref="SH.Format"/> under the name 357's capability keys and messages call it.</summary>
        public static string _Format(this string format, params object[] args) => SH.Format(format, args);
    }
}
