/*
 * Declares a disposable store that saves, deletes and loads action controller data; loading
 * returns only a Task, with no data of its own.
 */
using System;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    public interface IStore_ActionController : IStore_Base, IDisposable
    {
        Task SetActionControllerData(StoreActionControllerData storeActionControllerData);
        Task DeleteActionControllerData(StoreActionControllerData storeActionControllerData);
        Task LoadActionControllerData(StoreActionControllerData storeActionControllerData);
    }
}
