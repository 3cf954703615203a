/*
 * Persistent store for graph state: saves a StoreGraphState, loads one by group and graph id, and
 * records graph restarts with their versions.
 */
using RALROVO.NotificationLibrary.Shared.Condition;
using System;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    public interface IStore_GraphState : IStore_Base,IDisposable
    {
        Task GraphRestarted(Guid groupId, string groupVersion, Guid graphId, string graphVersion);
        Task SetState(StoreGraphState storeGraphState);
        Task<StoreGraphState> LoadState(Guid groupId,Guid graphId);
    }
}
