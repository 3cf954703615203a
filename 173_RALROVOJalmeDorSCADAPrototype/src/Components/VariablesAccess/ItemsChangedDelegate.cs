/*
 * Callback signature that passes an array of changed reaction item holders.
 */
namespace RALROVO.JalmeDor.SCADA.Prototype.Components.VariablesAccess
{
    public delegate void ItemsChangedDelegate(ReactionItemHolder[] items);
}
