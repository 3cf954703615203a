/*
 * Which operations an element applies to: all, none, installation or upgrade.
 */
namespace WpfSetup.Model
{
    public enum ElementUsage
    {
        All,
        None,
        Installation,
        Upgrade
    }
}
