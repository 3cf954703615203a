/*
 * Contract for menu items that refresh themselves from a variable's value.
 */
namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
    public interface IBECKMenuItemUpdatableByVariableValue
    {
        void UpdateByVariable();
    }
}
