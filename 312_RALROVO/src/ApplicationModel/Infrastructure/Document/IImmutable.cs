namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Marks a document object that is not edited in place (a mirror of another gadget, a menu
    /// entry that is not to be changed): the HMI document contexts and copy code leave it alone.
    /// </summary>
    public interface IImmutable
    {
    }
}
