/*
 * Two languages; Czech is listed first, so it is the default value.
 */
namespace WpfSetup.Model
{
    public enum ApplicationLanguage
    {
        Czech,
        English
    }
}
