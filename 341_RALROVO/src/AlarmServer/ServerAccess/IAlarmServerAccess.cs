using System;
using System.ServiceModel;
using RALROVO.Core.Access.Client;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.RemoteAccess;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using System.CodeDom.Compiler;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Persistence.Storage;


namespace RALROVO.AlarmServer.ServerAccess
{
    /// <summary>
    /// The server access service contract.
    /// </summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace="http://dev.alarmserver.example/server/alarms-events1.0", ConfigurationName="RALROVO.AlarmServer.ServerAccess.IAlarmServerAccess", SessionMode=SessionMode.NotAllowed)]
    public interface IAlarmServerAccess
    {
        /// <summary>
        ///Updates (or creates) an alarm reference in alarm server database.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="alarmChangeRecord">Structure with necessary informations.</param>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="InvalidCredentialException" />, <paramref name="UnauthorizedAccessException" />, <paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChange", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeResponse")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void SetAlarmChange(ServerCredentials credentials, AlarmRecord alarmChangeRecord);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChange", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeResponse")]
        IAsyncResult BeginSetAlarmChange(ServerCredentials credentials, AlarmRecord alarmChangeRecord, AsyncCallback callback, object asyncState);

        void EndSetAlarmChange(IAsyncResult result);

        /// <summary>
        ///Updates (or creates) alarms in alarm server database.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="alarmChangeRecords">Array of structures with necessary informations.</param>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="InvalidCredentialException" />, <paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChanges", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesResponse")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        OperationOnMultipleRecordsResult SetAlarmChanges(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChanges", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangesResponse")]
        IAsyncResult BeginSetAlarmChanges(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords, AsyncCallback callback, object asyncState);

        OperationOnMultipleRecordsResult EndSetAlarmChanges(IAsyncResult result);

        /// <summary>
        ///Directly saves alarms to history.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="alarmChangeRecords">Array of structures with necessary informations.</param>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="ArgumentNullException" />, <paramref name="ArgumentException" />, <paramref name="InvalidCredentialException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistory", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryResponse")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        OperationOnMultipleRecordsResult SaveHistory(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistory", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistoryResponse")]
        IAsyncResult BeginSaveHistory(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords, AsyncCallback callback, object asyncState);

        OperationOnMultipleRecordsResult EndSaveHistory(IAsyncResult result);

        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAs", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsResponse")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        void SetAlarmChangeAs(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAs", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAsResponse")]
        IAsyncResult BeginSetAlarmChangeAs(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord, AsyncCallback callback, object asyncState);

        void EndSetAlarmChangeAs(IAsyncResult result);

        /// <summary>
        ///Retrieves alarms, which current state differs from the value previously known by user.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="dataIdToken">
        ///Out: A data id needed to obtain the remaining alarms that does not fit into one message (that changed since the last time).
        ///
        ///        Token (dictionary key) used previously by the same client (with the same EndPoint) has to be specified.
        /// </param>
        /// <param name="notFinishedYet">The flag indicating whether the remaining states can be obtained by
        /// repeatedly calling this method together with 'dataIdToken'.
        /// </param>
        /// <returns>Array of structures with necessary informations.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="InvalidCredentialException" />, <paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStates", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesResponse")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        AlarmRecord[] GetChangedStates(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref string dataIdToken, out bool notFinishedYet);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStates", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesResponse")]
        IAsyncResult BeginGetChangedStates(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref string dataIdToken, AsyncCallback callback, object asyncState);

        AlarmRecord[] EndGetChangedStates(ref string dataIdToken, out bool notFinishedYet, IAsyncResult result);

        /// <summary>
        ///Retrieves alarms, which changed since the given time.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="offset">Ignored.</param>
        /// <param name="count">Ignored.</param>
        /// <param name="serverTimeStamp">
        ///Out/In: Time of the last event known by client (event that was already obtained).
        ///
        ///        Events equal or later than this time stamp will be returned (and thus, the last event known by client will be contained
        ///        in the returned data).
        /// </param>
        /// <param name="nextOffset">This is always 0.</param>
        /// <returns>An enumerable collection of events that changed since the given time.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="UnauthorizedAccessException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSince", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSinceResponse")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSinceUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        AlarmRecord[] GetChangedStatesSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref DateTime serverTimeStamp, out int nextOffset, int offset, int count);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSince", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStatesSinceResponse")]
        IAsyncResult BeginGetChangedStatesSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref DateTime serverTimeStamp, int offset, int count, AsyncCallback callback, object asyncState);

        AlarmRecord[] EndGetChangedStatesSince(ref DateTime serverTimeStamp, out int nextOffset, IAsyncResult result);

        /// <summary>
        /// Retrieves commands (in the form of alarm records), which changed since the given time.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="offset">Ignored.</param>
        /// <param name="count">Ignored.</param>
        /// <param name="serverTimeStamp">
        /// Out/In: Time of the last event known by client (event that was already obtained).
        ///
        /// Events equal or later than this time stamp will be returned (and thus, the last event known by client will be contained
        /// in the returned data).
        /// </param>
        /// <param name="nextOffset">Ignored.</param>
        /// <returns>An enumerable collection of events that changed since the given time.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="UnauthorizedAccessException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSince", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSinceResponse")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSinceUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        AlarmRecord[] GetCommandsSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref DateTime serverTimeStamp, out int nextOffset, int offset, int count);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSince", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetCommandsSinceResponse")]
        IAsyncResult BeginGetCommandsSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref DateTime serverTimeStamp, int offset, int count, AsyncCallback callback, object asyncState);

        AlarmRecord[] EndGetCommandsSince(ref DateTime serverTimeStamp, out int nextOffset, IAsyncResult result);

        /// <summary>
        ///Retrieves history of given subtree.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="definition">Definition of the history.</param>
        /// <param name="offset">Position offset.</param>
        /// <param name="count">Request size.</param>
        /// <param name="nextOffset">Next or at least next query offset.</param>
        /// <returns>Entries.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="InvalidCredentialException" />, <paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />, <paramref name="UnauthorizedAccessException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPath", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathResponse")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        AlarmRecord[] GetHistoryOnPath(out int nextOffset, ServerCredentials credentials, TreeHistoryDefinition definition, int offset, int count);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPath", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPathResponse")]
        IAsyncResult BeginGetHistoryOnPath(ServerCredentials credentials, TreeHistoryDefinition definition, int offset, int count, AsyncCallback callback, object asyncState);

        AlarmRecord[] EndGetHistoryOnPath(out int nextOffset, IAsyncResult result);

        /// <summary>
        /// Gets history of one or more alarm points.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="ids">Path (within AS tree) of one or more alarm points. The absolute path.
        /// Filters are supported.</param>
        /// <param name="from">
        /// From when (included).
        /// </param>
        /// <param name="to">
        /// To when (included).
        /// </param>
        /// <param name="offset">
        /// This is for paging - to prevent returning enormous amount of data.
        /// Numbering of entries starts with 0.
        /// If set to -1, then last 'count' entries are returned.
        /// </param>
        /// <param name="count">
        /// This is for paging - to prevent returning enormous amount of data.
        /// If set to -1, then no paging occurs - all matching entries are returned (on one or more
        /// calls of this method)
        /// </param>
        /// <returns>Entries.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="InvalidCredentialException" />, <paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />, <paramref name="UnauthorizedAccessException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointsResponse")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointsArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointsInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointsUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointsArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        GetHistoryOfAlarmPointsResult GetHistoryOfAlarmPoints(ServerCredentials credentials, string[] ids, DateTime from, DateTime to, int offset, int count);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoints", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointsResponse")]
        IAsyncResult BeginGetHistoryOfAlarmPoints(ServerCredentials credentials, string[] ids, DateTime from, DateTime to, int offset, int count, AsyncCallback callback, object asyncState);

        GetHistoryOfAlarmPointsResult EndGetHistoryOfAlarmPoints(IAsyncResult result);

        /// <summary>
        /// Gets history of one alarm point.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="definition">Definition of alarm point history.</param>
        /// <param name="offset">
        /// This is for paging - to prevent returning enormous amount of data.
        /// Numbering of entries starts with 0.
        /// </param>
        /// <param name="count">
        /// This is for paging - to prevent returning enormous amount of data.
        /// If set to -1, then no paging occurs - all matching entries are returned (on one or more
        /// calls of this method)
        /// </param>
        /// <param name="nextOffset">
        /// Indication what to pass in 'offset' argument for next call of this method.
        /// Doesn't need to be filled in, if 'count' argument was set to -1.
        /// </param>
        /// <returns>Entries.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="InvalidCredentialException" />, <paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />, <paramref name="UnauthorizedAccessException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointResponse")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        AlarmRecord[] GetHistoryOfAlarmPoint(out int nextOffset, ServerCredentials credentials, AlarmPointHistoryDefinition definition, int offset, int count);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPointResponse")]
        IAsyncResult BeginGetHistoryOfAlarmPoint(ServerCredentials credentials, AlarmPointHistoryDefinition definition, int offset, int count, AsyncCallback callback, object asyncState);

        AlarmRecord[] EndGetHistoryOfAlarmPoint(out int nextOffset, IAsyncResult result);

        /// <summary>
        /// Sets the upsert metadata items on the specified path.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="where">Path definition.</param>
        /// <param name="metadata">The metadata to be set.</param>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="InvalidCredentialException" />, <paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />, <paramref name="UnauthorizedAccessException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadata", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataResponse")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void SetMetadata(ServerCredentials credentials, PathDefinition where, MetadataItem[] metadata);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadata", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadataResponse")]
        IAsyncResult BeginSetMetadata(ServerCredentials credentials, PathDefinition where, MetadataItem[] metadata, AsyncCallback callback, object asyncState);

        void EndSetMetadata(IAsyncResult result);

        /// <summary>
        /// Removes the specified list of metadata.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="where">Path definition.</param>
        /// <param name="keys">List of keys to be removed.</param>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="InvalidCredentialException" />, <paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />, <paramref name="UnauthorizedAccessException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadata", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataResponse")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        void RemoveMetadata(ServerCredentials credentials, PathDefinition where, string[] keys);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadata", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadataResponse")]
        IAsyncResult BeginRemoveMetadata(ServerCredentials credentials, PathDefinition where, string[] keys, AsyncCallback callback, object asyncState);

        void EndRemoveMetadata(IAsyncResult result);

        /// <summary>
        /// Gets all metadata changes since specified moment.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="dataIdToken">
        /// Out: A data id needed to obtain the remaining metadata entries that does not fit into one message (that changed since the last time).
        ///
        /// Token (dictionary key) used previously by the same client (with the same EndPoint) has to be specified.
        /// </param>
        /// <param name="notFinishedYet">
        /// The flag indicating whether the remaining metadata entries can be obtained by
        /// repeatedly calling this method together with 'dataIdToken'
        /// </param>
        /// <returns>An enumerable collection of metadata changes.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />, <paramref name="InvalidCredentialException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadata", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataResponse")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        MetadataChangeItem[] GetChangedMetadata(ServerCredentials credentials, ref string dataIdToken, out bool notFinishedYet);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadata", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadataResponse")]
        IAsyncResult BeginGetChangedMetadata(ServerCredentials credentials, ref string dataIdToken, AsyncCallback callback, object asyncState);

        MetadataChangeItem[] EndGetChangedMetadata(ref string dataIdToken, out bool notFinishedYet, IAsyncResult result);

        /// <summary>
        /// Gets the immudatbale metadata, which on contrary to alarm/event metadata, cannot be changed after created.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="dataId">Persitence data id</param>
        /// <returns>Immutable metadata.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />, <paramref name="UnauthorizedAccessException" />, <paramref name="InvalidCredentialException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentData", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentDataResponse")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentDataArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentDataArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(UnauthorizedAccessException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentDataUnauthorizedAccessExceptionFault", Name="UnauthorizedAccessException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentDataInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        Metadata GetMetadataOfPersistentData(ServerCredentials credentials, DataId dataId);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentData", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersistentDataResponse")]
        IAsyncResult BeginGetMetadataOfPersistentData(ServerCredentials credentials, DataId dataId, AsyncCallback callback, object asyncState);

        Metadata EndGetMetadataOfPersistentData(IAsyncResult result);

        /// <summary>
        ///Returns some information about the server.
        ///In particular, the current server version is returned (suitable for version validity check).
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <returns>Info.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="InvalidCredentialException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfo", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoResponse")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        ServerInfo GetServerInfo(ServerCredentials credentials);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfo", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoResponse")]
        IAsyncResult BeginGetServerInfo(ServerCredentials credentials, AsyncCallback callback, object asyncState);

        ServerInfo EndGetServerInfo(IAsyncResult result);

        /// <summary>
        /// Returns some information about the server and a shorter timeout of the submitter.
        /// </summary>
        /// <param name="credentials">Credentials to authenticate the user.</param>
        /// <param name="submitterInstanceId">ID of the submitter.</param>
        /// <param name="prolongationPeriod">Activity prolongation period in miliseconds.</param>
        /// <returns>Info.</returns>
        /// <exception cref="T:System.ServiceModel.FaultException`1"><paramref name="ArgumentException" />, <paramref name="ArgumentNullException" />, <paramref name="InvalidCredentialException" />.</exception>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivity", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivityResponse")]
        [FaultContract(typeof(ArgumentException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivityArgumentExceptionFault", Name="ArgumentException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(ArgumentNullException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivityArgumentNullExceptionFault", Name="ArgumentNullException", Namespace="http://schemas.datacontract.org/2004/07/System")]
        [FaultContract(typeof(System.Security.Authentication.InvalidCredentialException), Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivityInvalidCredentialExceptionFault", Name="InvalidCredentialException", Namespace="http://schemas.datacontract.org/2004/07/System.Security.Authentication")]
        ServerInfo GetServerInfoAndReportActivity(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod);

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivity", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndReportActivityResponse")]
        IAsyncResult BeginGetServerInfoAndReportActivity(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod, AsyncCallback callback, object asyncState);

        ServerInfo EndGetServerInfoAndReportActivity(IAsyncResult result);

        /// <summary>
        /// This method is probably suitable just for debugging. Usually, GetServerInfo.
        /// </summary>
        /// <returns>Version</returns>
        [OperationContract(Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersion", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersionResponse")]
        int GetServerVersion();

        [OperationContract(AsyncPattern=true, Action="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersion", ReplyAction="http://dev.alarmserver.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersionResponse")]
        IAsyncResult BeginGetServerVersion(AsyncCallback callback, object asyncState);

        int EndGetServerVersion(IAsyncResult result);
    }
}
