namespace RALROVO.Core.ServerMonitor.Client {
    using System.ServiceModel;
    using System;
    using System.Security.Principal;
    using System.Net.Security;
    using RALROVO.Core.ServerMonitor.Shared;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DataRetrievalClient : System.ServiceModel.ClientBase<RALROVO.Core.ServerMonitor.Client.IDataRetrieval>, RALROVO.Core.ServerMonitor.Client.IDataRetrieval {

        private System.ServiceModel.ClientBase<IDataRetrieval>.BeginOperationDelegate onBeginGetAllDataDelegate;

        private System.ServiceModel.ClientBase<IDataRetrieval>.EndOperationDelegate onEndGetAllDataDelegate;

        private System.Threading.SendOrPostCallback onGetAllDataCompletedDelegate;

        public DataRetrievalClient() {
        }
        
        public DataRetrievalClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DataRetrievalClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DataRetrievalClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DataRetrievalClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<GetAllDataCompletedEventArgs> GetAllDataCompleted;
        
        public RALROVO.Core.ServerMonitor.Shared.ServerInfo GetAllData(string user, string password) {
            return base.Channel.GetAllData(user, password);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAllData(string user, string password, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAllData(user, password, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RALROVO.Core.ServerMonitor.Shared.ServerInfo EndGetAllData(System.IAsyncResult result) {
            return base.Channel.EndGetAllData(result);
        }
        
        private System.IAsyncResult OnBeginGetAllData(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string user = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            return this.BeginGetAllData(user, password, callback, asyncState);
        }
        
        private object[] OnEndGetAllData(System.IAsyncResult result) {
            RALROVO.Core.ServerMonitor.Shared.ServerInfo retVal = this.EndGetAllData(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetAllDataCompleted(object state) {
            if ((this.GetAllDataCompleted != null)) {
                System.ServiceModel.ClientBase<IDataRetrieval>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IDataRetrieval>.InvokeAsyncCompletedEventArgs)(state));
                this.GetAllDataCompleted(this, new GetAllDataCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAllDataAsync(string user, string password) {
            this.GetAllDataAsync(user, password, null);
        }
        
        public void GetAllDataAsync(string user, string password, object userState) {
            if ((this.onBeginGetAllDataDelegate == null)) {
                this.onBeginGetAllDataDelegate = new System.ServiceModel.ClientBase<IDataRetrieval>.BeginOperationDelegate(this.OnBeginGetAllData);
            }
            if ((this.onEndGetAllDataDelegate == null)) {
                this.onEndGetAllDataDelegate = new System.ServiceModel.ClientBase<IDataRetrieval>.EndOperationDelegate(this.OnEndGetAllData);
            }
            if ((this.onGetAllDataCompletedDelegate == null)) {
                this.onGetAllDataCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAllDataCompleted);
            }
            base.InvokeAsync(this.onBeginGetAllDataDelegate, new object[] {
                        user,
                        password}, this.onEndGetAllDataDelegate, this.onGetAllDataCompletedDelegate, userState);
        }
    }
}
