using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.Extensions.Logging;
using RALROVO.LogSystem;
using RALROVO.Core;
using RALROVO.Core.Nt.Library;
using RALROVO.Db.DbServerAccess.ServerProxy;
using RALROVO.Db.Server.Shared;
using RALROVO.Db.Server.PropertyInterface.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.Core.Nt.Library.Security.CertificateVerifying;
using RALROVO.Core.Nt.Library.Cryptography;
using RALROVO.SCADA.Data.BasicDPProperties.Shared;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Data.HistoryProperties.BasicPack.DataBuffer;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    /// <summary>
    /// Flags shared between threads. volatile makes each read see the latest written value.
    /// </summary>
    internal struct TorsaRixCommunicationState
    {
        public volatile bool StopRequest;
        public volatile bool Stopped;
    }

    /// <summary>
    /// A group of value properties that is saved together when a TriggerCondition fires.
    /// </summary>
    public interface ITriggeredSaveGroup
    {
        /// <summary>
        /// Appends the group's ValueRecord entries, taken at utcNow for the given profile, to
        /// recordsToSave.
        /// </summary>
        void FillValuesToSave(DateTime utcNow, Queue<ValueRecord> recordsToSave, TorsaRixProfile dbProfile);
        void AddProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation, TriggerCondition condition);
        void RemoveProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation);
    }

}
