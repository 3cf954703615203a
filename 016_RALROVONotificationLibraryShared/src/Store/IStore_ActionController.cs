/*
 * Persistent store for action controller data on top of the base store lifecycle. It saves,
 * deletes or loads one StoreActionControllerData; loading takes the object to fill rather than
 * returning a new one.
 */
using RALROVO.NotificationLibrary.Shared.Condition;
using System;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    public interface IStore_ActionController: IStore_Base,IDisposable
    {
        Task SetActionControllerData(StoreActionControllerData storeActionControllerData);
        Task DeleteActionControllerData(StoreActionControllerData storeActionControllerData);
        Task LoadActionControllerData(StoreActionControllerData storeActionControllerData);
    }
}
