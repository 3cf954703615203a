namespace RALROVO.AlvoTix.Engine.AlarmServer {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_IAlarmServerAccess", Namespace="http://dev.scada-server.example/alarm-event-server_HTTP")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AuthenticaionEntityInfo))]
    public class AlarmServerAccess : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SetAlarmChangeOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetAlarmChangesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SaveHistoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetAlarmChangeAsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetChangedStatesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetHistoryOnPathOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetHistoryOfAlarmPointOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetMetadataOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoveMetadataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetChangedMetadataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMetadataOfPersistentDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServerInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServerInfoAndReportActivityOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetServerVersionOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public AlarmServerAccess() {
            this.Url = "http://192.168.1.200:8511/JalmeDorAlarmServer";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event SetAlarmChangeCompletedEventHandler SetAlarmChangeCompleted;
        
        public event SetAlarmChangesCompletedEventHandler SetAlarmChangesCompleted;
        
        public event SaveHistoryCompletedEventHandler SaveHistoryCompleted;
        
        public event SetAlarmChangeAsCompletedEventHandler SetAlarmChangeAsCompleted;
        
        public event GetChangedStatesCompletedEventHandler GetChangedStatesCompleted;
        
        public event GetHistoryOnPathCompletedEventHandler GetHistoryOnPathCompleted;
        
        public event GetHistoryOfAlarmPointCompletedEventHandler GetHistoryOfAlarmPointCompleted;
        
        public event SetMetadataCompletedEventHandler SetMetadataCompleted;
        
        public event RemoveMetadataCompletedEventHandler RemoveMetadataCompleted;
        
        public event GetChangedMetadataCompletedEventHandler GetChangedMetadataCompleted;
        
        public event GetMetadataOfPersistentDataCompletedEventHandler GetMetadataOfPersistentDataCompleted;
        
        public event GetServerInfoCompletedEventHandler GetServerInfoCompleted;
        
        public event GetServerInfoAndReportActivityCompletedEventHandler GetServerInfoAndReportActivityCompleted;
        
        public event GetServerVersionCompletedEventHandler GetServerVersionCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChange", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetAlarmChange(sc credentials, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] AlarmRecord alarmChangeRecord) {
            this.Invoke("SetAlarmChange", new object[] {
                        credentials,
                        alarmChangeRecord});
        }
        
        public void SetAlarmChangeAsync(sc credentials, AlarmRecord alarmChangeRecord) {
            this.SetAlarmChangeAsync(credentials, alarmChangeRecord, null);
        }
        
        public void SetAlarmChangeAsync(sc credentials, AlarmRecord alarmChangeRecord, object userState) {
            if ((this.SetAlarmChangeOperationCompleted == null)) {
                this.SetAlarmChangeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetAlarmChangeOperationCompleted);
            }
            this.InvokeAsync("SetAlarmChange", new object[] {
                        credentials,
                        alarmChangeRecord}, this.SetAlarmChangeOperationCompleted, userState);
        }
        
        private void OnSetAlarmChangeOperationCompleted(object arg) {
            if ((this.SetAlarmChangeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetAlarmChangeCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChanges", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationOnMultipleRecordsResult SetAlarmChanges(
                    sc credentials, 
                    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] AlarmRecord[] alarmChangeRecords) {
            object[] results = this.Invoke("SetAlarmChanges", new object[] {
                        credentials,
                        alarmChangeRecords});
            return ((OperationOnMultipleRecordsResult)(results[0]));
        }
        
        public void SetAlarmChangesAsync(sc credentials, AlarmRecord[] alarmChangeRecords) {
            this.SetAlarmChangesAsync(credentials, alarmChangeRecords, null);
        }
        
        public void SetAlarmChangesAsync(sc credentials, AlarmRecord[] alarmChangeRecords, object userState) {
            if ((this.SetAlarmChangesOperationCompleted == null)) {
                this.SetAlarmChangesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetAlarmChangesOperationCompleted);
            }
            this.InvokeAsync("SetAlarmChanges", new object[] {
                        credentials,
                        alarmChangeRecords}, this.SetAlarmChangesOperationCompleted, userState);
        }
        
        private void OnSetAlarmChangesOperationCompleted(object arg) {
            if ((this.SetAlarmChangesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetAlarmChangesCompleted(this, new SetAlarmChangesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/SaveHistory", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OperationOnMultipleRecordsResult SaveHistory(
                    sc credentials, 
                    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] AlarmRecord[] alarmChangeRecords) {
            object[] results = this.Invoke("SaveHistory", new object[] {
                        credentials,
                        alarmChangeRecords});
            return ((OperationOnMultipleRecordsResult)(results[0]));
        }
        
        public void SaveHistoryAsync(sc credentials, AlarmRecord[] alarmChangeRecords) {
            this.SaveHistoryAsync(credentials, alarmChangeRecords, null);
        }
        
        public void SaveHistoryAsync(sc credentials, AlarmRecord[] alarmChangeRecords, object userState) {
            if ((this.SaveHistoryOperationCompleted == null)) {
                this.SaveHistoryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveHistoryOperationCompleted);
            }
            this.InvokeAsync("SaveHistory", new object[] {
                        credentials,
                        alarmChangeRecords}, this.SaveHistoryOperationCompleted, userState);
        }
        
        private void OnSaveHistoryOperationCompleted(object arg) {
            if ((this.SaveHistoryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveHistoryCompleted(this, new SaveHistoryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/SetAlarmChangeAs", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetAlarmChangeAs(
                    sc credentials, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] UserInfo impersonateUser, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] AlarmRecord alarmChangeRecord) {
            this.Invoke("SetAlarmChangeAs", new object[] {
                        credentials,
                        impersonateUser,
                        alarmChangeRecord});
        }
        
        public void SetAlarmChangeAsAsync(sc credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord) {
            this.SetAlarmChangeAsAsync(credentials, impersonateUser, alarmChangeRecord, null);
        }
        
        public void SetAlarmChangeAsAsync(sc credentials, UserInfo impersonateUser, AlarmRecord alarmChangeRecord, object userState) {
            if ((this.SetAlarmChangeAsOperationCompleted == null)) {
                this.SetAlarmChangeAsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetAlarmChangeAsOperationCompleted);
            }
            this.InvokeAsync("SetAlarmChangeAs", new object[] {
                        credentials,
                        impersonateUser,
                        alarmChangeRecord}, this.SetAlarmChangeAsOperationCompleted, userState);
        }
        
        private void OnSetAlarmChangeAsOperationCompleted(object arg) {
            if ((this.SetAlarmChangeAsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetAlarmChangeAsCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedStates", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public AlarmRecord[] GetChangedStates(
                    sc credentials, 
                    [System.Xml.Serialization.XmlArrayItemAttribute("", Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared.Data", IsNullable=false)] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] AdditionalParameter[] additionalParams, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ref string dataIdToken, 
                    out bool notFinishedYet, 
                    [System.Xml.Serialization.XmlIgnoreAttribute()] out bool notFinishedYetSpecified) {
            object[] results = this.Invoke("GetChangedStates", new object[] {
                        credentials,
                        additionalParams,
                        dataIdToken});
            dataIdToken = ((string)(results[1]));
            notFinishedYet = ((bool)(results[2]));
            notFinishedYetSpecified = ((bool)(results[3]));
            return ((AlarmRecord[])(results[0]));
        }
        
        public void GetChangedStatesAsync(sc credentials, AdditionalParameter[] additionalParams, string dataIdToken) {
            this.GetChangedStatesAsync(credentials, additionalParams, dataIdToken, null);
        }
        
        public void GetChangedStatesAsync(sc credentials, AdditionalParameter[] additionalParams, string dataIdToken, object userState) {
            if ((this.GetChangedStatesOperationCompleted == null)) {
                this.GetChangedStatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetChangedStatesOperationCompleted);
            }
            this.InvokeAsync("GetChangedStates", new object[] {
                        credentials,
                        additionalParams,
                        dataIdToken}, this.GetChangedStatesOperationCompleted, userState);
        }
        
        private void OnGetChangedStatesOperationCompleted(object arg) {
            if ((this.GetChangedStatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetChangedStatesCompleted(this, new GetChangedStatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOnPath", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public AlarmRecord[] GetHistoryOnPath(
                    sc credentials, 
                    TreeHistoryDefinition definition, 
                    int offset, 
                    [System.Xml.Serialization.XmlIgnoreAttribute()] bool offsetSpecified, 
                    int count, 
                    [System.Xml.Serialization.XmlIgnoreAttribute()] bool countSpecified, 
                    out int nextOffset, 
                    [System.Xml.Serialization.XmlIgnoreAttribute()] out bool nextOffsetSpecified) {
            object[] results = this.Invoke("GetHistoryOnPath", new object[] {
                        credentials,
                        definition,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified});
            nextOffset = ((int)(results[1]));
            nextOffsetSpecified = ((bool)(results[2]));
            return ((AlarmRecord[])(results[0]));
        }
        
        public void GetHistoryOnPathAsync(sc credentials, TreeHistoryDefinition definition, int offset, bool offsetSpecified, int count, bool countSpecified) {
            this.GetHistoryOnPathAsync(credentials, definition, offset, offsetSpecified, count, countSpecified, null);
        }
        
        public void GetHistoryOnPathAsync(sc credentials, TreeHistoryDefinition definition, int offset, bool offsetSpecified, int count, bool countSpecified, object userState) {
            if ((this.GetHistoryOnPathOperationCompleted == null)) {
                this.GetHistoryOnPathOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetHistoryOnPathOperationCompleted);
            }
            this.InvokeAsync("GetHistoryOnPath", new object[] {
                        credentials,
                        definition,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified}, this.GetHistoryOnPathOperationCompleted, userState);
        }
        
        private void OnGetHistoryOnPathOperationCompleted(object arg) {
            if ((this.GetHistoryOnPathCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetHistoryOnPathCompleted(this, new GetHistoryOnPathCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/GetHistoryOfAlarmPoint", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public AlarmRecord[] GetHistoryOfAlarmPoint(
                    sc credentials, 
                    AlarmPointHistoryDefinition definition, 
                    int offset, 
                    [System.Xml.Serialization.XmlIgnoreAttribute()] bool offsetSpecified, 
                    int count, 
                    [System.Xml.Serialization.XmlIgnoreAttribute()] bool countSpecified, 
                    out int nextOffset, 
                    [System.Xml.Serialization.XmlIgnoreAttribute()] out bool nextOffsetSpecified) {
            object[] results = this.Invoke("GetHistoryOfAlarmPoint", new object[] {
                        credentials,
                        definition,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified});
            nextOffset = ((int)(results[1]));
            nextOffsetSpecified = ((bool)(results[2]));
            return ((AlarmRecord[])(results[0]));
        }
        
        public void GetHistoryOfAlarmPointAsync(sc credentials, AlarmPointHistoryDefinition definition, int offset, bool offsetSpecified, int count, bool countSpecified) {
            this.GetHistoryOfAlarmPointAsync(credentials, definition, offset, offsetSpecified, count, countSpecified, null);
        }
        
        public void GetHistoryOfAlarmPointAsync(sc credentials, AlarmPointHistoryDefinition definition, int offset, bool offsetSpecified, int count, bool countSpecified, object userState) {
            if ((this.GetHistoryOfAlarmPointOperationCompleted == null)) {
                this.GetHistoryOfAlarmPointOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetHistoryOfAlarmPointOperationCompleted);
            }
            this.InvokeAsync("GetHistoryOfAlarmPoint", new object[] {
                        credentials,
                        definition,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified}, this.GetHistoryOfAlarmPointOperationCompleted, userState);
        }
        
        private void OnGetHistoryOfAlarmPointOperationCompleted(object arg) {
            if ((this.GetHistoryOfAlarmPointCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetHistoryOfAlarmPointCompleted(this, new GetHistoryOfAlarmPointCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/SetMetadata", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SetMetadata(
                    sc credentials, 
                    PathDefinition where, 
                    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared.Data")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] MetadataItem[] metadata) {
            this.Invoke("SetMetadata", new object[] {
                        credentials,
                        where,
                        metadata});
        }
        
        public void SetMetadataAsync(sc credentials, PathDefinition where, MetadataItem[] metadata) {
            this.SetMetadataAsync(credentials, where, metadata, null);
        }
        
        public void SetMetadataAsync(sc credentials, PathDefinition where, MetadataItem[] metadata, object userState) {
            if ((this.SetMetadataOperationCompleted == null)) {
                this.SetMetadataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetMetadataOperationCompleted);
            }
            this.InvokeAsync("SetMetadata", new object[] {
                        credentials,
                        where,
                        metadata}, this.SetMetadataOperationCompleted, userState);
        }
        
        private void OnSetMetadataOperationCompleted(object arg) {
            if ((this.SetMetadataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SetMetadataCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/RemoveMetadata", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void RemoveMetadata(
                    sc credentials, 
                    PathDefinition where, 
                    [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] string[] keys) {
            this.Invoke("RemoveMetadata", new object[] {
                        credentials,
                        where,
                        keys});
        }
        
        public void RemoveMetadataAsync(sc credentials, PathDefinition where, string[] keys) {
            this.RemoveMetadataAsync(credentials, where, keys, null);
        }
        
        public void RemoveMetadataAsync(sc credentials, PathDefinition where, string[] keys, object userState) {
            if ((this.RemoveMetadataOperationCompleted == null)) {
                this.RemoveMetadataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoveMetadataOperationCompleted);
            }
            this.InvokeAsync("RemoveMetadata", new object[] {
                        credentials,
                        where,
                        keys}, this.RemoveMetadataOperationCompleted, userState);
        }
        
        private void OnRemoveMetadataOperationCompleted(object arg) {
            if ((this.RemoveMetadataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoveMetadataCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/GetChangedMetadata", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("", Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared.Data", IsNullable=false)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public MetadataChangeItem[] GetChangedMetadata(
                    sc credentials, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ref string dataIdToken, 
                    out bool notFinishedYet, 
                    [System.Xml.Serialization.XmlIgnoreAttribute()] out bool notFinishedYetSpecified) {
            object[] results = this.Invoke("GetChangedMetadata", new object[] {
                        credentials,
                        dataIdToken});
            dataIdToken = ((string)(results[1]));
            notFinishedYet = ((bool)(results[2]));
            notFinishedYetSpecified = ((bool)(results[3]));
            return ((MetadataChangeItem[])(results[0]));
        }
        
        public void GetChangedMetadataAsync(sc credentials, string dataIdToken) {
            this.GetChangedMetadataAsync(credentials, dataIdToken, null);
        }
        
        public void GetChangedMetadataAsync(sc credentials, string dataIdToken, object userState) {
            if ((this.GetChangedMetadataOperationCompleted == null)) {
                this.GetChangedMetadataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetChangedMetadataOperationCompleted);
            }
            this.InvokeAsync("GetChangedMetadata", new object[] {
                        credentials,
                        dataIdToken}, this.GetChangedMetadataOperationCompleted, userState);
        }
        
        private void OnGetChangedMetadataOperationCompleted(object arg) {
            if ((this.GetChangedMetadataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetChangedMetadataCompleted(this, new GetChangedMetadataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/GetMetadataOfPersist" +
            "entData", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public persistentDataMetadata GetMetadataOfPersistentData(sc credentials, DataId dataId) {
            object[] results = this.Invoke("GetMetadataOfPersistentData", new object[] {
                        credentials,
                        dataId});
            return ((persistentDataMetadata)(results[0]));
        }
        
        public void GetMetadataOfPersistentDataAsync(sc credentials, DataId dataId) {
            this.GetMetadataOfPersistentDataAsync(credentials, dataId, null);
        }
        
        public void GetMetadataOfPersistentDataAsync(sc credentials, DataId dataId, object userState) {
            if ((this.GetMetadataOfPersistentDataOperationCompleted == null)) {
                this.GetMetadataOfPersistentDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMetadataOfPersistentDataOperationCompleted);
            }
            this.InvokeAsync("GetMetadataOfPersistentData", new object[] {
                        credentials,
                        dataId}, this.GetMetadataOfPersistentDataOperationCompleted, userState);
        }
        
        private void OnGetMetadataOfPersistentDataOperationCompleted(object arg) {
            if ((this.GetMetadataOfPersistentDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMetadataOfPersistentDataCompleted(this, new GetMetadataOfPersistentDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfo", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerInfo GetServerInfo(sc credentials) {
            object[] results = this.Invoke("GetServerInfo", new object[] {
                        credentials});
            return ((ServerInfo)(results[0]));
        }
        
        public void GetServerInfoAsync(sc credentials) {
            this.GetServerInfoAsync(credentials, null);
        }
        
        public void GetServerInfoAsync(sc credentials, object userState) {
            if ((this.GetServerInfoOperationCompleted == null)) {
                this.GetServerInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServerInfoOperationCompleted);
            }
            this.InvokeAsync("GetServerInfo", new object[] {
                        credentials}, this.GetServerInfoOperationCompleted, userState);
        }
        
        private void OnGetServerInfoOperationCompleted(object arg) {
            if ((this.GetServerInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetServerInfoCompleted(this, new GetServerInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/GetServerInfoAndRe" +
            "portActivity", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ServerInfo GetServerInfoAndReportActivity(
                    sc credentials, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string submitterInstanceId, 
                    int prolongationPeriod, 
                    [System.Xml.Serialization.XmlIgnoreAttribute()] bool prolongationPeriodSpecified) {
            object[] results = this.Invoke("GetServerInfoAndReportActivity", new object[] {
                        credentials,
                        submitterInstanceId,
                        prolongationPeriod,
                        prolongationPeriodSpecified});
            return ((ServerInfo)(results[0]));
        }
        
        public void GetServerInfoAndReportActivityAsync(sc credentials, string submitterInstanceId, int prolongationPeriod, bool prolongationPeriodSpecified) {
            this.GetServerInfoAndReportActivityAsync(credentials, submitterInstanceId, prolongationPeriod, prolongationPeriodSpecified, null);
        }
        
        public void GetServerInfoAndReportActivityAsync(sc credentials, string submitterInstanceId, int prolongationPeriod, bool prolongationPeriodSpecified, object userState) {
            if ((this.GetServerInfoAndReportActivityOperationCompleted == null)) {
                this.GetServerInfoAndReportActivityOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServerInfoAndReportActivityOperationCompleted);
            }
            this.InvokeAsync("GetServerInfoAndReportActivity", new object[] {
                        credentials,
                        submitterInstanceId,
                        prolongationPeriod,
                        prolongationPeriodSpecified}, this.GetServerInfoAndReportActivityOperationCompleted, userState);
        }
        
        private void OnGetServerInfoAndReportActivityOperationCompleted(object arg) {
            if ((this.GetServerInfoAndReportActivityCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetServerInfoAndReportActivityCompleted(this, new GetServerInfoAndReportActivityCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-server.example/server/alarms-events1.0/IAlarmServerAccess/GetServerVersion", RequestNamespace="http://dev.scada-server.example/server/alarms-events1.0", ResponseNamespace="http://dev.scada-server.example/server/alarms-events1.0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void GetServerVersion(out int GetServerVersionResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool GetServerVersionResultSpecified) {
            object[] results = this.Invoke("GetServerVersion", new object[0]);
            GetServerVersionResult = ((int)(results[0]));
            GetServerVersionResultSpecified = ((bool)(results[1]));
        }
        
        public void GetServerVersionAsync() {
            this.GetServerVersionAsync(null);
        }
        
        public void GetServerVersionAsync(object userState) {
            if ((this.GetServerVersionOperationCompleted == null)) {
                this.GetServerVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetServerVersionOperationCompleted);
            }
            this.InvokeAsync("GetServerVersion", new object[0], this.GetServerVersionOperationCompleted, userState);
        }
        
        private void OnGetServerVersionOperationCompleted(object arg) {
            if ((this.GetServerVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetServerVersionCompleted(this, new GetServerVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
