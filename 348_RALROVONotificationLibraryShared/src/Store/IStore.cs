using System;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    /// <summary>
    /// A store of the notification engine: the StoreManager (342) creates every class implementing it
    /// from the dlls in its Stores folder and keeps those with a matching StoreInitializer; it saves
    /// graph states, action-controller data and acknowledge codes through it.
    /// </summary>
    public interface IStore : IStore_GraphState, IStore_ActionController, IStore_AckCodeManager, IDisposable
    {
    }
}
