/*
 * Holds one shared lock object for code that builds snapshots through collection-change
 * composition.
 */
namespace RALROVO.SharkPLC.IDE.Core
{
    /// <summary>
    /// Provides a locker while Snapshot via NotifyCollectionChanged composition is on work
    /// </summary>
    public static class CompositionLock
    {
        public readonly static object Locker = new object();
    }

}
