/*
 * Persistent store for acknowledgement codes on top of the base store lifecycle: saves or deletes
 * one AckMessageCode at a time and loads all stored codes as a list.
 */
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    public interface IStore_AckCodeManager : IStore_Base, IDisposable
    {
        Task SetAckMessageCode(AckMessageCode ackMessageCode);
        Task DeleteAckMessageCode(AckMessageCode ackMessageCode);
        Task<List<AckMessageCode>> GetAckMessageCodes();
    }
}
