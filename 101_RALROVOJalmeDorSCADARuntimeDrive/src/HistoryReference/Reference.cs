namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix.HistoryReference {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4016")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="HistoryAccess", Namespace="http://tempuri.org/")]
    public partial class HistoryDbAccessService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SaveDataOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public HistoryDbAccessService() {
            this.Url = global::RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix.Properties.Settings.Default.RALROVO_JalmeDor_SCADA_Runtime_Drivers_Shared_TorsaRix_HistoryReference_HistoryDbAccessService;
            if (this.IsLocalFileSystemWebService(this.Url)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((this.IsLocalFileSystemWebService(base.Url) 
                            && (!this.useDefaultCredentialsSetExplicitly) 
                            && (!this.IsLocalFileSystemWebService(value)))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        /// <remarks/>
        public event SaveDataCompletedEventHandler SaveDataCompleted;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://historydb.example/esgdb/HistoryDbAccess/SaveData", RequestNamespace="http://historydb.example/esgdb", ResponseNamespace="http://historydb.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveData(Credentials credentials, [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] ValueRecord[] records, out int SaveDataResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool SaveDataResultSpecified) {
            object[] results = this.Invoke("SaveData", new object[] {
                        credentials,
                        records});
            SaveDataResult = ((int)(results[0]));
            SaveDataResultSpecified = ((bool)(results[1]));
        }
        
        /// <remarks/>
        public void SaveDataAsync(Credentials credentials, ValueRecord[] records) {
            this.SaveDataAsync(credentials, records, null);
        }
        
        /// <remarks/>
        public void SaveDataAsync(Credentials credentials, ValueRecord[] records, object userState) {
            if ((this.SaveDataOperationCompleted == null)) {
                this.SaveDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveDataOperationCompleted);
            }
            this.InvokeAsync("SaveData", new object[] {
                        credentials,
                        records}, this.SaveDataOperationCompleted, userState);
        }
        
        private void OnSaveDataOperationCompleted(object arg) {
            if ((this.SaveDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveDataCompleted(this, new SaveDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        private System.Threading.SendOrPostCallback GetVariablesArrayDataOperationCompleted;

        /// <remarks/>
        public event GetVariablesArrayDataCompletedEventHandler GetVariablesArrayDataCompleted;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://historydb.example/esgdb/HistoryDbAccess/GetVariablesArrayData", RequestNamespace="http://historydb.example/esgdb", ResponseNamespace="http://historydb.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfValueRecord", Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared", NestingLevel=1)]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public ValueRecord[][] GetVariablesArrayData(Credentials credentials, [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared", NestingLevel=1)] [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfKeyValuePair", Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix.HistoryReference.KeyValuePair[][] variablesKey, System.DateTime utcFrom, [System.Xml.Serialization.XmlIgnoreAttribute()] bool utcFromSpecified, System.DateTime utcTo, [System.Xml.Serialization.XmlIgnoreAttribute()] bool utcToSpecified, int offset, [System.Xml.Serialization.XmlIgnoreAttribute()] bool offsetSpecified, int count, [System.Xml.Serialization.XmlIgnoreAttribute()] bool countSpecified, out bool moreDataAvailable, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool moreDataAvailableSpecified) {
            object[] results = this.Invoke("GetVariablesArrayData", new object[] {
                        credentials,
                        variablesKey,
                        utcFrom,
                        utcFromSpecified,
                        utcTo,
                        utcToSpecified,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified});
            moreDataAvailable = ((bool)(results[1]));
            moreDataAvailableSpecified = ((bool)(results[2]));
            return ((ValueRecord[][])(results[0]));
        }
        
        /// <remarks/>
        public void GetVariablesArrayDataAsync(Credentials credentials, RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix.HistoryReference.KeyValuePair[][] variablesKey, System.DateTime utcFrom, bool utcFromSpecified, System.DateTime utcTo, bool utcToSpecified, int offset, bool offsetSpecified, int count, bool countSpecified) {
            this.GetVariablesArrayDataAsync(credentials, variablesKey, utcFrom, utcFromSpecified, utcTo, utcToSpecified, offset, offsetSpecified, count, countSpecified, null);
        }
        
        /// <remarks/>
        public void GetVariablesArrayDataAsync(Credentials credentials, RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix.HistoryReference.KeyValuePair[][] variablesKey, System.DateTime utcFrom, bool utcFromSpecified, System.DateTime utcTo, bool utcToSpecified, int offset, bool offsetSpecified, int count, bool countSpecified, object userState) {
            if ((this.GetVariablesArrayDataOperationCompleted == null)) {
                this.GetVariablesArrayDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVariablesArrayDataOperationCompleted);
            }
            this.InvokeAsync("GetVariablesArrayData", new object[] {
                        credentials,
                        variablesKey,
                        utcFrom,
                        utcFromSpecified,
                        utcTo,
                        utcToSpecified,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified}, this.GetVariablesArrayDataOperationCompleted, userState);
        }
        
        private void OnGetVariablesArrayDataOperationCompleted(object arg) {
            if ((this.GetVariablesArrayDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVariablesArrayDataCompleted(this, new GetVariablesArrayDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        private System.Threading.SendOrPostCallback CheckCredentialsOperationCompleted;

        /// <remarks/>
        public event CheckCredentialsCompletedEventHandler CheckCredentialsCompleted;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://historydb.example/esgdb/HistoryDbAccess/CheckCredentials", RequestNamespace="http://historydb.example/esgdb", ResponseNamespace="http://historydb.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CheckCredentials(Credentials credentials, out bool CheckCredentialsResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool CheckCredentialsResultSpecified) {
            object[] results = this.Invoke("CheckCredentials", new object[] {
                        credentials});
            CheckCredentialsResult = ((bool)(results[0]));
            CheckCredentialsResultSpecified = ((bool)(results[1]));
        }
        
        /// <remarks/>
        public void CheckCredentialsAsync(Credentials credentials) {
            this.CheckCredentialsAsync(credentials, null);
        }
        
        /// <remarks/>
        public void CheckCredentialsAsync(Credentials credentials, object userState) {
            if ((this.CheckCredentialsOperationCompleted == null)) {
                this.CheckCredentialsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckCredentialsOperationCompleted);
            }
            this.InvokeAsync("CheckCredentials", new object[] {
                        credentials}, this.CheckCredentialsOperationCompleted, userState);
        }
        
        private void OnCheckCredentialsOperationCompleted(object arg) {
            if ((this.CheckCredentialsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckCredentialsCompleted(this, new CheckCredentialsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        private System.Threading.SendOrPostCallback ServerAliveOperationCompleted;

        /// <remarks/>
        public event ServerAliveCompletedEventHandler ServerAliveCompleted;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://historydb.example/esgdb/HistoryDbAccess/ServerAlive", RequestNamespace="http://historydb.example/esgdb", ResponseNamespace="http://historydb.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ServerAlive(out bool ServerAliveResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool ServerAliveResultSpecified) {
            object[] results = this.Invoke("ServerAlive", new object[0]);
            ServerAliveResult = ((bool)(results[0]));
            ServerAliveResultSpecified = ((bool)(results[1]));
        }
        
        /// <remarks/>
        public void ServerAliveAsync() {
            this.ServerAliveAsync(null);
        }
        
        /// <remarks/>
        public void ServerAliveAsync(object userState) {
            if ((this.ServerAliveOperationCompleted == null)) {
                this.ServerAliveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnServerAliveOperationCompleted);
            }
            this.InvokeAsync("ServerAlive", new object[0], this.ServerAliveOperationCompleted, userState);
        }
        
        private void OnServerAliveOperationCompleted(object arg) {
            if ((this.ServerAliveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ServerAliveCompleted(this, new ServerAliveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        private System.Threading.SendOrPostCallback GetAllVariablesOperationCompleted;

        /// <remarks/>
        public event GetAllVariablesCompletedEventHandler GetAllVariablesCompleted;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://historydb.example/esgdb/HistoryDbAccess/GetAllVariables", RequestNamespace="http://historydb.example/esgdb", ResponseNamespace="http://historydb.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public VariableDescription[] GetAllVariables(Credentials credentials, int offset, [System.Xml.Serialization.XmlIgnoreAttribute()] bool offsetSpecified, int count, [System.Xml.Serialization.XmlIgnoreAttribute()] bool countSpecified, out bool moreDataAvailable, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool moreDataAvailableSpecified) {
            object[] results = this.Invoke("GetAllVariables", new object[] {
                        credentials,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified});
            moreDataAvailable = ((bool)(results[1]));
            moreDataAvailableSpecified = ((bool)(results[2]));
            return ((VariableDescription[])(results[0]));
        }
        
        /// <remarks/>
        public void GetAllVariablesAsync(Credentials credentials, int offset, bool offsetSpecified, int count, bool countSpecified) {
            this.GetAllVariablesAsync(credentials, offset, offsetSpecified, count, countSpecified, null);
        }
        
        /// <remarks/>
        public void GetAllVariablesAsync(Credentials credentials, int offset, bool offsetSpecified, int count, bool countSpecified, object userState) {
            if ((this.GetAllVariablesOperationCompleted == null)) {
                this.GetAllVariablesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllVariablesOperationCompleted);
            }
            this.InvokeAsync("GetAllVariables", new object[] {
                        credentials,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified}, this.GetAllVariablesOperationCompleted, userState);
        }
        
        private void OnGetAllVariablesOperationCompleted(object arg) {
            if ((this.GetAllVariablesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllVariablesCompleted(this, new GetAllVariablesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        private System.Threading.SendOrPostCallback ClearDatabaseOperationCompleted;

        /// <remarks/>
        public event ClearDatabaseCompletedEventHandler ClearDatabaseCompleted;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://historydb.example/esgdb/HistoryDbAccess/ClearDatabase", RequestNamespace="http://historydb.example/esgdb", ResponseNamespace="http://historydb.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ClearDatabase(out bool ClearDatabaseResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool ClearDatabaseResultSpecified) {
            object[] results = this.Invoke("ClearDatabase", new object[0]);
            ClearDatabaseResult = ((bool)(results[0]));
            ClearDatabaseResultSpecified = ((bool)(results[1]));
        }
        
        /// <remarks/>
        public void ClearDatabaseAsync() {
            this.ClearDatabaseAsync(null);
        }
        
        /// <remarks/>
        public void ClearDatabaseAsync(object userState) {
            if ((this.ClearDatabaseOperationCompleted == null)) {
                this.ClearDatabaseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnClearDatabaseOperationCompleted);
            }
            this.InvokeAsync("ClearDatabase", new object[0], this.ClearDatabaseOperationCompleted, userState);
        }
        
        private void OnClearDatabaseOperationCompleted(object arg) {
            if ((this.ClearDatabaseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ClearDatabaseCompleted(this, new ClearDatabaseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        private System.Threading.SendOrPostCallback ResetServerOperationCompleted;

        /// <remarks/>
        public event ResetServerCompletedEventHandler ResetServerCompleted;
        
        /// <remarks/>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://historydb.example/esgdb/HistoryDbAccess/ResetServer", RequestNamespace="http://historydb.example/esgdb", ResponseNamespace="http://historydb.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ResetServer(int daysInOneTable, [System.Xml.Serialization.XmlIgnoreAttribute()] bool daysInOneTableSpecified, int minVariablesInTable, [System.Xml.Serialization.XmlIgnoreAttribute()] bool minVariablesInTableSpecified, int maxRecordsPerTable, [System.Xml.Serialization.XmlIgnoreAttribute()] bool maxRecordsPerTableSpecified, out bool ResetServerResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool ResetServerResultSpecified) {
            object[] results = this.Invoke("ResetServer", new object[] {
                        daysInOneTable,
                        daysInOneTableSpecified,
                        minVariablesInTable,
                        minVariablesInTableSpecified,
                        maxRecordsPerTable,
                        maxRecordsPerTableSpecified});
            ResetServerResult = ((bool)(results[0]));
            ResetServerResultSpecified = ((bool)(results[1]));
        }
        
        /// <remarks/>
        public void ResetServerAsync(int daysInOneTable, bool daysInOneTableSpecified, int minVariablesInTable, bool minVariablesInTableSpecified, int maxRecordsPerTable, bool maxRecordsPerTableSpecified) {
            this.ResetServerAsync(daysInOneTable, daysInOneTableSpecified, minVariablesInTable, minVariablesInTableSpecified, maxRecordsPerTable, maxRecordsPerTableSpecified, null);
        }
        
        /// <remarks/>
        public void ResetServerAsync(int daysInOneTable, bool daysInOneTableSpecified, int minVariablesInTable, bool minVariablesInTableSpecified, int maxRecordsPerTable, bool maxRecordsPerTableSpecified, object userState) {
            if ((this.ResetServerOperationCompleted == null)) {
                this.ResetServerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnResetServerOperationCompleted);
            }
            this.InvokeAsync("ResetServer", new object[] {
                        daysInOneTable,
                        daysInOneTableSpecified,
                        minVariablesInTable,
                        minVariablesInTableSpecified,
                        maxRecordsPerTable,
                        maxRecordsPerTableSpecified}, this.ResetServerOperationCompleted, userState);
        }
        
        private void OnResetServerOperationCompleted(object arg) {
            if ((this.ResetServerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ResetServerCompleted(this, new ResetServerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4016")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public partial class Credentials {
        
        private string nameField;
        
        private string passwordField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
    }
}
