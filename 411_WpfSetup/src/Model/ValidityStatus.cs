/*
 * Validity of a product; Default is the unset starting value.
 */
namespace WpfSetup.Model
{
    public enum ValidityStatus
    {
        Default,
        Valid,
        Invalid,
        ValidWithWarning
    }
}
