/*
 * Wraps the results of the alarm-server proxy's asynchronous calls for their Completed events.
 * Each class keeps the proxy's object array as it is and exposes typed views of it. Every getter
 * first calls RaiseExceptionIfNecessary. For a failed call, reading any property rethrows the
 * error wrapped in a TargetInvocationException; for a cancelled call, it throws
 * InvalidOperationException. Error and Cancelled on the base can still be read without throwing.
 * Values are only cast, never converted, so each index must hold exactly the type its property
 * names.
 */
namespace RALROVO.AlarmServer.ServerAccess
{
    using System;
    using System.ComponentModel;
    using RALROVO.AlarmServer.Shared;
    using RALROVO.AlarmServer.Shared.Data;
    using RALROVO.AlarmServer.Shared.RemoteAccess;
    using RALROVO.Core.Persistence.Storage;

    // Event arguments of the generated proxy's asynchronous operations (AlarmServerAccessClient):
    // its OnEnd* methods hand the out/ref values first and the return value last.

    public class SetAlarmChangesCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// The array is assigned by reference, not copied. Position, not name, says which value is
        /// which, and the properties read it only when asked.
        /// </summary>
        private object[] results;
        /// <summary>
        /// The exception, the cancelled flag and the user state go to AsyncCompletedEventArgs.
        /// Nothing is checked about results until a property is read.
        /// </summary>
        public SetAlarmChangesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// With no out values, the return value sits alone at index 0. SaveHistory below uses the
        /// same layout.
        /// </summary>
        public OperationOnMultipleRecordsResult Result { get { RaiseExceptionIfNecessary(); return (OperationOnMultipleRecordsResult)results[0]; } }
    }

    public class SaveHistoryCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public SaveHistoryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public OperationOnMultipleRecordsResult Result { get { RaiseExceptionIfNecessary(); return (OperationOnMultipleRecordsResult)results[0]; } }
    }

    public class GetChangedStatesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetChangedStatesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Three-element layout, traced: for results {token, true, records}, this property yields
        /// token, notFinishedYet yields true and Result yields records.
        /// </summary>
        public string dataIdToken { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
        /// <summary>
        /// The value is unboxed with (bool), so a null at index 1 throws NullReferenceException
        /// rather than reading as false.
        /// </summary>
        public bool notFinishedYet { get { RaiseExceptionIfNecessary(); return (bool)results[1]; } }
        public AlarmRecord[] Result { get { RaiseExceptionIfNecessary(); return (AlarmRecord[])results[2]; } }
    }

    public class GetChangedStatesSinceCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetChangedStatesSinceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Index 0 holds a DateTime and index 1 an int. GetCommandsSince below shares this exact
        /// layout and result type.
        /// </summary>
        public DateTime serverTimeStamp { get { RaiseExceptionIfNecessary(); return (DateTime)results[0]; } }
        public int nextOffset { get { RaiseExceptionIfNecessary(); return (int)results[1]; } }
        public AlarmRecord[] Result { get { RaiseExceptionIfNecessary(); return (AlarmRecord[])results[2]; } }
    }

    public class GetCommandsSinceCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetCommandsSinceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public DateTime serverTimeStamp { get { RaiseExceptionIfNecessary(); return (DateTime)results[0]; } }
        public int nextOffset { get { RaiseExceptionIfNecessary(); return (int)results[1]; } }
        public AlarmRecord[] Result { get { RaiseExceptionIfNecessary(); return (AlarmRecord[])results[2]; } }
    }

    public class GetHistoryOnPathCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetHistoryOnPathCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// With two values, the out value comes first: nextOffset at 0, records at 1.
        /// GetHistoryOfAlarmPoint repeats this layout.
        /// </summary>
        public int nextOffset { get { RaiseExceptionIfNecessary(); return (int)results[0]; } }
        public AlarmRecord[] Result { get { RaiseExceptionIfNecessary(); return (AlarmRecord[])results[1]; } }
    }

    public class GetHistoryOfAlarmPointsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetHistoryOfAlarmPointsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Unlike the single-point call, the whole answer comes as one
        /// GetHistoryOfAlarmPointsResult at index 0, with no separate offset.
        /// </summary>
        public GetHistoryOfAlarmPointsResult Result { get { RaiseExceptionIfNecessary(); return (GetHistoryOfAlarmPointsResult)results[0]; } }
    }

    public class GetHistoryOfAlarmPointCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetHistoryOfAlarmPointCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public int nextOffset { get { RaiseExceptionIfNecessary(); return (int)results[0]; } }
        public AlarmRecord[] Result { get { RaiseExceptionIfNecessary(); return (AlarmRecord[])results[1]; } }
    }

    public class GetChangedMetadataCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetChangedMetadataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Same token, flag and result layout as GetChangedStates, but the items at index 2 are
        /// MetadataChangeItem[].
        /// </summary>
        public string dataIdToken { get { RaiseExceptionIfNecessary(); return (string)results[0]; } }
        public bool notFinishedYet { get { RaiseExceptionIfNecessary(); return (bool)results[1]; } }
        public MetadataChangeItem[] Result { get { RaiseExceptionIfNecessary(); return (MetadataChangeItem[])results[2]; } }
    }

    public class GetMetadataOfPersistentDataCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetMetadataOfPersistentDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// This is a reference cast, so a null at index 0 yields null instead of throwing.
        /// </summary>
        public Metadata Result { get { RaiseExceptionIfNecessary(); return (Metadata)results[0]; } }
    }

    public class GetServerInfoCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetServerInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public ServerInfo Result { get { RaiseExceptionIfNecessary(); return (ServerInfo)results[0]; } }
    }

    public class GetServerInfoAndReportActivityCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetServerInfoAndReportActivityCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Both server-info calls use the same layout, a ServerInfo at index 0; only the remote
        /// operation differs.
        /// </summary>
        public ServerInfo Result { get { RaiseExceptionIfNecessary(); return (ServerInfo)results[0]; } }
    }

    public class GetServerVersionCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;
        public GetServerVersionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The int is unboxed from index 0, so a boxed value of any other numeric type throws
        /// InvalidCastException instead of converting.
        /// </summary>
        public int Result { get { RaiseExceptionIfNecessary(); return (int)results[0]; } }
    }
}
