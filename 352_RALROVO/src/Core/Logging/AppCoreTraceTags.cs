/*
 * String tags naming application-core areas, such as lookup, application model, adapter and view
 * model, for tracing.
 */
namespace RALROVO.Core.Logging
{
    /// <summary>
    /// Application Core tags
    /// </summary>
    public static class AppCoreTraceTags
    {
        public const string Lookup = "lookup";
        public const string ApplicationModel = "appmodel";
        public const string Adapter = "adapter";
        public const string ViewModel = "viewmodel";
    }
}
