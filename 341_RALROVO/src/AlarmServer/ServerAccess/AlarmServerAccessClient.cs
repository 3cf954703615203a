namespace RALROVO.AlarmServer.ServerAccess
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using RALROVO.AlarmServer.Shared;
    using RALROVO.AlarmServer.Shared.Data;
    using RALROVO.AlarmServer.Shared.RemoteAccess;
    using RALROVO.Core.Access.Client;
    using RALROVO.Core.Collections.Tree;
    using RALROVO.Core.Persistence.Storage;
    using AlarmPointHistoryDefinition = RALROVO.AlarmServer.Shared.Data.AlarmPointHistoryDefinition;
    using AlarmRecord = RALROVO.AlarmServer.Shared.AlarmRecord;
    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AlarmServerAccessClient : System.ServiceModel.ClientBase<IAlarmServerAccess>, IAlarmServerAccess
    {
        private BeginOperationDelegate onBeginSetAlarmChangeDelegate;
        
        private EndOperationDelegate onEndSetAlarmChangeDelegate;
        
        private System.Threading.SendOrPostCallback onSetAlarmChangeCompletedDelegate;
        
        private BeginOperationDelegate onBeginSetAlarmChangesDelegate;
        
        private EndOperationDelegate onEndSetAlarmChangesDelegate;
        
        private System.Threading.SendOrPostCallback onSetAlarmChangesCompletedDelegate;
        
        private BeginOperationDelegate onBeginSaveHistoryDelegate;
        
        private EndOperationDelegate onEndSaveHistoryDelegate;
        
        private System.Threading.SendOrPostCallback onSaveHistoryCompletedDelegate;
        
        private BeginOperationDelegate onBeginSetAlarmChangeAsDelegate;
        
        private EndOperationDelegate onEndSetAlarmChangeAsDelegate;
        
        private System.Threading.SendOrPostCallback onSetAlarmChangeAsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetChangedStatesDelegate;
        
        private EndOperationDelegate onEndGetChangedStatesDelegate;
        
        private System.Threading.SendOrPostCallback onGetChangedStatesCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetChangedStatesSinceDelegate;
        
        private EndOperationDelegate onEndGetChangedStatesSinceDelegate;
        
        private System.Threading.SendOrPostCallback onGetChangedStatesSinceCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetCommandsSinceDelegate;
        
        private EndOperationDelegate onEndGetCommandsSinceDelegate;
        
        private System.Threading.SendOrPostCallback onGetCommandsSinceCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetHistoryOnPathDelegate;
        
        private EndOperationDelegate onEndGetHistoryOnPathDelegate;
        
        private System.Threading.SendOrPostCallback onGetHistoryOnPathCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetHistoryOfAlarmPointsDelegate;
        
        private EndOperationDelegate onEndGetHistoryOfAlarmPointsDelegate;
        
        private System.Threading.SendOrPostCallback onGetHistoryOfAlarmPointsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetHistoryOfAlarmPointDelegate;
        
        private EndOperationDelegate onEndGetHistoryOfAlarmPointDelegate;
        
        private System.Threading.SendOrPostCallback onGetHistoryOfAlarmPointCompletedDelegate;
        
        private BeginOperationDelegate onBeginSetMetadataDelegate;
        
        private EndOperationDelegate onEndSetMetadataDelegate;
        
        private System.Threading.SendOrPostCallback onSetMetadataCompletedDelegate;
        
        private BeginOperationDelegate onBeginRemoveMetadataDelegate;
        
        private EndOperationDelegate onEndRemoveMetadataDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveMetadataCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetChangedMetadataDelegate;
        
        private EndOperationDelegate onEndGetChangedMetadataDelegate;
        
        private System.Threading.SendOrPostCallback onGetChangedMetadataCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetMetadataOfPersistentDataDelegate;
        
        private EndOperationDelegate onEndGetMetadataOfPersistentDataDelegate;
        
        private System.Threading.SendOrPostCallback onGetMetadataOfPersistentDataCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetServerInfoDelegate;
        
        private EndOperationDelegate onEndGetServerInfoDelegate;
        
        private System.Threading.SendOrPostCallback onGetServerInfoCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetServerInfoAndReportActivityDelegate;
        
        private EndOperationDelegate onEndGetServerInfoAndReportActivityDelegate;
        
        private System.Threading.SendOrPostCallback onGetServerInfoAndReportActivityCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetServerVersionDelegate;
        
        private EndOperationDelegate onEndGetServerVersionDelegate;
        
        private System.Threading.SendOrPostCallback onGetServerVersionCompletedDelegate;
        
        public AlarmServerAccessClient()
        {
        }
        
        public AlarmServerAccessClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public AlarmServerAccessClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public AlarmServerAccessClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public AlarmServerAccessClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SetAlarmChangeCompleted;
        
        public event System.EventHandler<SetAlarmChangesCompletedEventArgs> SetAlarmChangesCompleted;
        
        public event System.EventHandler<SaveHistoryCompletedEventArgs> SaveHistoryCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SetAlarmChangeAsCompleted;
        
        public event System.EventHandler<GetChangedStatesCompletedEventArgs> GetChangedStatesCompleted;
        
        public event System.EventHandler<GetChangedStatesSinceCompletedEventArgs> GetChangedStatesSinceCompleted;
        
        public event System.EventHandler<GetCommandsSinceCompletedEventArgs> GetCommandsSinceCompleted;
        
        public event System.EventHandler<GetHistoryOnPathCompletedEventArgs> GetHistoryOnPathCompleted;
        
        public event System.EventHandler<GetHistoryOfAlarmPointsCompletedEventArgs> GetHistoryOfAlarmPointsCompleted;
        
        public event System.EventHandler<GetHistoryOfAlarmPointCompletedEventArgs> GetHistoryOfAlarmPointCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SetMetadataCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveMetadataCompleted;
        
        public event System.EventHandler<GetChangedMetadataCompletedEventArgs> GetChangedMetadataCompleted;
        
        public event System.EventHandler<GetMetadataOfPersistentDataCompletedEventArgs> GetMetadataOfPersistentDataCompleted;
        
        public event System.EventHandler<GetServerInfoCompletedEventArgs> GetServerInfoCompleted;
        
        public event System.EventHandler<GetServerInfoAndReportActivityCompletedEventArgs> GetServerInfoAndReportActivityCompleted;
        
        public event System.EventHandler<GetServerVersionCompletedEventArgs> GetServerVersionCompleted;
        
        public void SetAlarmChange(ServerCredentials credentials, AlarmRecord alarmChangeRecord)
        {
            base.Channel.SetAlarmChange(credentials, alarmChangeRecord);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSetAlarmChange(ServerCredentials credentials, AlarmRecord alarmChangeRecord, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginSetAlarmChange(credentials, alarmChangeRecord, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndSetAlarmChange(System.IAsyncResult result)
        {
            base.Channel.EndSetAlarmChange(result);
        }
        
        private System.IAsyncResult OnBeginSetAlarmChange(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            AlarmRecord alarmChangeRecord = ((AlarmRecord)(inValues[1]));
            return this.BeginSetAlarmChange(credentials, alarmChangeRecord, callback, asyncState);
        }
        
        private object[] OnEndSetAlarmChange(System.IAsyncResult result)
        {
            this.EndSetAlarmChange(result);
            return null;
        }
        
        private void OnSetAlarmChangeCompleted(object state)
        {
            if ((this.SetAlarmChangeCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SetAlarmChangeCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetAlarmChangeAsync(ServerCredentials credentials, AlarmRecord alarmChangeRecord)
        {
            this.SetAlarmChangeAsync(credentials, alarmChangeRecord, null);
        }
        
        public void SetAlarmChangeAsync(ServerCredentials credentials, AlarmRecord alarmChangeRecord, object userState)
        {
            if ((this.onBeginSetAlarmChangeDelegate == null))
            {
                this.onBeginSetAlarmChangeDelegate = new BeginOperationDelegate(this.OnBeginSetAlarmChange);
            }
            if ((this.onEndSetAlarmChangeDelegate == null))
            {
                this.onEndSetAlarmChangeDelegate = new EndOperationDelegate(this.OnEndSetAlarmChange);
            }
            if ((this.onSetAlarmChangeCompletedDelegate == null))
            {
                this.onSetAlarmChangeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetAlarmChangeCompleted);
            }
            base.InvokeAsync(this.onBeginSetAlarmChangeDelegate, new object[] {
                        credentials,
                        alarmChangeRecord}, this.onEndSetAlarmChangeDelegate, this.onSetAlarmChangeCompletedDelegate, userState);
        }
        
        public OperationOnMultipleRecordsResult SetAlarmChanges(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords)
        {
            return base.Channel.SetAlarmChanges(credentials, alarmChangeRecords);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSetAlarmChanges(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginSetAlarmChanges(credentials, alarmChangeRecords, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public OperationOnMultipleRecordsResult EndSetAlarmChanges(System.IAsyncResult result)
        {
            return base.Channel.EndSetAlarmChanges(result);
        }
        
        private System.IAsyncResult OnBeginSetAlarmChanges(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            AlarmRecord[] alarmChangeRecords = ((AlarmRecord[])(inValues[1]));
            return this.BeginSetAlarmChanges(credentials, alarmChangeRecords, callback, asyncState);
        }
        
        private object[] OnEndSetAlarmChanges(System.IAsyncResult result)
        {
            OperationOnMultipleRecordsResult retVal = this.EndSetAlarmChanges(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSetAlarmChangesCompleted(object state)
        {
            if ((this.SetAlarmChangesCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SetAlarmChangesCompleted(this, new SetAlarmChangesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetAlarmChangesAsync(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords)
        {
            this.SetAlarmChangesAsync(credentials, alarmChangeRecords, null);
        }
        
        public void SetAlarmChangesAsync(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords, object userState)
        {
            if ((this.onBeginSetAlarmChangesDelegate == null))
            {
                this.onBeginSetAlarmChangesDelegate = new BeginOperationDelegate(this.OnBeginSetAlarmChanges);
            }
            if ((this.onEndSetAlarmChangesDelegate == null))
            {
                this.onEndSetAlarmChangesDelegate = new EndOperationDelegate(this.OnEndSetAlarmChanges);
            }
            if ((this.onSetAlarmChangesCompletedDelegate == null))
            {
                this.onSetAlarmChangesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetAlarmChangesCompleted);
            }
            base.InvokeAsync(this.onBeginSetAlarmChangesDelegate, new object[] {
                        credentials,
                        alarmChangeRecords}, this.onEndSetAlarmChangesDelegate, this.onSetAlarmChangesCompletedDelegate, userState);
        }
        
        public OperationOnMultipleRecordsResult SaveHistory(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords)
        {
            return base.Channel.SaveHistory(credentials, alarmChangeRecords);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSaveHistory(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginSaveHistory(credentials, alarmChangeRecords, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public OperationOnMultipleRecordsResult EndSaveHistory(System.IAsyncResult result)
        {
            return base.Channel.EndSaveHistory(result);
        }
        
        private System.IAsyncResult OnBeginSaveHistory(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            AlarmRecord[] alarmChangeRecords = ((AlarmRecord[])(inValues[1]));
            return this.BeginSaveHistory(credentials, alarmChangeRecords, callback, asyncState);
        }
        
        private object[] OnEndSaveHistory(System.IAsyncResult result)
        {
            OperationOnMultipleRecordsResult retVal = this.EndSaveHistory(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSaveHistoryCompleted(object state)
        {
            if ((this.SaveHistoryCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SaveHistoryCompleted(this, new SaveHistoryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SaveHistoryAsync(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords)
        {
            this.SaveHistoryAsync(credentials, alarmChangeRecords, null);
        }
        
        public void SaveHistoryAsync(ServerCredentials credentials, AlarmRecord[] alarmChangeRecords, object userState)
        {
            if ((this.onBeginSaveHistoryDelegate == null))
            {
                this.onBeginSaveHistoryDelegate = new BeginOperationDelegate(this.OnBeginSaveHistory);
            }
            if ((this.onEndSaveHistoryDelegate == null))
            {
                this.onEndSaveHistoryDelegate = new EndOperationDelegate(this.OnEndSaveHistory);
            }
            if ((this.onSaveHistoryCompletedDelegate == null))
            {
                this.onSaveHistoryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSaveHistoryCompleted);
            }
            base.InvokeAsync(this.onBeginSaveHistoryDelegate, new object[] {
                        credentials,
                        alarmChangeRecords}, this.onEndSaveHistoryDelegate, this.onSaveHistoryCompletedDelegate, userState);
        }
        
        public void SetAlarmChangeAs(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord)
        {
            base.Channel.SetAlarmChangeAs(credentials, impersonateUser, alarmChangeRecord);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSetAlarmChangeAs(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginSetAlarmChangeAs(credentials, impersonateUser, alarmChangeRecord, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndSetAlarmChangeAs(System.IAsyncResult result)
        {
            base.Channel.EndSetAlarmChangeAs(result);
        }
        
        private System.IAsyncResult OnBeginSetAlarmChangeAs(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            UserInfo impersonateUser = ((UserInfo)(inValues[1]));
            AlarmRecord alarmChangeRecord = ((AlarmRecord)(inValues[2]));
            return this.BeginSetAlarmChangeAs(credentials, impersonateUser, alarmChangeRecord, callback, asyncState);
        }
        
        private object[] OnEndSetAlarmChangeAs(System.IAsyncResult result)
        {
            this.EndSetAlarmChangeAs(result);
            return null;
        }
        
        private void OnSetAlarmChangeAsCompleted(object state)
        {
            if ((this.SetAlarmChangeAsCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SetAlarmChangeAsCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetAlarmChangeAsAsync(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord)
        {
            this.SetAlarmChangeAsAsync(credentials, impersonateUser, alarmChangeRecord, null);
        }
        
        public void SetAlarmChangeAsAsync(ServerCredentials credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord, object userState)
        {
            if ((this.onBeginSetAlarmChangeAsDelegate == null))
            {
                this.onBeginSetAlarmChangeAsDelegate = new BeginOperationDelegate(this.OnBeginSetAlarmChangeAs);
            }
            if ((this.onEndSetAlarmChangeAsDelegate == null))
            {
                this.onEndSetAlarmChangeAsDelegate = new EndOperationDelegate(this.OnEndSetAlarmChangeAs);
            }
            if ((this.onSetAlarmChangeAsCompletedDelegate == null))
            {
                this.onSetAlarmChangeAsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetAlarmChangeAsCompleted);
            }
            base.InvokeAsync(this.onBeginSetAlarmChangeAsDelegate, new object[] {
                        credentials,
                        impersonateUser,
                        alarmChangeRecord}, this.onEndSetAlarmChangeAsDelegate, this.onSetAlarmChangeAsCompletedDelegate, userState);
        }
        
        public AlarmRecord[] GetChangedStates(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref string dataIdToken, out bool notFinishedYet)
        {
            return base.Channel.GetChangedStates(credentials, additionalParams, ref dataIdToken, out notFinishedYet);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetChangedStates(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref string dataIdToken, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetChangedStates(credentials, additionalParams, ref dataIdToken, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public AlarmRecord[] EndGetChangedStates(ref string dataIdToken, out bool notFinishedYet, System.IAsyncResult result)
        {
            return base.Channel.EndGetChangedStates(ref dataIdToken, out notFinishedYet, result);
        }
        
        private System.IAsyncResult OnBeginGetChangedStates(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            AdditionalParameter[] additionalParams = ((AdditionalParameter[])(inValues[1]));
            string dataIdToken = ((string)(inValues[2]));
            return this.BeginGetChangedStates(credentials, additionalParams, ref dataIdToken, callback, asyncState);
        }
        
        private object[] OnEndGetChangedStates(System.IAsyncResult result)
        {
            string dataIdToken = this.GetDefaultValueForInitialization<string>();
            bool notFinishedYet = this.GetDefaultValueForInitialization<bool>();
            AlarmRecord[] retVal = this.EndGetChangedStates(ref dataIdToken, out notFinishedYet, result);
            return new object[] {
                    dataIdToken,
                    notFinishedYet,
                    retVal};
        }
        
        private void OnGetChangedStatesCompleted(object state)
        {
            if ((this.GetChangedStatesCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetChangedStatesCompleted(this, new GetChangedStatesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetChangedStatesAsync(ServerCredentials credentials, AdditionalParameter[] additionalParams, string dataIdToken)
        {
            this.GetChangedStatesAsync(credentials, additionalParams, dataIdToken, null);
        }
        
        public void GetChangedStatesAsync(ServerCredentials credentials, AdditionalParameter[] additionalParams, string dataIdToken, object userState)
        {
            if ((this.onBeginGetChangedStatesDelegate == null))
            {
                this.onBeginGetChangedStatesDelegate = new BeginOperationDelegate(this.OnBeginGetChangedStates);
            }
            if ((this.onEndGetChangedStatesDelegate == null))
            {
                this.onEndGetChangedStatesDelegate = new EndOperationDelegate(this.OnEndGetChangedStates);
            }
            if ((this.onGetChangedStatesCompletedDelegate == null))
            {
                this.onGetChangedStatesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetChangedStatesCompleted);
            }
            base.InvokeAsync(this.onBeginGetChangedStatesDelegate, new object[] {
                        credentials,
                        additionalParams,
                        dataIdToken}, this.onEndGetChangedStatesDelegate, this.onGetChangedStatesCompletedDelegate, userState);
        }
        
        public AlarmRecord[] GetChangedStatesSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, out int nextOffset, int offset, int count)
        {
            return base.Channel.GetChangedStatesSince(credentials, additionalParams, ref serverTimeStamp, out nextOffset, offset, count);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetChangedStatesSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, int offset, int count, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetChangedStatesSince(credentials, additionalParams, ref serverTimeStamp, offset, count, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public AlarmRecord[] EndGetChangedStatesSince(ref System.DateTime serverTimeStamp, out int nextOffset, System.IAsyncResult result)
        {
            return base.Channel.EndGetChangedStatesSince(ref serverTimeStamp, out nextOffset, result);
        }
        
        private System.IAsyncResult OnBeginGetChangedStatesSince(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            AdditionalParameter[] additionalParams = ((AdditionalParameter[])(inValues[1]));
            System.DateTime serverTimeStamp = ((System.DateTime)(inValues[2]));
            int offset = ((int)(inValues[3]));
            int count = ((int)(inValues[4]));
            return this.BeginGetChangedStatesSince(credentials, additionalParams, ref serverTimeStamp, offset, count, callback, asyncState);
        }
        
        private object[] OnEndGetChangedStatesSince(System.IAsyncResult result)
        {
            System.DateTime serverTimeStamp = this.GetDefaultValueForInitialization<System.DateTime>();
            int nextOffset = this.GetDefaultValueForInitialization<int>();
            AlarmRecord[] retVal = this.EndGetChangedStatesSince(ref serverTimeStamp, out nextOffset, result);
            return new object[] {
                    serverTimeStamp,
                    nextOffset,
                    retVal};
        }
        
        private void OnGetChangedStatesSinceCompleted(object state)
        {
            if ((this.GetChangedStatesSinceCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetChangedStatesSinceCompleted(this, new GetChangedStatesSinceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetChangedStatesSinceAsync(ServerCredentials credentials, AdditionalParameter[] additionalParams, System.DateTime serverTimeStamp, int offset, int count)
        {
            this.GetChangedStatesSinceAsync(credentials, additionalParams, serverTimeStamp, offset, count, null);
        }
        
        public void GetChangedStatesSinceAsync(ServerCredentials credentials, AdditionalParameter[] additionalParams, System.DateTime serverTimeStamp, int offset, int count, object userState)
        {
            if ((this.onBeginGetChangedStatesSinceDelegate == null))
            {
                this.onBeginGetChangedStatesSinceDelegate = new BeginOperationDelegate(this.OnBeginGetChangedStatesSince);
            }
            if ((this.onEndGetChangedStatesSinceDelegate == null))
            {
                this.onEndGetChangedStatesSinceDelegate = new EndOperationDelegate(this.OnEndGetChangedStatesSince);
            }
            if ((this.onGetChangedStatesSinceCompletedDelegate == null))
            {
                this.onGetChangedStatesSinceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetChangedStatesSinceCompleted);
            }
            base.InvokeAsync(this.onBeginGetChangedStatesSinceDelegate, new object[] {
                        credentials,
                        additionalParams,
                        serverTimeStamp,
                        offset,
                        count}, this.onEndGetChangedStatesSinceDelegate, this.onGetChangedStatesSinceCompletedDelegate, userState);
        }
        
        public AlarmRecord[] GetCommandsSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, out int nextOffset, int offset, int count)
        {
            return base.Channel.GetCommandsSince(credentials, additionalParams, ref serverTimeStamp, out nextOffset, offset, count);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCommandsSince(ServerCredentials credentials, AdditionalParameter[] additionalParams, ref System.DateTime serverTimeStamp, int offset, int count, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetCommandsSince(credentials, additionalParams, ref serverTimeStamp, offset, count, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public AlarmRecord[] EndGetCommandsSince(ref System.DateTime serverTimeStamp, out int nextOffset, System.IAsyncResult result)
        {
            return base.Channel.EndGetCommandsSince(ref serverTimeStamp, out nextOffset, result);
        }
        
        private System.IAsyncResult OnBeginGetCommandsSince(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            AdditionalParameter[] additionalParams = ((AdditionalParameter[])(inValues[1]));
            System.DateTime serverTimeStamp = ((System.DateTime)(inValues[2]));
            int offset = ((int)(inValues[3]));
            int count = ((int)(inValues[4]));
            return this.BeginGetCommandsSince(credentials, additionalParams, ref serverTimeStamp, offset, count, callback, asyncState);
        }
        
        private object[] OnEndGetCommandsSince(System.IAsyncResult result)
        {
            System.DateTime serverTimeStamp = this.GetDefaultValueForInitialization<System.DateTime>();
            int nextOffset = this.GetDefaultValueForInitialization<int>();
            AlarmRecord[] retVal = this.EndGetCommandsSince(ref serverTimeStamp, out nextOffset, result);
            return new object[] {
                    serverTimeStamp,
                    nextOffset,
                    retVal};
        }
        
        private void OnGetCommandsSinceCompleted(object state)
        {
            if ((this.GetCommandsSinceCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetCommandsSinceCompleted(this, new GetCommandsSinceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCommandsSinceAsync(ServerCredentials credentials, AdditionalParameter[] additionalParams, System.DateTime serverTimeStamp, int offset, int count)
        {
            this.GetCommandsSinceAsync(credentials, additionalParams, serverTimeStamp, offset, count, null);
        }
        
        public void GetCommandsSinceAsync(ServerCredentials credentials, AdditionalParameter[] additionalParams, System.DateTime serverTimeStamp, int offset, int count, object userState)
        {
            if ((this.onBeginGetCommandsSinceDelegate == null))
            {
                this.onBeginGetCommandsSinceDelegate = new BeginOperationDelegate(this.OnBeginGetCommandsSince);
            }
            if ((this.onEndGetCommandsSinceDelegate == null))
            {
                this.onEndGetCommandsSinceDelegate = new EndOperationDelegate(this.OnEndGetCommandsSince);
            }
            if ((this.onGetCommandsSinceCompletedDelegate == null))
            {
                this.onGetCommandsSinceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCommandsSinceCompleted);
            }
            base.InvokeAsync(this.onBeginGetCommandsSinceDelegate, new object[] {
                        credentials,
                        additionalParams,
                        serverTimeStamp,
                        offset,
                        count}, this.onEndGetCommandsSinceDelegate, this.onGetCommandsSinceCompletedDelegate, userState);
        }
        
        public AlarmRecord[] GetHistoryOnPath(out int nextOffset, ServerCredentials credentials, TreeHistoryDefinition definition, int offset, int count)
        {
            return base.Channel.GetHistoryOnPath(out nextOffset, credentials, definition, offset, count);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetHistoryOnPath(ServerCredentials credentials, TreeHistoryDefinition definition, int offset, int count, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetHistoryOnPath(credentials, definition, offset, count, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public AlarmRecord[] EndGetHistoryOnPath(out int nextOffset, System.IAsyncResult result)
        {
            return base.Channel.EndGetHistoryOnPath(out nextOffset, result);
        }
        
        private System.IAsyncResult OnBeginGetHistoryOnPath(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            TreeHistoryDefinition definition = ((TreeHistoryDefinition)(inValues[1]));
            int offset = ((int)(inValues[2]));
            int count = ((int)(inValues[3]));
            return this.BeginGetHistoryOnPath(credentials, definition, offset, count, callback, asyncState);
        }
        
        private object[] OnEndGetHistoryOnPath(System.IAsyncResult result)
        {
            int nextOffset = this.GetDefaultValueForInitialization<int>();
            AlarmRecord[] retVal = this.EndGetHistoryOnPath(out nextOffset, result);
            return new object[] {
                    nextOffset,
                    retVal};
        }
        
        private void OnGetHistoryOnPathCompleted(object state)
        {
            if ((this.GetHistoryOnPathCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetHistoryOnPathCompleted(this, new GetHistoryOnPathCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetHistoryOnPathAsync(ServerCredentials credentials, TreeHistoryDefinition definition, int offset, int count)
        {
            this.GetHistoryOnPathAsync(credentials, definition, offset, count, null);
        }
        
        public void GetHistoryOnPathAsync(ServerCredentials credentials, TreeHistoryDefinition definition, int offset, int count, object userState)
        {
            if ((this.onBeginGetHistoryOnPathDelegate == null))
            {
                this.onBeginGetHistoryOnPathDelegate = new BeginOperationDelegate(this.OnBeginGetHistoryOnPath);
            }
            if ((this.onEndGetHistoryOnPathDelegate == null))
            {
                this.onEndGetHistoryOnPathDelegate = new EndOperationDelegate(this.OnEndGetHistoryOnPath);
            }
            if ((this.onGetHistoryOnPathCompletedDelegate == null))
            {
                this.onGetHistoryOnPathCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetHistoryOnPathCompleted);
            }
            base.InvokeAsync(this.onBeginGetHistoryOnPathDelegate, new object[] {
                        credentials,
                        definition,
                        offset,
                        count}, this.onEndGetHistoryOnPathDelegate, this.onGetHistoryOnPathCompletedDelegate, userState);
        }
        
        public GetHistoryOfAlarmPointsResult GetHistoryOfAlarmPoints(ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count)
        {
            return base.Channel.GetHistoryOfAlarmPoints(credentials, ids, from, to, offset, count);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetHistoryOfAlarmPoints(ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetHistoryOfAlarmPoints(credentials, ids, from, to, offset, count, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetHistoryOfAlarmPointsResult EndGetHistoryOfAlarmPoints(System.IAsyncResult result)
        {
            return base.Channel.EndGetHistoryOfAlarmPoints(result);
        }
        
        private System.IAsyncResult OnBeginGetHistoryOfAlarmPoints(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            string[] ids = ((string[])(inValues[1]));
            System.DateTime from = ((System.DateTime)(inValues[2]));
            System.DateTime to = ((System.DateTime)(inValues[3]));
            int offset = ((int)(inValues[4]));
            int count = ((int)(inValues[5]));
            return this.BeginGetHistoryOfAlarmPoints(credentials, ids, from, to, offset, count, callback, asyncState);
        }
        
        private object[] OnEndGetHistoryOfAlarmPoints(System.IAsyncResult result)
        {
            GetHistoryOfAlarmPointsResult retVal = this.EndGetHistoryOfAlarmPoints(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetHistoryOfAlarmPointsCompleted(object state)
        {
            if ((this.GetHistoryOfAlarmPointsCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetHistoryOfAlarmPointsCompleted(this, new GetHistoryOfAlarmPointsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetHistoryOfAlarmPointsAsync(ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count)
        {
            this.GetHistoryOfAlarmPointsAsync(credentials, ids, from, to, offset, count, null);
        }
        
        public void GetHistoryOfAlarmPointsAsync(ServerCredentials credentials, string[] ids, System.DateTime from, System.DateTime to, int offset, int count, object userState)
        {
            if ((this.onBeginGetHistoryOfAlarmPointsDelegate == null))
            {
                this.onBeginGetHistoryOfAlarmPointsDelegate = new BeginOperationDelegate(this.OnBeginGetHistoryOfAlarmPoints);
            }
            if ((this.onEndGetHistoryOfAlarmPointsDelegate == null))
            {
                this.onEndGetHistoryOfAlarmPointsDelegate = new EndOperationDelegate(this.OnEndGetHistoryOfAlarmPoints);
            }
            if ((this.onGetHistoryOfAlarmPointsCompletedDelegate == null))
            {
                this.onGetHistoryOfAlarmPointsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetHistoryOfAlarmPointsCompleted);
            }
            base.InvokeAsync(this.onBeginGetHistoryOfAlarmPointsDelegate, new object[] {
                        credentials,
                        ids,
                        from,
                        to,
                        offset,
                        count}, this.onEndGetHistoryOfAlarmPointsDelegate, this.onGetHistoryOfAlarmPointsCompletedDelegate, userState);
        }
        
        public AlarmRecord[] GetHistoryOfAlarmPoint(out int nextOffset, ServerCredentials credentials, AlarmPointHistoryDefinition definition, int offset, int count)
        {
            return base.Channel.GetHistoryOfAlarmPoint(out nextOffset, credentials, definition, offset, count);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetHistoryOfAlarmPoint(ServerCredentials credentials, AlarmPointHistoryDefinition definition, int offset, int count, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetHistoryOfAlarmPoint(credentials, definition, offset, count, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public AlarmRecord[] EndGetHistoryOfAlarmPoint(out int nextOffset, System.IAsyncResult result)
        {
            return base.Channel.EndGetHistoryOfAlarmPoint(out nextOffset, result);
        }
        
        private System.IAsyncResult OnBeginGetHistoryOfAlarmPoint(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            AlarmPointHistoryDefinition definition = ((AlarmPointHistoryDefinition)(inValues[1]));
            int offset = ((int)(inValues[2]));
            int count = ((int)(inValues[3]));
            return this.BeginGetHistoryOfAlarmPoint(credentials, definition, offset, count, callback, asyncState);
        }
        
        private object[] OnEndGetHistoryOfAlarmPoint(System.IAsyncResult result)
        {
            int nextOffset = this.GetDefaultValueForInitialization<int>();
            AlarmRecord[] retVal = this.EndGetHistoryOfAlarmPoint(out nextOffset, result);
            return new object[] {
                    nextOffset,
                    retVal};
        }
        
        private void OnGetHistoryOfAlarmPointCompleted(object state)
        {
            if ((this.GetHistoryOfAlarmPointCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetHistoryOfAlarmPointCompleted(this, new GetHistoryOfAlarmPointCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetHistoryOfAlarmPointAsync(ServerCredentials credentials, AlarmPointHistoryDefinition definition, int offset, int count)
        {
            this.GetHistoryOfAlarmPointAsync(credentials, definition, offset, count, null);
        }
        
        public void GetHistoryOfAlarmPointAsync(ServerCredentials credentials, AlarmPointHistoryDefinition definition, int offset, int count, object userState)
        {
            if ((this.onBeginGetHistoryOfAlarmPointDelegate == null))
            {
                this.onBeginGetHistoryOfAlarmPointDelegate = new BeginOperationDelegate(this.OnBeginGetHistoryOfAlarmPoint);
            }
            if ((this.onEndGetHistoryOfAlarmPointDelegate == null))
            {
                this.onEndGetHistoryOfAlarmPointDelegate = new EndOperationDelegate(this.OnEndGetHistoryOfAlarmPoint);
            }
            if ((this.onGetHistoryOfAlarmPointCompletedDelegate == null))
            {
                this.onGetHistoryOfAlarmPointCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetHistoryOfAlarmPointCompleted);
            }
            base.InvokeAsync(this.onBeginGetHistoryOfAlarmPointDelegate, new object[] {
                        credentials,
                        definition,
                        offset,
                        count}, this.onEndGetHistoryOfAlarmPointDelegate, this.onGetHistoryOfAlarmPointCompletedDelegate, userState);
        }
        
        public void SetMetadata(ServerCredentials credentials, PathDefinition where, MetadataItem[] metadata)
        {
            base.Channel.SetMetadata(credentials, where, metadata);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSetMetadata(ServerCredentials credentials, PathDefinition where, MetadataItem[] metadata, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginSetMetadata(credentials, where, metadata, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndSetMetadata(System.IAsyncResult result)
        {
            base.Channel.EndSetMetadata(result);
        }
        
        private System.IAsyncResult OnBeginSetMetadata(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            PathDefinition where = ((PathDefinition)(inValues[1]));
            MetadataItem[] metadata = ((MetadataItem[])(inValues[2]));
            return this.BeginSetMetadata(credentials, where, metadata, callback, asyncState);
        }
        
        private object[] OnEndSetMetadata(System.IAsyncResult result)
        {
            this.EndSetMetadata(result);
            return null;
        }
        
        private void OnSetMetadataCompleted(object state)
        {
            if ((this.SetMetadataCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SetMetadataCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetMetadataAsync(ServerCredentials credentials, PathDefinition where, MetadataItem[] metadata)
        {
            this.SetMetadataAsync(credentials, where, metadata, null);
        }
        
        public void SetMetadataAsync(ServerCredentials credentials, PathDefinition where, MetadataItem[] metadata, object userState)
        {
            if ((this.onBeginSetMetadataDelegate == null))
            {
                this.onBeginSetMetadataDelegate = new BeginOperationDelegate(this.OnBeginSetMetadata);
            }
            if ((this.onEndSetMetadataDelegate == null))
            {
                this.onEndSetMetadataDelegate = new EndOperationDelegate(this.OnEndSetMetadata);
            }
            if ((this.onSetMetadataCompletedDelegate == null))
            {
                this.onSetMetadataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetMetadataCompleted);
            }
            base.InvokeAsync(this.onBeginSetMetadataDelegate, new object[] {
                        credentials,
                        where,
                        metadata}, this.onEndSetMetadataDelegate, this.onSetMetadataCompletedDelegate, userState);
        }
        
        public void RemoveMetadata(ServerCredentials credentials, PathDefinition where, string[] keys)
        {
            base.Channel.RemoveMetadata(credentials, where, keys);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveMetadata(ServerCredentials credentials, PathDefinition where, string[] keys, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginRemoveMetadata(credentials, where, keys, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveMetadata(System.IAsyncResult result)
        {
            base.Channel.EndRemoveMetadata(result);
        }
        
        private System.IAsyncResult OnBeginRemoveMetadata(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            PathDefinition where = ((PathDefinition)(inValues[1]));
            string[] keys = ((string[])(inValues[2]));
            return this.BeginRemoveMetadata(credentials, where, keys, callback, asyncState);
        }
        
        private object[] OnEndRemoveMetadata(System.IAsyncResult result)
        {
            this.EndRemoveMetadata(result);
            return null;
        }
        
        private void OnRemoveMetadataCompleted(object state)
        {
            if ((this.RemoveMetadataCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RemoveMetadataCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveMetadataAsync(ServerCredentials credentials, PathDefinition where, string[] keys)
        {
            this.RemoveMetadataAsync(credentials, where, keys, null);
        }
        
        public void RemoveMetadataAsync(ServerCredentials credentials, PathDefinition where, string[] keys, object userState)
        {
            if ((this.onBeginRemoveMetadataDelegate == null))
            {
                this.onBeginRemoveMetadataDelegate = new BeginOperationDelegate(this.OnBeginRemoveMetadata);
            }
            if ((this.onEndRemoveMetadataDelegate == null))
            {
                this.onEndRemoveMetadataDelegate = new EndOperationDelegate(this.OnEndRemoveMetadata);
            }
            if ((this.onRemoveMetadataCompletedDelegate == null))
            {
                this.onRemoveMetadataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveMetadataCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveMetadataDelegate, new object[] {
                        credentials,
                        where,
                        keys}, this.onEndRemoveMetadataDelegate, this.onRemoveMetadataCompletedDelegate, userState);
        }
        
        public MetadataChangeItem[] GetChangedMetadata(ServerCredentials credentials, ref string dataIdToken, out bool notFinishedYet)
        {
            return base.Channel.GetChangedMetadata(credentials, ref dataIdToken, out notFinishedYet);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetChangedMetadata(ServerCredentials credentials, ref string dataIdToken, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetChangedMetadata(credentials, ref dataIdToken, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public MetadataChangeItem[] EndGetChangedMetadata(ref string dataIdToken, out bool notFinishedYet, System.IAsyncResult result)
        {
            return base.Channel.EndGetChangedMetadata(ref dataIdToken, out notFinishedYet, result);
        }
        
        private System.IAsyncResult OnBeginGetChangedMetadata(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            string dataIdToken = ((string)(inValues[1]));
            return this.BeginGetChangedMetadata(credentials, ref dataIdToken, callback, asyncState);
        }
        
        private object[] OnEndGetChangedMetadata(System.IAsyncResult result)
        {
            string dataIdToken = this.GetDefaultValueForInitialization<string>();
            bool notFinishedYet = this.GetDefaultValueForInitialization<bool>();
            MetadataChangeItem[] retVal = this.EndGetChangedMetadata(ref dataIdToken, out notFinishedYet, result);
            return new object[] {
                    dataIdToken,
                    notFinishedYet,
                    retVal};
        }
        
        private void OnGetChangedMetadataCompleted(object state)
        {
            if ((this.GetChangedMetadataCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetChangedMetadataCompleted(this, new GetChangedMetadataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetChangedMetadataAsync(ServerCredentials credentials, string dataIdToken)
        {
            this.GetChangedMetadataAsync(credentials, dataIdToken, null);
        }
        
        public void GetChangedMetadataAsync(ServerCredentials credentials, string dataIdToken, object userState)
        {
            if ((this.onBeginGetChangedMetadataDelegate == null))
            {
                this.onBeginGetChangedMetadataDelegate = new BeginOperationDelegate(this.OnBeginGetChangedMetadata);
            }
            if ((this.onEndGetChangedMetadataDelegate == null))
            {
                this.onEndGetChangedMetadataDelegate = new EndOperationDelegate(this.OnEndGetChangedMetadata);
            }
            if ((this.onGetChangedMetadataCompletedDelegate == null))
            {
                this.onGetChangedMetadataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetChangedMetadataCompleted);
            }
            base.InvokeAsync(this.onBeginGetChangedMetadataDelegate, new object[] {
                        credentials,
                        dataIdToken}, this.onEndGetChangedMetadataDelegate, this.onGetChangedMetadataCompletedDelegate, userState);
        }
        
        public Metadata GetMetadataOfPersistentData(ServerCredentials credentials, DataId dataId)
        {
            return base.Channel.GetMetadataOfPersistentData(credentials, dataId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetMetadataOfPersistentData(ServerCredentials credentials, DataId dataId, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetMetadataOfPersistentData(credentials, dataId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Metadata EndGetMetadataOfPersistentData(System.IAsyncResult result)
        {
            return base.Channel.EndGetMetadataOfPersistentData(result);
        }
        
        private System.IAsyncResult OnBeginGetMetadataOfPersistentData(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            DataId dataId = ((DataId)(inValues[1]));
            return this.BeginGetMetadataOfPersistentData(credentials, dataId, callback, asyncState);
        }
        
        private object[] OnEndGetMetadataOfPersistentData(System.IAsyncResult result)
        {
            Metadata retVal = this.EndGetMetadataOfPersistentData(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetMetadataOfPersistentDataCompleted(object state)
        {
            if ((this.GetMetadataOfPersistentDataCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetMetadataOfPersistentDataCompleted(this, new GetMetadataOfPersistentDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetMetadataOfPersistentDataAsync(ServerCredentials credentials, DataId dataId)
        {
            this.GetMetadataOfPersistentDataAsync(credentials, dataId, null);
        }
        
        public void GetMetadataOfPersistentDataAsync(ServerCredentials credentials, DataId dataId, object userState)
        {
            if ((this.onBeginGetMetadataOfPersistentDataDelegate == null))
            {
                this.onBeginGetMetadataOfPersistentDataDelegate = new BeginOperationDelegate(this.OnBeginGetMetadataOfPersistentData);
            }
            if ((this.onEndGetMetadataOfPersistentDataDelegate == null))
            {
                this.onEndGetMetadataOfPersistentDataDelegate = new EndOperationDelegate(this.OnEndGetMetadataOfPersistentData);
            }
            if ((this.onGetMetadataOfPersistentDataCompletedDelegate == null))
            {
                this.onGetMetadataOfPersistentDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetMetadataOfPersistentDataCompleted);
            }
            base.InvokeAsync(this.onBeginGetMetadataOfPersistentDataDelegate, new object[] {
                        credentials,
                        dataId}, this.onEndGetMetadataOfPersistentDataDelegate, this.onGetMetadataOfPersistentDataCompletedDelegate, userState);
        }
        
        public ServerInfo GetServerInfo(ServerCredentials credentials)
        {
            return base.Channel.GetServerInfo(credentials);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetServerInfo(ServerCredentials credentials, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetServerInfo(credentials, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServerInfo EndGetServerInfo(System.IAsyncResult result)
        {
            return base.Channel.EndGetServerInfo(result);
        }
        
        private System.IAsyncResult OnBeginGetServerInfo(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            return this.BeginGetServerInfo(credentials, callback, asyncState);
        }
        
        private object[] OnEndGetServerInfo(System.IAsyncResult result)
        {
            ServerInfo retVal = this.EndGetServerInfo(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetServerInfoCompleted(object state)
        {
            if ((this.GetServerInfoCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetServerInfoCompleted(this, new GetServerInfoCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetServerInfoAsync(ServerCredentials credentials)
        {
            this.GetServerInfoAsync(credentials, null);
        }
        
        public void GetServerInfoAsync(ServerCredentials credentials, object userState)
        {
            if ((this.onBeginGetServerInfoDelegate == null))
            {
                this.onBeginGetServerInfoDelegate = new BeginOperationDelegate(this.OnBeginGetServerInfo);
            }
            if ((this.onEndGetServerInfoDelegate == null))
            {
                this.onEndGetServerInfoDelegate = new EndOperationDelegate(this.OnEndGetServerInfo);
            }
            if ((this.onGetServerInfoCompletedDelegate == null))
            {
                this.onGetServerInfoCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetServerInfoCompleted);
            }
            base.InvokeAsync(this.onBeginGetServerInfoDelegate, new object[] {
                        credentials}, this.onEndGetServerInfoDelegate, this.onGetServerInfoCompletedDelegate, userState);
        }
        
        public ServerInfo GetServerInfoAndReportActivity(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod)
        {
            return base.Channel.GetServerInfoAndReportActivity(credentials, submitterInstanceId, prolongationPeriod);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetServerInfoAndReportActivity(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetServerInfoAndReportActivity(credentials, submitterInstanceId, prolongationPeriod, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServerInfo EndGetServerInfoAndReportActivity(System.IAsyncResult result)
        {
            return base.Channel.EndGetServerInfoAndReportActivity(result);
        }
        
        private System.IAsyncResult OnBeginGetServerInfoAndReportActivity(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            ServerCredentials credentials = ((ServerCredentials)(inValues[0]));
            string submitterInstanceId = ((string)(inValues[1]));
            int prolongationPeriod = ((int)(inValues[2]));
            return this.BeginGetServerInfoAndReportActivity(credentials, submitterInstanceId, prolongationPeriod, callback, asyncState);
        }
        
        private object[] OnEndGetServerInfoAndReportActivity(System.IAsyncResult result)
        {
            ServerInfo retVal = this.EndGetServerInfoAndReportActivity(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetServerInfoAndReportActivityCompleted(object state)
        {
            if ((this.GetServerInfoAndReportActivityCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetServerInfoAndReportActivityCompleted(this, new GetServerInfoAndReportActivityCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetServerInfoAndReportActivityAsync(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod)
        {
            this.GetServerInfoAndReportActivityAsync(credentials, submitterInstanceId, prolongationPeriod, null);
        }
        
        public void GetServerInfoAndReportActivityAsync(ServerCredentials credentials, string submitterInstanceId, int prolongationPeriod, object userState)
        {
            if ((this.onBeginGetServerInfoAndReportActivityDelegate == null))
            {
                this.onBeginGetServerInfoAndReportActivityDelegate = new BeginOperationDelegate(this.OnBeginGetServerInfoAndReportActivity);
            }
            if ((this.onEndGetServerInfoAndReportActivityDelegate == null))
            {
                this.onEndGetServerInfoAndReportActivityDelegate = new EndOperationDelegate(this.OnEndGetServerInfoAndReportActivity);
            }
            if ((this.onGetServerInfoAndReportActivityCompletedDelegate == null))
            {
                this.onGetServerInfoAndReportActivityCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetServerInfoAndReportActivityCompleted);
            }
            base.InvokeAsync(this.onBeginGetServerInfoAndReportActivityDelegate, new object[] {
                        credentials,
                        submitterInstanceId,
                        prolongationPeriod}, this.onEndGetServerInfoAndReportActivityDelegate, this.onGetServerInfoAndReportActivityCompletedDelegate, userState);
        }
        
        public int GetServerVersion()
        {
            return base.Channel.GetServerVersion();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetServerVersion(System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginGetServerVersion(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetServerVersion(System.IAsyncResult result)
        {
            return base.Channel.EndGetServerVersion(result);
        }
        
        private System.IAsyncResult OnBeginGetServerVersion(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginGetServerVersion(callback, asyncState);
        }
        
        private object[] OnEndGetServerVersion(System.IAsyncResult result)
        {
            int retVal = this.EndGetServerVersion(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetServerVersionCompleted(object state)
        {
            if ((this.GetServerVersionCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetServerVersionCompleted(this, new GetServerVersionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetServerVersionAsync()
        {
            this.GetServerVersionAsync(null);
        }
        
        public void GetServerVersionAsync(object userState)
        {
            if ((this.onBeginGetServerVersionDelegate == null))
            {
                this.onBeginGetServerVersionDelegate = new BeginOperationDelegate(this.OnBeginGetServerVersion);
            }
            if ((this.onEndGetServerVersionDelegate == null))
            {
                this.onEndGetServerVersionDelegate = new EndOperationDelegate(this.OnEndGetServerVersion);
            }
            if ((this.onGetServerVersionCompletedDelegate == null))
            {
                this.onGetServerVersionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetServerVersionCompleted);
            }
            base.InvokeAsync(this.onBeginGetServerVersionDelegate, null, this.onEndGetServerVersionDelegate, this.onGetServerVersionCompletedDelegate, userState);
        }
    }
}
