/*
 * Declares a disposable store for acknowledgement codes that can save, delete and list codes and
 * update a code's validity end, on top of the base store contract.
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
        Task UpdateAckMessageCodeValidTo(AckMessageCode ackMessageCode);
    }
}
