/*
 * Target platform; NotSpecified is the default when none is given.
 */
namespace WpfSetup.Model
{
    public enum Platform
    {
        NotSpecified,
        x64,
        x86
    }
}
