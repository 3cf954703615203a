namespace RALROVO.Core.Gettext
{
    /// <summary>
    /// Issue 17: a text marked for translation as an extension, <c>"Failure"._()</c> (424's and 312's
    /// metadata and grids): the same as <see cref="GT._(string)"/>.
    /// </summary>
    public static class GTExtensions
    {
        public static string _(this string msgid) => GT._(msgid);
    }
}
