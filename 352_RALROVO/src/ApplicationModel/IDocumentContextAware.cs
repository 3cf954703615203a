/*
 * Exposes the IDocumentContext an object belongs to through its Context property.
 */
namespace RALROVO.ApplicationModel
{
    public interface IDocumentContextAware
    {
        IDocumentContext Context { get; }
    }
}
