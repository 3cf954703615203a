/*
 * Contract for objects identified by a string Id.
 */
namespace RALROVO.ApplicationModel
{
    public interface IIdentification
    {
        string Id { get; }
    }
}
