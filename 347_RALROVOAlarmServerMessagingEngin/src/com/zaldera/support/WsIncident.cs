#pragma warning disable 1591

namespace RALROVO.AlarmServer.Messaging.EngineV2.com.zaldera.support {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WsIncidentSoap", Namespace="http://fm.mnt.zalvafen.cz/")]
    public partial class WsIncident : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback AddIncidentECOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public WsIncident() {
            this.Url = "https://support.zaldera.com/ws/mnt/wsincident.asmx";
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
        
        public event AddIncidentECCompletedEventHandler AddIncidentECCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://fm.mnt.zalvafen.cz/AddIncidentEC", RequestNamespace="http://fm.mnt.zalvafen.cz/", ResponseNamespace="http://fm.mnt.zalvafen.cz/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int AddIncidentEC(string accessCode, ImpIncident impIncident, out string[] statusMessages) {
            object[] results = this.Invoke("AddIncidentEC", new object[] {
                        accessCode,
                        impIncident});
            statusMessages = ((string[])(results[1]));
            return ((int)(results[0]));
        }
        
        public void AddIncidentECAsync(string accessCode, ImpIncident impIncident) {
            this.AddIncidentECAsync(accessCode, impIncident, null);
        }
        
        public void AddIncidentECAsync(string accessCode, ImpIncident impIncident, object userState) {
            if ((this.AddIncidentECOperationCompleted == null)) {
                this.AddIncidentECOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddIncidentECOperationCompleted);
            }
            this.InvokeAsync("AddIncidentEC", new object[] {
                        accessCode,
                        impIncident}, this.AddIncidentECOperationCompleted, userState);
        }
        
        private void OnAddIncidentECOperationCompleted(object arg) {
            if ((this.AddIncidentECCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddIncidentECCompleted(this, new AddIncidentECCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fm.mnt.zalvafen.cz/")]
    public partial class ImpIncident {
        
        private string localityCodeField;
        
        private string subjectField;
        
        private string descriptionField;

        public string LocalityCode {
            get {
                return this.localityCodeField;
            }
            set {
                this.localityCodeField = value;
            }
        }
        
        public string Subject {
            get {
                return this.subjectField;
            }
            set {
                this.subjectField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void AddIncidentECCompletedEventHandler(object sender, AddIncidentECCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AddIncidentECCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal AddIncidentECCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        public string[] statusMessages {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[1]));
            }
        }
    }
}

#pragma warning restore 1591
