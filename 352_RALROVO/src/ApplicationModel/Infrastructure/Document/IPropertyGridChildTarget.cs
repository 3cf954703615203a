namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Marks an object the property grid shows as a child of the item holding it (parameter
    /// sets, HMI gadgets), not as an item of its own.
    /// </summary>
    public interface IPropertyGridChildTarget
    {
    }
}
