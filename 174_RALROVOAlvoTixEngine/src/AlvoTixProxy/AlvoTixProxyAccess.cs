namespace RALROVO.AlvoTix.Engine.AlvoTixProxy {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Threading;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    [DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="BasicHttpBinding_IAlvoTixProxy", Namespace="http://proxy.vendor.example/AlvoTixProxy_HTTP")]
    public class AlvoTixProxyAccess : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CreateRuntimeMirrorOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteRuntimeMirrorOperationCompleted;

        private System.Threading.SendOrPostCallback SetDescriptionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetDescriptionsCompressedOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetDataValuesOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetDataValuesCompressedOperationCompleted;
        
        private System.Threading.SendOrPostCallback SetDataValidityOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetChangedValuesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExchangeParametersOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExchangeDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExchangeDataCompressedOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExchangeVariablesDescriptionsAndValuesCompressedOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetRequestedVariablesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetExpiredVariablesOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public AlvoTixProxyAccess() {
            this.Url = global::RALROVO.AlvoTix.Engine.Properties.Settings.Default.RALROVO_AlvoTix_Engine_AlvoTixProxy_AlvoTixProxyAccess;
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
        
        public event CreateRuntimeMirrorCompletedEventHandler CreateRuntimeMirrorCompleted;

        public event DeleteRuntimeMirrorCompletedEventHandler DeleteRuntimeMirrorCompleted;

        public event SetDescriptionsCompletedEventHandler SetDescriptionsCompleted;
        
        public event SetDescriptionsCompressedCompletedEventHandler SetDescriptionsCompressedCompleted;
        
        public event SetDataValuesCompletedEventHandler SetDataValuesCompleted;
        
        public event SetDataValuesCompressedCompletedEventHandler SetDataValuesCompressedCompleted;
        
        public event SetDataValidityCompletedEventHandler SetDataValidityCompleted;
        
        public event GetChangedValuesCompletedEventHandler GetChangedValuesCompleted;
        
        public event ExchangeParametersCompletedEventHandler ExchangeParametersCompleted;
        
        public event ExchangeDataCompletedEventHandler ExchangeDataCompleted;
        
        public event ExchangeDataCompressedCompletedEventHandler ExchangeDataCompressedCompleted;
        
        public event ExchangeVariablesDescriptionsAndValuesCompressedCompletedEventHandler ExchangeVariablesDescriptionsAndValuesCompressedCompleted;
        
        public event GetRequestedVariablesCompletedEventHandler GetRequestedVariablesCompleted;
        
        public event GetExpiredVariablesCompletedEventHandler GetExpiredVariablesCompleted;

        object[] CallWithTimeout(TimeSpan timeout, string methodName, Object[] parameters) {
            Thread threadToKill = null;
            Object[] resultObjects = null;

            Action<int> wrappedAction = (int value) => {
                threadToKill = Thread.CurrentThread;
                resultObjects = this.Invoke(methodName, parameters);
            };

            var ar = wrappedAction.BeginInvoke(0, null, null);
            if (ar.AsyncWaitHandle.WaitOne((int)timeout.TotalMilliseconds, false)) {
                wrappedAction.EndInvoke(ar);
            }
            else {
                threadToKill.Abort();
                throw new TimeoutException();
            }
            return resultObjects;
        }

        object[] MyInvoke(string methodName, Object[] parameters) {
            return this.CallWithTimeout(TimeSpan.FromMilliseconds(90000), methodName, parameters);
        }

        [SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/CreateRuntimeMirror", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CreateRuntimeMirror(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, int clientDataRefreshRate, [System.Xml.Serialization.XmlIgnoreAttribute()] bool clientDataRefreshRateSpecified, int clientRequestTimeout, [System.Xml.Serialization.XmlIgnoreAttribute()] bool clientRequestTimeoutSpecified, int v1, [System.Xml.Serialization.XmlIgnoreAttribute()] bool v1Specified, int v2, [System.Xml.Serialization.XmlIgnoreAttribute()] bool v2Specified, int v3, [System.Xml.Serialization.XmlIgnoreAttribute()] bool v3Specified, int v4, [System.Xml.Serialization.XmlIgnoreAttribute()] bool v4Specified, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string projectName, string project, System.DateTime editSaveTime, [System.Xml.Serialization.XmlIgnoreAttribute()] bool editSaveTimeSpecified, [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")] string[] keys, [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")] string[] values, out bool CreateRuntimeMirrorResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool CreateRuntimeMirrorResultSpecified, out int rtState, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool rtStateSpecified, out bool startInSimpleMode, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool startInSimpleModeSpecified) {
            object[] results = this.MyInvoke("CreateRuntimeMirror", new object[] {
                        sessionId,
                        userName,
                        password,
                        clientDataRefreshRate,
                        clientDataRefreshRateSpecified,
                        clientRequestTimeout,
                        clientRequestTimeoutSpecified,
                        v1,
                        v1Specified,
                        v2,
                        v2Specified,
                        v3,
                        v3Specified,
                        v4,
                        v4Specified,
                        projectName,
                        project,
                        editSaveTime,
                        editSaveTimeSpecified,
                        keys,
                        values});
            CreateRuntimeMirrorResult = ((bool)(results[0]));
            CreateRuntimeMirrorResultSpecified = ((bool)(results[1]));
            rtState = ((int)(results[2]));
            rtStateSpecified = ((bool)(results[3]));
            startInSimpleMode = ((bool)(results[4]));
            startInSimpleModeSpecified = ((bool)(results[5]));
        }
        
        public void CreateRuntimeMirrorAsync(string sessionId, string userName, string password, int clientDataRefreshRate, bool clientDataRefreshRateSpecified, int clientRequestTimeout, bool clientRequestTimeoutSpecified, int v1, bool v1Specified, int v2, bool v2Specified, int v3, bool v3Specified, int v4, bool v4Specified, string projectName, string project, System.DateTime editSaveTime, bool editSaveTimeSpecified, string[] keys, string[] values) {
            this.CreateRuntimeMirrorAsync(sessionId, userName, password, clientDataRefreshRate, clientDataRefreshRateSpecified, clientRequestTimeout, clientRequestTimeoutSpecified, v1, v1Specified, v2, v2Specified, v3, v3Specified, v4, v4Specified, projectName, project, editSaveTime, editSaveTimeSpecified, keys, values, null);
        }
        
        public void CreateRuntimeMirrorAsync(string sessionId, string userName, string password, int clientDataRefreshRate, bool clientDataRefreshRateSpecified, int clientRequestTimeout, bool clientRequestTimeoutSpecified, int v1, bool v1Specified, int v2, bool v2Specified, int v3, bool v3Specified, int v4, bool v4Specified, string projectName, string project, System.DateTime editSaveTime, bool editSaveTimeSpecified, string[] keys, string[] values, object userState) {
            if ((this.CreateRuntimeMirrorOperationCompleted == null)) {
                this.CreateRuntimeMirrorOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateRuntimeMirrorOperationCompleted);
            }
            this.InvokeAsync("CreateRuntimeMirror", new object[] {
                        sessionId,
                        userName,
                        password,
                        clientDataRefreshRate,
                        clientDataRefreshRateSpecified,
                        clientRequestTimeout,
                        clientRequestTimeoutSpecified,
                        v1,
                        v1Specified,
                        v2,
                        v2Specified,
                        v3,
                        v3Specified,
                        v4,
                        v4Specified,
                        projectName,
                        project,
                        editSaveTime,
                        editSaveTimeSpecified,
                        keys,
                        values}, this.CreateRuntimeMirrorOperationCompleted, userState);
        }
        
        private void OnCreateRuntimeMirrorOperationCompleted(object arg) {
            if ((this.CreateRuntimeMirrorCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateRuntimeMirrorCompleted(this, new CreateRuntimeMirrorCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        

        [SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/DeleteRuntimeMirror", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteRuntimeMirror(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, out bool DeleteRuntimeMirrorResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool DeleteRuntimeMirrorResultSpecified) {
            object[] results = this.MyInvoke("DeleteRuntimeMirror", new object[] {
                        sessionId,
                        userName,
                        password});
            DeleteRuntimeMirrorResult = ((bool)(results[0]));
            DeleteRuntimeMirrorResultSpecified = ((bool)(results[1]));
        }
        
        public void DeleteRuntimeMirrorAsync(string sessionId, string userName, string password) {
            this.DeleteRuntimeMirrorAsync(sessionId, userName, password, null);
        }
        
        public void DeleteRuntimeMirrorAsync(string sessionId, string userName, string password, object userState) {
            if ((this.DeleteRuntimeMirrorOperationCompleted == null)) {
                this.DeleteRuntimeMirrorOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteRuntimeMirrorOperationCompleted);
            }
            this.InvokeAsync("DeleteRuntimeMirror", new object[] {
                        sessionId,
                        userName,
                        password}, this.DeleteRuntimeMirrorOperationCompleted, userState);
        }
        
        private void OnDeleteRuntimeMirrorOperationCompleted(object arg) {
            if ((this.DeleteRuntimeMirrorCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteRuntimeMirrorCompleted(this, new DeleteRuntimeMirrorCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/SetDescriptions", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void SetDescriptions(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)] byte[] variableDescriptionList, double lastRequestDuration, [System.Xml.Serialization.XmlIgnoreAttribute()] bool lastRequestDurationSpecified, out bool SetDescriptionsResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool SetDescriptionsResultSpecified, out int waitAfterRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool waitAfterRequestSpecified) {
			object[] results = this.MyInvoke("SetDescriptions", new object[] {
						sessionId,
						userName,
						password,
						variableDescriptionList,
						lastRequestDuration,
						lastRequestDurationSpecified});
			SetDescriptionsResult = ((bool)(results[0]));
			SetDescriptionsResultSpecified = ((bool)(results[1]));
			waitAfterRequest = ((int)(results[2]));
			waitAfterRequestSpecified = ((bool)(results[3]));
		}

		public void SetDescriptionsAsync(string sessionId, string userName, string password, byte[] variableDescriptionList, double lastRequestDuration, bool lastRequestDurationSpecified) {
			this.SetDescriptionsAsync(sessionId, userName, password, variableDescriptionList, lastRequestDuration, lastRequestDurationSpecified, null);
		}

		public void SetDescriptionsAsync(string sessionId, string userName, string password, byte[] variableDescriptionList, double lastRequestDuration, bool lastRequestDurationSpecified, object userState) {
			if ((this.SetDescriptionsOperationCompleted == null)) {
				this.SetDescriptionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetDescriptionsOperationCompleted);
			}
			this.InvokeAsync("SetDescriptions", new object[] {
						sessionId,
						userName,
						password,
						variableDescriptionList,
						lastRequestDuration,
						lastRequestDurationSpecified}, this.SetDescriptionsOperationCompleted, userState);
		}

		private void OnSetDescriptionsOperationCompleted(object arg) {
			if ((this.SetDescriptionsCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.SetDescriptionsCompleted(this, new SetDescriptionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}

		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/SetDescriptionsCompressed", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void SetDescriptionsCompressed(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)] byte[] compressedVariableDescriptionList, double lastRequestDuration, [System.Xml.Serialization.XmlIgnoreAttribute()] bool lastRequestDurationSpecified, out bool SetDescriptionsCompressedResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool SetDescriptionsCompressedResultSpecified, out int waitAfterRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool waitAfterRequestSpecified) {
			object[] results = this.MyInvoke("SetDescriptionsCompressed", new object[] {
						sessionId,
						userName,
						password,
						compressedVariableDescriptionList,
						lastRequestDuration,
						lastRequestDurationSpecified});
			SetDescriptionsCompressedResult = ((bool)(results[0]));
			SetDescriptionsCompressedResultSpecified = ((bool)(results[1]));
			waitAfterRequest = ((int)(results[2]));
			waitAfterRequestSpecified = ((bool)(results[3]));
		}

		public void SetDescriptionsCompressedAsync(string sessionId, string userName, string password, byte[] compressedVariableDescriptionList, double lastRequestDuration, bool lastRequestDurationSpecified) {
			this.SetDescriptionsCompressedAsync(sessionId, userName, password, compressedVariableDescriptionList, lastRequestDuration, lastRequestDurationSpecified, null);
		}

		public void SetDescriptionsCompressedAsync(string sessionId, string userName, string password, byte[] compressedVariableDescriptionList, double lastRequestDuration, bool lastRequestDurationSpecified, object userState) {
			if ((this.SetDescriptionsCompressedOperationCompleted == null)) {
				this.SetDescriptionsCompressedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetDescriptionsCompressedOperationCompleted);
			}
			this.InvokeAsync("SetDescriptionsCompressed", new object[] {
						sessionId,
						userName,
						password,
						compressedVariableDescriptionList,
						lastRequestDuration,
						lastRequestDurationSpecified}, this.SetDescriptionsCompressedOperationCompleted, userState);
		}

		private void OnSetDescriptionsCompressedOperationCompleted(object arg) {
			if ((this.SetDescriptionsCompressedCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.SetDescriptionsCompressedCompleted(this, new SetDescriptionsCompressedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/SetDataValues", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void SetDataValues(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)] byte[] variableImageList, double lastRequestDuration, [System.Xml.Serialization.XmlIgnoreAttribute()] bool lastRequestDurationSpecified, out bool SetDataValuesResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool SetDataValuesResultSpecified, out int waitAfterRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool waitAfterRequestSpecified) {
			object[] results = this.MyInvoke("SetDataValues", new object[] {
						sessionId,
						userName,
						password,
						variableImageList,
						lastRequestDuration,
						lastRequestDurationSpecified});
			SetDataValuesResult = ((bool)(results[0]));
			SetDataValuesResultSpecified = ((bool)(results[1]));
			waitAfterRequest = ((int)(results[2]));
			waitAfterRequestSpecified = ((bool)(results[3]));
		}
		
		public void SetDataValuesAsync(string sessionId, string userName, string password, byte[] variableImageList, double lastRequestDuration, bool lastRequestDurationSpecified) {
			this.SetDataValuesAsync(sessionId, userName, password, variableImageList, lastRequestDuration, lastRequestDurationSpecified, null);
		}
		
		public void SetDataValuesAsync(string sessionId, string userName, string password, byte[] variableImageList, double lastRequestDuration, bool lastRequestDurationSpecified, object userState) {
			if ((this.SetDataValuesOperationCompleted == null)) {
				this.SetDataValuesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetDataValuesOperationCompleted);
			}
			this.InvokeAsync("SetDataValues", new object[] {
						sessionId,
						userName,
						password,
						variableImageList,
						lastRequestDuration,
						lastRequestDurationSpecified}, this.SetDataValuesOperationCompleted, userState);
		}
		
		private void OnSetDataValuesOperationCompleted(object arg) {
			if ((this.SetDataValuesCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.SetDataValuesCompleted(this, new SetDataValuesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/SetDataValuesCompressed", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void SetDataValuesCompressed(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)] byte[] compressedVariableImageList, double lastRequestDuration, [System.Xml.Serialization.XmlIgnoreAttribute()] bool lastRequestDurationSpecified, out bool SetDataValuesCompressedResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool SetDataValuesCompressedResultSpecified, out int waitAfterRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool waitAfterRequestSpecified) {
			object[] results = this.MyInvoke("SetDataValuesCompressed", new object[] {
						sessionId,
						userName,
						password,
						compressedVariableImageList,
						lastRequestDuration,
						lastRequestDurationSpecified});
			SetDataValuesCompressedResult = ((bool)(results[0]));
			SetDataValuesCompressedResultSpecified = ((bool)(results[1]));
			waitAfterRequest = ((int)(results[2]));
			waitAfterRequestSpecified = ((bool)(results[3]));
		}
		
		public void SetDataValuesCompressedAsync(string sessionId, string userName, string password, byte[] compressedVariableImageList, double lastRequestDuration, bool lastRequestDurationSpecified) {
			this.SetDataValuesCompressedAsync(sessionId, userName, password, compressedVariableImageList, lastRequestDuration, lastRequestDurationSpecified, null);
		}
		
		public void SetDataValuesCompressedAsync(string sessionId, string userName, string password, byte[] compressedVariableImageList, double lastRequestDuration, bool lastRequestDurationSpecified, object userState) {
			if ((this.SetDataValuesCompressedOperationCompleted == null)) {
				this.SetDataValuesCompressedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetDataValuesCompressedOperationCompleted);
			}
			this.InvokeAsync("SetDataValuesCompressed", new object[] {
						sessionId,
						userName,
						password,
						compressedVariableImageList,
						lastRequestDuration,
						lastRequestDurationSpecified}, this.SetDataValuesCompressedOperationCompleted, userState);
		}
		
		private void OnSetDataValuesCompressedOperationCompleted(object arg) {
			if ((this.SetDataValuesCompressedCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.SetDataValuesCompressedCompleted(this, new SetDataValuesCompressedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/SetDataValidity", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void SetDataValidity(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, bool dataValid, [System.Xml.Serialization.XmlIgnoreAttribute()] bool dataValidSpecified, out bool SetDataValidityResult, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool SetDataValidityResultSpecified) {
			object[] results = this.MyInvoke("SetDataValidity", new object[] {
						sessionId,
						userName,
						password,
						dataValid,
						dataValidSpecified});
			SetDataValidityResult = ((bool)(results[0]));
			SetDataValidityResultSpecified = ((bool)(results[1]));
		}
		
		public void SetDataValidityAsync(string sessionId, string userName, string password, bool dataValid, bool dataValidSpecified) {
			this.SetDataValidityAsync(sessionId, userName, password, dataValid, dataValidSpecified, null);
		}
		
		public void SetDataValidityAsync(string sessionId, string userName, string password, bool dataValid, bool dataValidSpecified, object userState) {
			if ((this.SetDataValidityOperationCompleted == null)) {
				this.SetDataValidityOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSetDataValidityOperationCompleted);
			}
			this.InvokeAsync("SetDataValidity", new object[] {
						sessionId,
						userName,
						password,
						dataValid,
						dataValidSpecified}, this.SetDataValidityOperationCompleted, userState);
		}
		
		private void OnSetDataValidityOperationCompleted(object arg) {
			if ((this.SetDataValidityCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.SetDataValidityCompleted(this, new SetDataValidityCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/GetChangedValues", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
		public byte[] GetChangedValues(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, out bool notFinishedYet, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool notFinishedYetSpecified, out int waitAfterRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool waitAfterRequestSpecified) {
			object[] results = this.MyInvoke("GetChangedValues", new object[] {
						sessionId,
						userName,
						password});
			notFinishedYet = ((bool)(results[1]));
			notFinishedYetSpecified = ((bool)(results[2]));
			waitAfterRequest = ((int)(results[3]));
			waitAfterRequestSpecified = ((bool)(results[4]));
			return ((byte[])(results[0]));
		}
		
		public void GetChangedValuesAsync(string sessionId, string userName, string password) {
			this.GetChangedValuesAsync(sessionId, userName, password, null);
		}
		
		public void GetChangedValuesAsync(string sessionId, string userName, string password, object userState) {
			if ((this.GetChangedValuesOperationCompleted == null)) {
				this.GetChangedValuesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetChangedValuesOperationCompleted);
			}
			this.InvokeAsync("GetChangedValues", new object[] {
						sessionId,
						userName,
						password}, this.GetChangedValuesOperationCompleted, userState);
		}
		
		private void OnGetChangedValuesOperationCompleted(object arg) {
			if ((this.GetChangedValuesCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.GetChangedValuesCompleted(this, new GetChangedValuesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/ExchangeParameters", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlArrayAttribute("outputs", IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
		public string[] ExchangeParameters(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")] string[] inputs, [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")] string[] desiredOutputs) {
			object[] results = this.MyInvoke("ExchangeParameters", new object[] {
						sessionId,
						userName,
						password,
						inputs,
						desiredOutputs});
			return ((string[])(results[0]));
		}
		
		public void ExchangeParametersAsync(string sessionId, string userName, string password, string[] inputs, string[] desiredOutputs) {
			this.ExchangeParametersAsync(sessionId, userName, password, inputs, desiredOutputs, null);
		}
		
		public void ExchangeParametersAsync(string sessionId, string userName, string password, string[] inputs, string[] desiredOutputs, object userState) {
			if ((this.ExchangeParametersOperationCompleted == null)) {
				this.ExchangeParametersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExchangeParametersOperationCompleted);
			}
			this.InvokeAsync("ExchangeParameters", new object[] {
						sessionId,
						userName,
						password,
						inputs,
						desiredOutputs}, this.ExchangeParametersOperationCompleted, userState);
		}
		
		private void OnExchangeParametersOperationCompleted(object arg) {
			if ((this.ExchangeParametersCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.ExchangeParametersCompleted(this, new ExchangeParametersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/ExchangeData", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
		public byte[] ExchangeData(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)] byte[] variableImageList, double lastRequestDuration, [System.Xml.Serialization.XmlIgnoreAttribute()] bool lastRequestDurationSpecified, out bool notFinishedYet, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool notFinishedYetSpecified, out int waitAfterRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool waitAfterRequestSpecified, out bool validRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool validRequestSpecified) {
			object[] results = this.MyInvoke("ExchangeData", new object[] {
						sessionId,
						userName,
						password,
						variableImageList,
						lastRequestDuration,
						lastRequestDurationSpecified});
			notFinishedYet = ((bool)(results[1]));
			notFinishedYetSpecified = ((bool)(results[2]));
			waitAfterRequest = ((int)(results[3]));
			waitAfterRequestSpecified = ((bool)(results[4]));
			validRequest = ((bool)(results[5]));
			validRequestSpecified = ((bool)(results[6]));
			return ((byte[])(results[0]));
		}
		
		public void ExchangeDataAsync(string sessionId, string userName, string password, byte[] variableImageList, double lastRequestDuration, bool lastRequestDurationSpecified) {
			this.ExchangeDataAsync(sessionId, userName, password, variableImageList, lastRequestDuration, lastRequestDurationSpecified, null);
		}
		
		public void ExchangeDataAsync(string sessionId, string userName, string password, byte[] variableImageList, double lastRequestDuration, bool lastRequestDurationSpecified, object userState) {
			if ((this.ExchangeDataOperationCompleted == null)) {
				this.ExchangeDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExchangeDataOperationCompleted);
			}
			this.InvokeAsync("ExchangeData", new object[] {
						sessionId,
						userName,
						password,
						variableImageList,
						lastRequestDuration,
						lastRequestDurationSpecified}, this.ExchangeDataOperationCompleted, userState);
		}
		
		private void OnExchangeDataOperationCompleted(object arg) {
			if ((this.ExchangeDataCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.ExchangeDataCompleted(this, new ExchangeDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/ExchangeDataCompressed", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
		public byte[] ExchangeDataCompressed(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)] byte[] compressedVariableImageList, double lastRequestDuration, [System.Xml.Serialization.XmlIgnoreAttribute()] bool lastRequestDurationSpecified, out bool notFinishedYet, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool notFinishedYetSpecified, out int waitAfterRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool waitAfterRequestSpecified, out bool validRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool validRequestSpecified) {
			object[] results = this.MyInvoke("ExchangeDataCompressed", new object[] {
						sessionId,
						userName,
						password,
						compressedVariableImageList,
						lastRequestDuration,
						lastRequestDurationSpecified});
			notFinishedYet = ((bool)(results[1]));
			notFinishedYetSpecified = ((bool)(results[2]));
			waitAfterRequest = ((int)(results[3]));
			waitAfterRequestSpecified = ((bool)(results[4]));
			validRequest = ((bool)(results[5]));
			validRequestSpecified = ((bool)(results[6]));
			return ((byte[])(results[0]));
		}
		
		public void ExchangeDataCompressedAsync(string sessionId, string userName, string password, byte[] compressedVariableImageList, double lastRequestDuration, bool lastRequestDurationSpecified) {
			this.ExchangeDataCompressedAsync(sessionId, userName, password, compressedVariableImageList, lastRequestDuration, lastRequestDurationSpecified, null);
		}
		
		public void ExchangeDataCompressedAsync(string sessionId, string userName, string password, byte[] compressedVariableImageList, double lastRequestDuration, bool lastRequestDurationSpecified, object userState) {
			if ((this.ExchangeDataCompressedOperationCompleted == null)) {
				this.ExchangeDataCompressedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExchangeDataCompressedOperationCompleted);
			}
			this.InvokeAsync("ExchangeDataCompressed", new object[] {
						sessionId,
						userName,
						password,
						compressedVariableImageList,
						lastRequestDuration,
						lastRequestDurationSpecified}, this.ExchangeDataCompressedOperationCompleted, userState);
		}
		
		private void OnExchangeDataCompressedOperationCompleted(object arg) {
			if ((this.ExchangeDataCompressedCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.ExchangeDataCompressedCompleted(this, new ExchangeDataCompressedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/ExchangeVariablesDescriptionsAndValuesCompressed", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
		public byte[] ExchangeVariablesDescriptionsAndValuesCompressed(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)] byte[] compressedVariableDescriptionList, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)] byte[] compressedVariableImageList, int timeToLive, [System.Xml.Serialization.XmlIgnoreAttribute()] bool timeToLiveSpecified, double lastRequestDuration, [System.Xml.Serialization.XmlIgnoreAttribute()] bool lastRequestDurationSpecified, out bool notFinishedYet, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool notFinishedYetSpecified, out int waitAfterRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool waitAfterRequestSpecified, out int desiredChunkSize, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool desiredChunkSizeSpecified, out bool validRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool validRequestSpecified) {
			object[] results = this.MyInvoke("ExchangeVariablesDescriptionsAndValuesCompressed", new object[] {
						sessionId,
						userName,
						password,
						compressedVariableDescriptionList,
						compressedVariableImageList,
						timeToLive,
						timeToLiveSpecified,
						lastRequestDuration,
						lastRequestDurationSpecified});
			notFinishedYet = ((bool)(results[1]));
			notFinishedYetSpecified = ((bool)(results[2]));
			waitAfterRequest = ((int)(results[3]));
			waitAfterRequestSpecified = ((bool)(results[4]));
			desiredChunkSize = ((int)(results[5]));
			desiredChunkSizeSpecified = ((bool)(results[6]));
			validRequest = ((bool)(results[7]));
			validRequestSpecified = ((bool)(results[8]));
			return ((byte[])(results[0]));
		}
		
		public void ExchangeVariablesDescriptionsAndValuesCompressedAsync(string sessionId, string userName, string password, byte[] compressedVariableDescriptionList, byte[] compressedVariableImageList, int timeToLive, bool timeToLiveSpecified, double lastRequestDuration, bool lastRequestDurationSpecified) {
			this.ExchangeVariablesDescriptionsAndValuesCompressedAsync(sessionId, userName, password, compressedVariableDescriptionList, compressedVariableImageList, timeToLive, timeToLiveSpecified, lastRequestDuration, lastRequestDurationSpecified, null);
		}
		
		public void ExchangeVariablesDescriptionsAndValuesCompressedAsync(string sessionId, string userName, string password, byte[] compressedVariableDescriptionList, byte[] compressedVariableImageList, int timeToLive, bool timeToLiveSpecified, double lastRequestDuration, bool lastRequestDurationSpecified, object userState) {
			if ((this.ExchangeVariablesDescriptionsAndValuesCompressedOperationCompleted == null)) {
				this.ExchangeVariablesDescriptionsAndValuesCompressedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExchangeVariablesDescriptionsAndValuesCompressedOperationCompleted);
			}
			this.InvokeAsync("ExchangeVariablesDescriptionsAndValuesCompressed", new object[] {
						sessionId,
						userName,
						password,
						compressedVariableDescriptionList,
						compressedVariableImageList,
						timeToLive,
						timeToLiveSpecified,
						lastRequestDuration,
						lastRequestDurationSpecified}, this.ExchangeVariablesDescriptionsAndValuesCompressedOperationCompleted, userState);
		}
		
		private void OnExchangeVariablesDescriptionsAndValuesCompressedOperationCompleted(object arg) {
			if ((this.ExchangeVariablesDescriptionsAndValuesCompressedCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.ExchangeVariablesDescriptionsAndValuesCompressedCompleted(this, new ExchangeVariablesDescriptionsAndValuesCompressedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/GetRequestedVariables", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute("guid", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
		public string[] GetRequestedVariables(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, out bool notFinishedYet, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool notFinishedYetSpecified, out bool validRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool validRequestSpecified) {
			object[] results = this.MyInvoke("GetRequestedVariables", new object[] {
						sessionId,
						userName,
						password});
			notFinishedYet = ((bool)(results[1]));
			notFinishedYetSpecified = ((bool)(results[2]));
			validRequest = ((bool)(results[3]));
			validRequestSpecified = ((bool)(results[4]));
			return ((string[])(results[0]));
		}
		
		public void GetRequestedVariablesAsync(string sessionId, string userName, string password) {
			this.GetRequestedVariablesAsync(sessionId, userName, password, null);
		}
		
		public void GetRequestedVariablesAsync(string sessionId, string userName, string password, object userState) {
			if ((this.GetRequestedVariablesOperationCompleted == null)) {
				this.GetRequestedVariablesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetRequestedVariablesOperationCompleted);
			}
			this.InvokeAsync("GetRequestedVariables", new object[] {
						sessionId,
						userName,
						password}, this.GetRequestedVariablesOperationCompleted, userState);
		}
		
		private void OnGetRequestedVariablesOperationCompleted(object arg) {
			if ((this.GetRequestedVariablesCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.GetRequestedVariablesCompleted(this, new GetRequestedVariablesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		[SoapDocumentMethodAttribute("http://proxy.vendor.example/alvotixproxy/IAlvoTixProxy/GetExpiredVariables", RequestNamespace="http://proxy.vendor.example/alvotixproxy", ResponseNamespace="http://proxy.vendor.example/alvotixproxy", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[return: System.Xml.Serialization.XmlArrayItemAttribute("guid", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
		[return: System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
		public string[] GetExpiredVariables(string sessionId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string userName, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string password, out bool notFinishedYet, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool notFinishedYetSpecified, out bool validRequest, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool validRequestSpecified) {
			object[] results = this.MyInvoke("GetExpiredVariables", new object[] {
						sessionId,
						userName,
						password});
			notFinishedYet = ((bool)(results[1]));
			notFinishedYetSpecified = ((bool)(results[2]));
			validRequest = ((bool)(results[3]));
			validRequestSpecified = ((bool)(results[4]));
			return ((string[])(results[0]));
		}
		
		public void GetExpiredVariablesAsync(string sessionId, string userName, string password) {
			this.GetExpiredVariablesAsync(sessionId, userName, password, null);
		}
		
		public void GetExpiredVariablesAsync(string sessionId, string userName, string password, object userState) {
			if ((this.GetExpiredVariablesOperationCompleted == null)) {
				this.GetExpiredVariablesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetExpiredVariablesOperationCompleted);
			}
			this.InvokeAsync("GetExpiredVariables", new object[] {
						sessionId,
						userName,
						password}, this.GetExpiredVariablesOperationCompleted, userState);
		}
		
		private void OnGetExpiredVariablesOperationCompleted(object arg) {
			if ((this.GetExpiredVariablesCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.GetExpiredVariablesCompleted(this, new GetExpiredVariablesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
