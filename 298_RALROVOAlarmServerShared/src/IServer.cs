/*
 * WCF service contract for the alarm server, adding alarm, history and metadata operations to
 * those inherited from ILogin and IDataTransfer. SessionMode.Required means it must be used over a
 * binding that supports sessions. Every operation declares UnauthorizedAccessException as a fault
 * contract, so that error can reach the client as a typed fault.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Data;
using System.ServiceModel;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Remote.Server;
using RALROVO.Core.Access.Server;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.AlarmServer.Shared
{
    /// <summary>
    /// Interface for a server that server provides using Windows Communication Framework
    /// </summary>
    [ServiceContract(Namespace = ServerConfiguration.AlarmServerServiceNamespace, SessionMode = SessionMode.Required)]
    [Obsolete("// fixme: odmazat a nahradime automaticky geenrovanou proxy")] 
    public interface IServer 
        : ILogin, IDataTransfer 
    {
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        void SetAlarmChange(AlarmRecord alarmChangeRecord);

        /// <summary>
        /// Same as SetAlarmChange, but also names a user to act as.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        void SetAlarmChangeAs(UserInfo impersonateUser, AlarmRecord alarmChangeRecord);
        
        /// <summary>
        /// GetChangedStates, GetHistory and GetChangedMetadata share one shape: a list of results
        /// plus the out flag notFinishedYet.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        IList<AlarmRecord> GetChangedStates(out bool notFinishedYet);
        
        /// <summary>
        /// Takes a path and a time range and returns a DateTime with the intervalPruned flag; the
        /// alarm point variant below has the same shape.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        DateTime PrepareHistoryOnPath(TreeHistoryDefinition definition, out bool intervalPruned);
        
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        DateTime PrepareHistoryOfAlarmPoint(AlarmPointHistoryDefinition definition, out bool intervalPruned);
        
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        IList<AlarmRecord> GetHistory(out bool notFinishedYet);
        
        /// <summary>
        /// Metadata is addressed by tree path; removal takes only the keys.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        void SetMetadata(PathDefinition where, IList<MetadataItem> metadata);
        
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        void RemoveMetadata(PathDefinition where, IList<string> keys);
        
        [OperationContract]
        [FaultContract(typeof(UnauthorizedAccessException))]
        IList<MetadataChangeItem> GetChangedMetadata(out bool notFinishedYet);


    }
}
