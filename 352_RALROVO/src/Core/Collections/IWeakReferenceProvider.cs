/*
 * Reports through IsAlive whether the weakly referenced target still exists.
 */
namespace RALROVO.Core.Collections
{
    public interface IWeakReferenceProvider
    {
        bool IsAlive { get; }
    }
}
