/*
 * Current Version and SavedVersion numbers, both longs, of an object.
 */
namespace RALROVO.ApplicationModel.Infrastructure
{
    public interface IVersionable
    {
        long Version { get; }
        long SavedVersion { get; }
    }
}
