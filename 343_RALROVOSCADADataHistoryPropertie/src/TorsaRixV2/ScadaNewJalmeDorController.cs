/*
 * Declares stop-handshake flags shared between threads and a contract for groups that queue value
 * records for triggered saving.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.Extensions.Logging;
using RALROVO.Core;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Data.HistoryProperties.BasicPack.DataBuffer;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    /// <summary>
    /// volatile lets one thread see a flag set by another without locks; as a struct, each copy
    /// holds its own flags.
    /// </summary>
    internal struct TorsaRixCommunicationState
    {
        public volatile bool StopRequest;
        public volatile bool Stopped;
    }

    public interface ITriggeredSaveGroup
    {
        /// <summary>
        /// Adds the group's records for the given UTC time and profile to the caller's queue.
        /// </summary>
        void FillValuesToSave(DateTime utcNow, Queue<ValueRecord> recordsToSave, TorsaRixProfile dbProfile);
        void AddProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation, TriggerCondition condition);
        void RemoveProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation);
    }

}
