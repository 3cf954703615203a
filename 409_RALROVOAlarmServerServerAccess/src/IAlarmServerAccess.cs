#pragma warning disable 1591

namespace RALROVO.AlarmServer.ServerAccess {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://dev.alarms.example/server/alarms-events1.0", ConfigurationName="RALROVO.AlarmServer.ServerAccess.IAlarmServerAccess", SessionMode=System.ServiceModel.SessionMode.NotAllowed)]
    public interface IAlarmServerAccess {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChange", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeRespons" +
            "e")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeArgumentNu" +
            "llExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeArgumentEx" +
            "ceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeUnauthorize" +
            "dAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeInvalidCre" +
            "dentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void SetAlarmChange(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChange", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeRespons" +
            "e")]
        System.IAsyncResult BeginSetAlarmChange(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord, System.AsyncCallback callback, object asyncState);
        
        void EndSetAlarmChange(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChanges", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesRespons" +
            "e")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesInvalidCred" +
            "entialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesArgumentExce" +
            "ptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesArgumentNull" +
            "ExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult SetAlarmChanges(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChanges", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesRespons" +
            "e")]
        System.IAsyncResult BeginSetAlarmChanges(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult EndSetAlarmChanges(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistory", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryArgumentEx" +
            "ceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryArgumentNull" +
            "ExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryInvalidCred" +
            "entialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult SaveHistory(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistory", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryResponse")]
        System.IAsyncResult BeginSaveHistory(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.AlarmRecord[] alarmChangeRecords, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.Data.OperationOnMultipleRecordsResult EndSaveHistory(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAs", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsRespon" +
            "se")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsArgumentEx" +
            "ceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsInvalidCre" +
            "dentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsUnauthor" +
            "izedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsArgumentNu" +
            "llExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SetAlarmChangeAs(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo impersonateUser, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAs", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsRespon" +
            "se")]
        System.IAsyncResult BeginSetAlarmChangeAs(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.JalmeDor.Domain.Shared.RemoteAccess.UserInfo impersonateUser, RALROVO.AlarmServer.Shared.AlarmRecord alarmChangeRecord, System.AsyncCallback callback, object asyncState);
        
        void EndSetAlarmChangeAs(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStates", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesResp" +
            "onse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesInvalidC" +
            "redentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesArgumentNul" +
            "lExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesArgumentExc" +
            "eptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.AlarmServer.Shared.AlarmRecord[] GetChangedStates(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref string dataIdToken, out bool notFinishedYet);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStates", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesResp" +
            "onse")]
        System.IAsyncResult BeginGetChangedStates(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref string dataIdToken, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.AlarmRecord[] EndGetChangedStates(ref string dataIdToken, out bool notFinishedYet, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSince", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSince" +
            "Response")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSince" +
            "UnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.AlarmServer.Shared.AlarmRecord[] GetChangedStatesSince(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, out int nextOffset, int offset, int count);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSince", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSince" +
            "Response")]
        System.IAsyncResult BeginGetChangedStatesSince(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, int offset, int count, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.AlarmRecord[] EndGetChangedStatesSince(ref System.DateTime serverTimeStamp, out int nextOffset, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSince", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSinceRespo" +
            "nse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSinceUnauthor" +
            "izedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.AlarmServer.Shared.AlarmRecord[] GetCommandsSince(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, out int nextOffset, int offset, int count);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSince", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSinceRespo" +
            "nse")]
        System.IAsyncResult BeginGetCommandsSince(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, int offset, int count, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.AlarmRecord[] EndGetCommandsSince(ref System.DateTime serverTimeStamp, out int nextOffset, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPath", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathRespons" +
            "e")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathArgumentEx" +
            "ceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathUnauthor" +
            "izedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathArgumentNu" +
            "llExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathInvalidC" +
            "redentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOnPath(out int nextOffset, RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.TreeHistoryDefinition definition, int offset, int count);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPath", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathRespons" +
            "e")]
        System.IAsyncResult BeginGetHistoryOnPath(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.TreeHistoryDefinition definition, int offset, int count, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.AlarmRecord[] EndGetHistoryOnPath(out int nextOffset, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "Response")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "ArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "InvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "UnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "ArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.AlarmServer.Shared.RemoteAccess.GetHistoryOfAlarmPointsResult GetHistoryOfAlarmPoints(RALROVO.Core.Access.Client.ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints" +
            "Response")]
        System.IAsyncResult BeginGetHistoryOfAlarmPoints(RALROVO.Core.Access.Client.ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.RemoteAccess.GetHistoryOfAlarmPointsResult EndGetHistoryOfAlarmPoints(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointRes" +
            "ponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointArgum" +
            "entNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointUnaut" +
            "horizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointArgument" +
            "ExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointInvalidC" +
            "redentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.AlarmServer.Shared.AlarmRecord[] GetHistoryOfAlarmPoint(out int nextOffset, RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AlarmPointHistoryDefinition definition, int offset, int count);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointRes" +
            "ponse")]
        System.IAsyncResult BeginGetHistoryOfAlarmPoint(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.AlarmServer.Shared.Data.AlarmPointHistoryDefinition definition, int offset, int count, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.AlarmRecord[] EndGetHistoryOfAlarmPoint(out int nextOffset, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadata", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataUnauthorizedAcc" +
            "essExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataArgumentExcepti" +
            "onFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataArgumentNullEx" +
            "ceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataInvalidCred" +
            "entialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void SetMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, RALROVO.AlarmServer.Shared.Data.MetadataItem[] metadata);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadata", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataResponse")]
        System.IAsyncResult BeginSetMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, RALROVO.AlarmServer.Shared.Data.MetadataItem[] metadata, System.AsyncCallback callback, object asyncState);
        
        void EndSetMetadata(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadata", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataRespons" +
            "e")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataUnauthor" +
            "izedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataArgumentEx" +
            "ceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataArgumentNu" +
            "llExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataInvalidC" +
            "redentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void RemoveMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, string[] keys);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadata", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataRespons" +
            "e")]
        System.IAsyncResult BeginRemoveMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Collections.Tree.PathDefinition where, string[] keys, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveMetadata(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadata", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataRespo" +
            "nse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataArgument" +
            "ExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataInvalid" +
            "CredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataArgument" +
            "NullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        RALROVO.AlarmServer.Shared.Data.MetadataChangeItem[] GetChangedMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, ref string dataIdToken, out bool notFinishedYet);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadata", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataRespo" +
            "nse")]
        System.IAsyncResult BeginGetChangedMetadata(RALROVO.Core.Access.Client.ServerCredentials credentials, ref string dataIdToken, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.Data.MetadataChangeItem[] EndGetChangedMetadata(ref string dataIdToken, out bool notFinishedYet, System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentData", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersisten" +
            "tDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentDataArg" +
            "umentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentDataArg" +
            "umentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.UnauthorizedAccessException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersisten" +
            "tDataUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersisten" +
            "tDataInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.Core.Persistence.Storage.Metadata GetMetadataOfPersistentData(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Persistence.Storage.DataId dataId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentData", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersisten" +
            "tDataResponse")]
        System.IAsyncResult BeginGetMetadataOfPersistentData(RALROVO.Core.Access.Client.ServerCredentials credentials, RALROVO.Core.Persistence.Storage.DataId dataId, System.AsyncCallback callback, object asyncState);
        
        RALROVO.Core.Persistence.Storage.Metadata EndGetMetadataOfPersistentData(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfo", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoRespons" +
            "e")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoInvalidCre" +
            "dentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.AlarmServer.Shared.Data.ServerInfo GetServerInfo(RALROVO.Core.Access.Client.ServerCredentials credentials);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfo", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoRespons" +
            "e")]
        System.IAsyncResult BeginGetServerInfo(RALROVO.Core.Access.Client.ServerCredentials credentials, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.Data.ServerInfo EndGetServerInfo(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportAc" +
            "tivity", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportAct" +
            "ivityResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivit" +
            "yArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.ArgumentNullException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivit" +
            "yArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [System.ServiceModel.FaultContractAttribute(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivit" +
            "yInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        RALROVO.AlarmServer.Shared.Data.ServerInfo GetServerInfoAndReportActivity(RALROVO.Core.Access.Client.ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportAc" +
            "tivity", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportAct" +
            "ivityResponse")]
        System.IAsyncResult BeginGetServerInfoAndReportActivity(RALROVO.Core.Access.Client.ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod, System.AsyncCallback callback, object asyncState);
        
        RALROVO.AlarmServer.Shared.Data.ServerInfo EndGetServerInfoAndReportActivity(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersion", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersionRespon" +
            "se")]
        int GetServerVersion();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersion", ReplyAction="http://dev.alarms.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersionRespon" +
            "se")]
        System.IAsyncResult BeginGetServerVersion(System.AsyncCallback callback, object asyncState);
        
        int EndGetServerVersion(System.IAsyncResult result);
    }
}
#pragma warning restore 1591
