namespace RALROVO.AlvoTix.Engine.TorsaRix
{
    using System;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="HistoryAccess", Namespace="http://dev.scada-vendor.example/esgdb_HTTP")]
    public class HistoryDbAccessService : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public int CallTimeout = 90000;
        
        private System.Threading.SendOrPostCallback SaveDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetParticularDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckCredentialsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ServerAliveOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllVariablesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetVariablesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetVariableStatsOperationCompleted;

        private System.Threading.SendOrPostCallback GetServerVersionOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        public HistoryDbAccessService()
        {
            this.Url = "http://192.168.1.150:9876/TorsaRixAccess";
            if ((this.IsLocalFileSystemWebService(this.Url) == true))
            {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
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
        
        public event SaveDataCompletedEventHandler SaveDataCompleted;
        
        public event GetDataCompletedEventHandler GetDataCompleted;
        
        public event GetParticularDataCompletedEventHandler GetParticularDataCompleted;
        
        public event CheckCredentialsCompletedEventHandler CheckCredentialsCompleted;
        
        public event ServerAliveCompletedEventHandler ServerAliveCompleted;
        
        public event GetAllVariablesCompletedEventHandler GetAllVariablesCompleted;
        
        public event GetVariablesCompletedEventHandler GetVariablesCompleted;
        
        public event GetVariableStatsCompletedEventHandler GetVariableStatsCompleted;
        
        public event GetServerVersionCompletedEventHandler GetServerVersionCompleted;

        private object[] CallWithTimeout(TimeSpan timeout, string methodName, object[] parameters)
        {

            System.Threading.Thread threadToKill = null;
            object[] resultObjects = null;

            Action<int> wrappedAction = (int value) =>
            {
                threadToKill = System.Threading.Thread.CurrentThread;
                resultObjects = Invoke(methodName, parameters);
            };

            IAsyncResult result = wrappedAction.BeginInvoke(0, null, null);
            if (result.AsyncWaitHandle.WaitOne((int)timeout.TotalMilliseconds, false))
            {
                wrappedAction.EndInvoke(result);
            }
            else
            {
                threadToKill.Abort();
                throw new TimeoutException();
            }

            return resultObjects;
        }

        private object[] MyInvoke(string methodName, object[] parameters)
        {
            return CallWithTimeout(TimeSpan.FromMilliseconds(CallTimeout), methodName, parameters);
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-vendor.example/esgdb/HistoryDbAccess/SaveData", RequestNamespace="http://dev.scada-vendor.example/esgdb", ResponseNamespace="http://dev.scada-vendor.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveData(Credentials credentials, [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] ValueRecord[] records, out int SaveDataResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool SaveDataResultSpecified) {
            object[] results = this.MyInvoke("SaveData", new object[] {
                        credentials,
                        records});
            SaveDataResult = ((int)(results[0]));
            SaveDataResultSpecified = ((bool)(results[1]));
        }
        
        public void SaveDataAsync(Credentials credentials, ValueRecord[] records) {
            this.SaveDataAsync(credentials, records, null);
        }
        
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
        
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-vendor.example/esgdb/HistoryDbAccess/GetData", RequestNamespace="http://dev.scada-vendor.example/esgdb", ResponseNamespace="http://dev.scada-vendor.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Mvr[] GetData(Credentials credentials, [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfKeyValuePair", Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")] [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared", NestingLevel=1)] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] KeyValuePair[][] variablesKey, System.DateTime utcFrom, [System.Xml.Serialization.XmlIgnoreAttribute()] bool utcFromSpecified, System.DateTime utcTo, [System.Xml.Serialization.XmlIgnoreAttribute()] bool utcToSpecified, int variableOffset, [System.Xml.Serialization.XmlIgnoreAttribute()] bool variableOffsetSpecified, int variableCount, [System.Xml.Serialization.XmlIgnoreAttribute()] bool variableCountSpecified, int valueOffset, [System.Xml.Serialization.XmlIgnoreAttribute()] bool valueOffsetSpecified, int valueCount, [System.Xml.Serialization.XmlIgnoreAttribute()] bool valueCountSpecified, out int nextVariableOffset, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool nextVariableOffsetSpecified, out int nextValueOffset, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool nextValueOffsetSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out string returnCode) {
            object[] results = this.MyInvoke("GetData", new object[] {
                        credentials,
                        variablesKey,
                        utcFrom,
                        utcFromSpecified,
                        utcTo,
                        utcToSpecified,
                        variableOffset,
                        variableOffsetSpecified,
                        variableCount,
                        variableCountSpecified,
                        valueOffset,
                        valueOffsetSpecified,
                        valueCount,
                        valueCountSpecified});
            nextVariableOffset = ((int)(results[1]));
            nextVariableOffsetSpecified = ((bool)(results[2]));
            nextValueOffset = ((int)(results[3]));
            nextValueOffsetSpecified = ((bool)(results[4]));
            returnCode = ((string)(results[5]));
            return ((Mvr[])(results[0]));
        }
        
        public void GetDataAsync(Credentials credentials, KeyValuePair[][] variablesKey, System.DateTime utcFrom, bool utcFromSpecified, System.DateTime utcTo, bool utcToSpecified, int variableOffset, bool variableOffsetSpecified, int variableCount, bool variableCountSpecified, int valueOffset, bool valueOffsetSpecified, int valueCount, bool valueCountSpecified) {
            this.GetDataAsync(credentials, variablesKey, utcFrom, utcFromSpecified, utcTo, utcToSpecified, variableOffset, variableOffsetSpecified, variableCount, variableCountSpecified, valueOffset, valueOffsetSpecified, valueCount, valueCountSpecified, null);
        }
        
        public void GetDataAsync(Credentials credentials, KeyValuePair[][] variablesKey, System.DateTime utcFrom, bool utcFromSpecified, System.DateTime utcTo, bool utcToSpecified, int variableOffset, bool variableOffsetSpecified, int variableCount, bool variableCountSpecified, int valueOffset, bool valueOffsetSpecified, int valueCount, bool valueCountSpecified, object userState) {
            if ((this.GetDataOperationCompleted == null)) {
                this.GetDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDataOperationCompleted);
            }
            this.InvokeAsync("GetData", new object[] {
                        credentials,
                        variablesKey,
                        utcFrom,
                        utcFromSpecified,
                        utcTo,
                        utcToSpecified,
                        variableOffset,
                        variableOffsetSpecified,
                        variableCount,
                        variableCountSpecified,
                        valueOffset,
                        valueOffsetSpecified,
                        valueCount,
                        valueCountSpecified}, this.GetDataOperationCompleted, userState);
        }
        
        private void OnGetDataOperationCompleted(object arg) {
            if ((this.GetDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDataCompleted(this, new GetDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-vendor.example/esgdb/HistoryDbAccess/GetParticularData", RequestNamespace="http://dev.scada-vendor.example/esgdb", ResponseNamespace="http://dev.scada-vendor.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Mvr[] GetParticularData(Credentials credentials, [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared", NestingLevel=1)] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfKeyValuePair", Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")] KeyValuePair[][] variableKeys, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<System.DateTime> referenceTime, [System.Xml.Serialization.XmlIgnoreAttribute()] bool referenceTimeSpecified, ParticularDataSpecification dataSpecification, [System.Xml.Serialization.XmlIgnoreAttribute()] bool dataSpecificationSpecified, int variableOffset, [System.Xml.Serialization.XmlIgnoreAttribute()] bool variableOffsetSpecified, int variableCount, [System.Xml.Serialization.XmlIgnoreAttribute()] bool variableCountSpecified, out int nextVariableOffset, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool nextVariableOffsetSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out string returnCode) {
            object[] results = this.MyInvoke("GetParticularData", new object[] {
                        credentials,
                        variableKeys,
                        referenceTime,
                        referenceTimeSpecified,
                        dataSpecification,
                        dataSpecificationSpecified,
                        variableOffset,
                        variableOffsetSpecified,
                        variableCount,
                        variableCountSpecified});
            nextVariableOffset = ((int)(results[1]));
            nextVariableOffsetSpecified = ((bool)(results[2]));
            returnCode = ((string)(results[3]));
            return ((Mvr[])(results[0]));
        }
        
        public void GetParticularDataAsync(Credentials credentials, KeyValuePair[][] variableKeys, System.Nullable<System.DateTime> referenceTime, bool referenceTimeSpecified, ParticularDataSpecification dataSpecification, bool dataSpecificationSpecified, int variableOffset, bool variableOffsetSpecified, int variableCount, bool variableCountSpecified) {
            this.GetParticularDataAsync(credentials, variableKeys, referenceTime, referenceTimeSpecified, dataSpecification, dataSpecificationSpecified, variableOffset, variableOffsetSpecified, variableCount, variableCountSpecified, null);
        }
        
        public void GetParticularDataAsync(Credentials credentials, KeyValuePair[][] variableKeys, System.Nullable<System.DateTime> referenceTime, bool referenceTimeSpecified, ParticularDataSpecification dataSpecification, bool dataSpecificationSpecified, int variableOffset, bool variableOffsetSpecified, int variableCount, bool variableCountSpecified, object userState) {
            if ((this.GetParticularDataOperationCompleted == null)) {
                this.GetParticularDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetParticularDataOperationCompleted);
            }
            this.InvokeAsync("GetParticularData", new object[] {
                        credentials,
                        variableKeys,
                        referenceTime,
                        referenceTimeSpecified,
                        dataSpecification,
                        dataSpecificationSpecified,
                        variableOffset,
                        variableOffsetSpecified,
                        variableCount,
                        variableCountSpecified}, this.GetParticularDataOperationCompleted, userState);
        }
        
        private void OnGetParticularDataOperationCompleted(object arg) {
            if ((this.GetParticularDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetParticularDataCompleted(this, new GetParticularDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-vendor.example/esgdb/HistoryDbAccess/CheckCredentials", RequestNamespace="http://dev.scada-vendor.example/esgdb", ResponseNamespace="http://dev.scada-vendor.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CheckCredentials(Credentials credentials, out bool CheckCredentialsResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool CheckCredentialsResultSpecified) {
            object[] results = this.MyInvoke("CheckCredentials", new object[] {
                        credentials});
            CheckCredentialsResult = ((bool)(results[0]));
            CheckCredentialsResultSpecified = ((bool)(results[1]));
        }
        
        public void CheckCredentialsAsync(Credentials credentials) {
            this.CheckCredentialsAsync(credentials, null);
        }
        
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
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-vendor.example/esgdb/HistoryDbAccess/ServerAlive", RequestNamespace="http://dev.scada-vendor.example/esgdb", ResponseNamespace="http://dev.scada-vendor.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ServerAlive(out bool ServerAliveResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool ServerAliveResultSpecified) {
            object[] results = this.MyInvoke("ServerAlive", new object[0]);
            ServerAliveResult = ((bool)(results[0]));
            ServerAliveResultSpecified = ((bool)(results[1]));
        }
        
        public void ServerAliveAsync() {
            this.ServerAliveAsync(null);
        }
        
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
        
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-vendor.example/esgdb/HistoryDbAccess/GetAllVariables", RequestNamespace="http://dev.scada-vendor.example/esgdb", ResponseNamespace="http://dev.scada-vendor.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public VariableDescription[] GetAllVariables(Credentials credentials, int offset, [System.Xml.Serialization.XmlIgnoreAttribute()] bool offsetSpecified, int count, [System.Xml.Serialization.XmlIgnoreAttribute()] bool countSpecified, out bool moreDataAvailable, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool moreDataAvailableSpecified) {
            object[] results = this.MyInvoke("GetAllVariables", new object[] {
                        credentials,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified});
            moreDataAvailable = ((bool)(results[1]));
            moreDataAvailableSpecified = ((bool)(results[2]));
            return ((VariableDescription[])(results[0]));
        }
        
        public void GetAllVariablesAsync(Credentials credentials, int offset, bool offsetSpecified, int count, bool countSpecified) {
            this.GetAllVariablesAsync(credentials, offset, offsetSpecified, count, countSpecified, null);
        }
        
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
        
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-vendor.example/esgdb/HistoryDbAccess/GetVariables", RequestNamespace="http://dev.scada-vendor.example/esgdb", ResponseNamespace="http://dev.scada-vendor.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public VariableDescription[] GetVariables(Credentials credentials, [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared", NestingLevel=1)] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfKeyValuePair", Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")] KeyValuePair[][] variableKeys, int offset, [System.Xml.Serialization.XmlIgnoreAttribute()] bool offsetSpecified, int count, [System.Xml.Serialization.XmlIgnoreAttribute()] bool countSpecified, out int nextOffset, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool nextOffsetSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out string returnCode) {
            object[] results = this.MyInvoke("GetVariables", new object[] {
                        credentials,
                        variableKeys,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified});
            nextOffset = ((int)(results[1]));
            nextOffsetSpecified = ((bool)(results[2]));
            returnCode = ((string)(results[3]));
            return ((VariableDescription[])(results[0]));
        }
        
        public void GetVariablesAsync(Credentials credentials, KeyValuePair[][] variableKeys, int offset, bool offsetSpecified, int count, bool countSpecified) {
            this.GetVariablesAsync(credentials, variableKeys, offset, offsetSpecified, count, countSpecified, null);
        }
        
        public void GetVariablesAsync(Credentials credentials, KeyValuePair[][] variableKeys, int offset, bool offsetSpecified, int count, bool countSpecified, object userState) {
            if ((this.GetVariablesOperationCompleted == null)) {
                this.GetVariablesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVariablesOperationCompleted);
            }
            this.InvokeAsync("GetVariables", new object[] {
                        credentials,
                        variableKeys,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified}, this.GetVariablesOperationCompleted, userState);
        }
        
        private void OnGetVariablesOperationCompleted(object arg) {
            if ((this.GetVariablesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVariablesCompleted(this, new GetVariablesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
        [return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-vendor.example/esgdb/HistoryDbAccess/GetVariableStats", RequestNamespace="http://dev.scada-vendor.example/esgdb", ResponseNamespace="http://dev.scada-vendor.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public VariableStatistics[] GetVariableStats(Credentials credentials, [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfKeyValuePair", Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")] [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared", NestingLevel=1)] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] KeyValuePair[][] variableKeys, int offset, [System.Xml.Serialization.XmlIgnoreAttribute()] bool offsetSpecified, int count, [System.Xml.Serialization.XmlIgnoreAttribute()] bool countSpecified, out int nextOffset, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool nextOffsetSpecified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out string returnCode) {
            object[] results = this.MyInvoke("GetVariableStats", new object[] {
                        credentials,
                        variableKeys,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified});
            nextOffset = ((int)(results[1]));
            nextOffsetSpecified = ((bool)(results[2]));
            returnCode = ((string)(results[3]));
            return ((VariableStatistics[])(results[0]));
        }
        
        public void GetVariableStatsAsync(Credentials credentials, KeyValuePair[][] variableKeys, int offset, bool offsetSpecified, int count, bool countSpecified) {
            this.GetVariableStatsAsync(credentials, variableKeys, offset, offsetSpecified, count, countSpecified, null);
        }
        
        public void GetVariableStatsAsync(Credentials credentials, KeyValuePair[][] variableKeys, int offset, bool offsetSpecified, int count, bool countSpecified, object userState) {
            if ((this.GetVariableStatsOperationCompleted == null)) {
                this.GetVariableStatsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVariableStatsOperationCompleted);
            }
            this.InvokeAsync("GetVariableStats", new object[] {
                        credentials,
                        variableKeys,
                        offset,
                        offsetSpecified,
                        count,
                        countSpecified}, this.GetVariableStatsOperationCompleted, userState);
        }
        
        private void OnGetVariableStatsOperationCompleted(object arg) {
            if ((this.GetVariableStatsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVariableStatsCompleted(this, new GetVariableStatsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://dev.scada-vendor.example/esgdb/HistoryDbAccess/GetServerVersion", RequestNamespace="http://dev.scada-vendor.example/esgdb", ResponseNamespace="http://dev.scada-vendor.example/esgdb", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void GetServerVersion(out int GetServerVersionResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool GetServerVersionResultSpecified) {
            object[] results = this.MyInvoke("GetServerVersion", new object[0]);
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
