/*
 * Pending action on a product; None is the default and means no action.
 */
namespace WpfSetup.Model
{
    public enum InstallationAction
    {
        None,
        Add,
        Remove,
        Upgrade
    }
}
