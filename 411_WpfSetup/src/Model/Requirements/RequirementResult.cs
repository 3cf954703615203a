/*
 * Check outcome; Warning is listed first, so it is the default value.
 */
namespace WpfSetup.Model.Requirements
{
    public enum RequirementResult
    {
        Warning,
        Error,
        Success,
        Claimed,
        Unknown
    }
}
