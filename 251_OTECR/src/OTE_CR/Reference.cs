namespace OTE_CR {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", ConfigurationName="OTE_CR.PublicDataServiceSoap")]
    internal interface PublicDataServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetDamAllE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetDamAllEResponse> GetDamAllEAsync(OTE_CR.GetDamAllE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetDamPricePeriodE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetDamPricePeriodEResponse> GetDamPricePeriodEAsync(OTE_CR.GetDamPricePeriodE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetImbalanceNCBALSettlementG", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetImbalanceNCBALSettlementGResponse> GetImbalanceNCBALSettlementGAsync(OTE_CR.GetImbalanceNCBALSettlementG request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetRutList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<OTE_CR.GetRutListResponseResult> GetRutListAsync(int IdRutFrom, int IdRutTo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetBmPriceE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetBmPriceEResponse> GetBmPriceEAsync(OTE_CR.GetBmPriceE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetIDAPriceE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAPriceEResponse> GetIDAPriceEAsync(OTE_CR.GetIDAPriceE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetImbalanceSettlementPeriodE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetImbalanceSettlementPeriodEResponse> GetImbalanceSettlementPeriodEAsync(OTE_CR.GetImbalanceSettlementPeriodE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetIDAIndexE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAIndexEResponse> GetIDAIndexEAsync(OTE_CR.GetIDAIndexE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetImPricePeriodE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetImPricePeriodEResponse> GetImPricePeriodEAsync(OTE_CR.GetImPricePeriodE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetDamPriceE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetDamPriceEResponse> GetDamPriceEAsync(OTE_CR.GetDamPriceE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetIDAAllE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAAllEResponse> GetIDAAllEAsync(OTE_CR.GetIDAAllE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetIDAAllPeriodE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAAllPeriodEResponse> GetIDAAllPeriodEAsync(OTE_CR.GetIDAAllPeriodE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetImPriceG", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetImPriceGResponse> GetImPriceGAsync(OTE_CR.GetImPriceG request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetIDAPricePeriodE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAPricePeriodEResponse> GetIDAPricePeriodEAsync(OTE_CR.GetIDAPricePeriodE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetDamAllPeriodE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetDamAllPeriodEResponse> GetDamAllPeriodEAsync(OTE_CR.GetDamAllPeriodE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetImPriceE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetImPriceEResponse> GetImPriceEAsync(OTE_CR.GetImPriceE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetDamFlowsPeriodE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetDamFlowsPeriodEResponse> GetDamFlowsPeriodEAsync(OTE_CR.GetDamFlowsPeriodE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetImbalanceSettlementG", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetImbalanceSettlementGResponse> GetImbalanceSettlementGAsync(OTE_CR.GetImbalanceSettlementG request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetDamIndexE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetDamIndexEResponse> GetDamIndexEAsync(OTE_CR.GetDamIndexE request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetDamPriceG", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetDamPriceGResponse> GetDamPriceGAsync(OTE_CR.GetDamPriceG request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.ote-cr.cz/schema/service/public/GetImbalanceSettlementE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<OTE_CR.GetImbalanceSettlementEResponse> GetImbalanceSettlementEAsync(OTE_CR.GetImbalanceSettlementE request);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    internal class PublicDataServiceSoapClient : System.ServiceModel.ClientBase<OTE_CR.PublicDataServiceSoap>, OTE_CR.PublicDataServiceSoap {

        public PublicDataServiceSoapClient() : 
                base(PublicDataServiceSoapClient.GetDefaultBinding(), PublicDataServiceSoapClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.PublicDataServiceSoapPort.ToString();
        }

        public PublicDataServiceSoapClient(EndpointConfiguration endpointConfiguration) : 
                base(PublicDataServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), PublicDataServiceSoapClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        public PublicDataServiceSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(PublicDataServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        public PublicDataServiceSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(PublicDataServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        public PublicDataServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetDamAllEResponse> OTE_CR.PublicDataServiceSoap.GetDamAllEAsync(OTE_CR.GetDamAllE request) {
            return base.Channel.GetDamAllEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetDamAllEResponse> GetDamAllEAsync(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour, bool InEur) {
            OTE_CR.GetDamAllE inValue = new OTE_CR.GetDamAllE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartHour = StartHour;
            inValue.EndHour = EndHour;
            inValue.InEur = InEur;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetDamAllEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetDamPricePeriodEResponse> OTE_CR.PublicDataServiceSoap.GetDamPricePeriodEAsync(OTE_CR.GetDamPricePeriodE request) {
            return base.Channel.GetDamPricePeriodEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetDamPricePeriodEResponse> GetDamPricePeriodEAsync(System.DateTime StartDate, System.DateTime EndDate, string PeriodResolution, int StartPeriod, int EndPeriod) {
            OTE_CR.GetDamPricePeriodE inValue = new OTE_CR.GetDamPricePeriodE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.PeriodResolution = PeriodResolution;
            inValue.StartPeriod = StartPeriod;
            inValue.EndPeriod = EndPeriod;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetDamPricePeriodEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetImbalanceNCBALSettlementGResponse> OTE_CR.PublicDataServiceSoap.GetImbalanceNCBALSettlementGAsync(OTE_CR.GetImbalanceNCBALSettlementG request) {
            return base.Channel.GetImbalanceNCBALSettlementGAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetImbalanceNCBALSettlementGResponse> GetImbalanceNCBALSettlementGAsync(string Version, System.DateTime StartDate, System.DateTime EndDate) {
            OTE_CR.GetImbalanceNCBALSettlementG inValue = new OTE_CR.GetImbalanceNCBALSettlementG();
            inValue.Version = Version;
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetImbalanceNCBALSettlementGAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetRutListResponseResult> GetRutListAsync(int IdRutFrom, int IdRutTo) {
            return base.Channel.GetRutListAsync(IdRutFrom, IdRutTo);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetBmPriceEResponse> OTE_CR.PublicDataServiceSoap.GetBmPriceEAsync(OTE_CR.GetBmPriceE request) {
            return base.Channel.GetBmPriceEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetBmPriceEResponse> GetBmPriceEAsync(System.DateTime StartDate, System.DateTime EndDate, bool InEur) {
            OTE_CR.GetBmPriceE inValue = new OTE_CR.GetBmPriceE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.InEur = InEur;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetBmPriceEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAPriceEResponse> OTE_CR.PublicDataServiceSoap.GetIDAPriceEAsync(OTE_CR.GetIDAPriceE request) {
            return base.Channel.GetIDAPriceEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetIDAPriceEResponse> GetIDAPriceEAsync(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour, string Auction, bool InEur) {
            OTE_CR.GetIDAPriceE inValue = new OTE_CR.GetIDAPriceE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartHour = StartHour;
            inValue.EndHour = EndHour;
            inValue.Auction = Auction;
            inValue.InEur = InEur;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetIDAPriceEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetImbalanceSettlementPeriodEResponse> OTE_CR.PublicDataServiceSoap.GetImbalanceSettlementPeriodEAsync(OTE_CR.GetImbalanceSettlementPeriodE request) {
            return base.Channel.GetImbalanceSettlementPeriodEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetImbalanceSettlementPeriodEResponse> GetImbalanceSettlementPeriodEAsync(string Version, System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod) {
            OTE_CR.GetImbalanceSettlementPeriodE inValue = new OTE_CR.GetImbalanceSettlementPeriodE();
            inValue.Version = Version;
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartPeriod = StartPeriod;
            inValue.EndPeriod = EndPeriod;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetImbalanceSettlementPeriodEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAIndexEResponse> OTE_CR.PublicDataServiceSoap.GetIDAIndexEAsync(OTE_CR.GetIDAIndexE request) {
            return base.Channel.GetIDAIndexEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetIDAIndexEResponse> GetIDAIndexEAsync(System.DateTime StartDate, System.DateTime EndDate, string Auction) {
            OTE_CR.GetIDAIndexE inValue = new OTE_CR.GetIDAIndexE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.Auction = Auction;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetIDAIndexEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetImPricePeriodEResponse> OTE_CR.PublicDataServiceSoap.GetImPricePeriodEAsync(OTE_CR.GetImPricePeriodE request) {
            return base.Channel.GetImPricePeriodEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetImPricePeriodEResponse> GetImPricePeriodEAsync(System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod) {
            OTE_CR.GetImPricePeriodE inValue = new OTE_CR.GetImPricePeriodE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartPeriod = StartPeriod;
            inValue.EndPeriod = EndPeriod;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetImPricePeriodEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetDamPriceEResponse> OTE_CR.PublicDataServiceSoap.GetDamPriceEAsync(OTE_CR.GetDamPriceE request) {
            return base.Channel.GetDamPriceEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetDamPriceEResponse> GetDamPriceEAsync(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour, bool InEur) {
            OTE_CR.GetDamPriceE inValue = new OTE_CR.GetDamPriceE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartHour = StartHour;
            inValue.EndHour = EndHour;
            inValue.InEur = InEur;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetDamPriceEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAAllEResponse> OTE_CR.PublicDataServiceSoap.GetIDAAllEAsync(OTE_CR.GetIDAAllE request) {
            return base.Channel.GetIDAAllEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetIDAAllEResponse> GetIDAAllEAsync(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour, string Auction, bool InEur) {
            OTE_CR.GetIDAAllE inValue = new OTE_CR.GetIDAAllE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartHour = StartHour;
            inValue.EndHour = EndHour;
            inValue.Auction = Auction;
            inValue.InEur = InEur;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetIDAAllEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAAllPeriodEResponse> OTE_CR.PublicDataServiceSoap.GetIDAAllPeriodEAsync(OTE_CR.GetIDAAllPeriodE request) {
            return base.Channel.GetIDAAllPeriodEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetIDAAllPeriodEResponse> GetIDAAllPeriodEAsync(System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod, string Auction, bool InEur) {
            OTE_CR.GetIDAAllPeriodE inValue = new OTE_CR.GetIDAAllPeriodE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartPeriod = StartPeriod;
            inValue.EndPeriod = EndPeriod;
            inValue.Auction = Auction;
            inValue.InEur = InEur;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetIDAAllPeriodEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetImPriceGResponse> OTE_CR.PublicDataServiceSoap.GetImPriceGAsync(OTE_CR.GetImPriceG request) {
            return base.Channel.GetImPriceGAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetImPriceGResponse> GetImPriceGAsync(System.DateTime StartDate, System.DateTime EndDate) {
            OTE_CR.GetImPriceG inValue = new OTE_CR.GetImPriceG();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetImPriceGAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetIDAPricePeriodEResponse> OTE_CR.PublicDataServiceSoap.GetIDAPricePeriodEAsync(OTE_CR.GetIDAPricePeriodE request) {
            return base.Channel.GetIDAPricePeriodEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetIDAPricePeriodEResponse> GetIDAPricePeriodEAsync(System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod, string Auction, bool InEur) {
            OTE_CR.GetIDAPricePeriodE inValue = new OTE_CR.GetIDAPricePeriodE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartPeriod = StartPeriod;
            inValue.EndPeriod = EndPeriod;
            inValue.Auction = Auction;
            inValue.InEur = InEur;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetIDAPricePeriodEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetDamAllPeriodEResponse> OTE_CR.PublicDataServiceSoap.GetDamAllPeriodEAsync(OTE_CR.GetDamAllPeriodE request) {
            return base.Channel.GetDamAllPeriodEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetDamAllPeriodEResponse> GetDamAllPeriodEAsync(System.DateTime StartDate, System.DateTime EndDate, string PeriodResolution, int StartPeriod, int EndPeriod) {
            OTE_CR.GetDamAllPeriodE inValue = new OTE_CR.GetDamAllPeriodE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.PeriodResolution = PeriodResolution;
            inValue.StartPeriod = StartPeriod;
            inValue.EndPeriod = EndPeriod;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetDamAllPeriodEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetImPriceEResponse> OTE_CR.PublicDataServiceSoap.GetImPriceEAsync(OTE_CR.GetImPriceE request) {
            return base.Channel.GetImPriceEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetImPriceEResponse> GetImPriceEAsync(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour) {
            OTE_CR.GetImPriceE inValue = new OTE_CR.GetImPriceE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartHour = StartHour;
            inValue.EndHour = EndHour;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetImPriceEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetDamFlowsPeriodEResponse> OTE_CR.PublicDataServiceSoap.GetDamFlowsPeriodEAsync(OTE_CR.GetDamFlowsPeriodE request) {
            return base.Channel.GetDamFlowsPeriodEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetDamFlowsPeriodEResponse> GetDamFlowsPeriodEAsync(System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod) {
            OTE_CR.GetDamFlowsPeriodE inValue = new OTE_CR.GetDamFlowsPeriodE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartPeriod = StartPeriod;
            inValue.EndPeriod = EndPeriod;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetDamFlowsPeriodEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetImbalanceSettlementGResponse> OTE_CR.PublicDataServiceSoap.GetImbalanceSettlementGAsync(OTE_CR.GetImbalanceSettlementG request) {
            return base.Channel.GetImbalanceSettlementGAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetImbalanceSettlementGResponse> GetImbalanceSettlementGAsync(string Version, System.DateTime StartDate, System.DateTime EndDate) {
            OTE_CR.GetImbalanceSettlementG inValue = new OTE_CR.GetImbalanceSettlementG();
            inValue.Version = Version;
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetImbalanceSettlementGAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetDamIndexEResponse> OTE_CR.PublicDataServiceSoap.GetDamIndexEAsync(OTE_CR.GetDamIndexE request) {
            return base.Channel.GetDamIndexEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetDamIndexEResponse> GetDamIndexEAsync(System.DateTime StartDate, System.DateTime EndDate) {
            OTE_CR.GetDamIndexE inValue = new OTE_CR.GetDamIndexE();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetDamIndexEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetDamPriceGResponse> OTE_CR.PublicDataServiceSoap.GetDamPriceGAsync(OTE_CR.GetDamPriceG request) {
            return base.Channel.GetDamPriceGAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetDamPriceGResponse> GetDamPriceGAsync(System.DateTime StartDate, System.DateTime EndDate) {
            OTE_CR.GetDamPriceG inValue = new OTE_CR.GetDamPriceG();
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetDamPriceGAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<OTE_CR.GetImbalanceSettlementEResponse> OTE_CR.PublicDataServiceSoap.GetImbalanceSettlementEAsync(OTE_CR.GetImbalanceSettlementE request) {
            return base.Channel.GetImbalanceSettlementEAsync(request);
        }
        
        public System.Threading.Tasks.Task<OTE_CR.GetImbalanceSettlementEResponse> GetImbalanceSettlementEAsync(string Version, System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour) {
            OTE_CR.GetImbalanceSettlementE inValue = new OTE_CR.GetImbalanceSettlementE();
            inValue.Version = Version;
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.StartHour = StartHour;
            inValue.EndHour = EndHour;
            return ((OTE_CR.PublicDataServiceSoap)(this)).GetImbalanceSettlementEAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.PublicDataServiceSoapPort)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.PublicDataServiceSoapPort)) {
                return new System.ServiceModel.EndpointAddress("https://www.ote-cr.cz/pw-data/services/PublicDataService");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return PublicDataServiceSoapClient.GetBindingForEndpoint(EndpointConfiguration.PublicDataServiceSoapPort);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return PublicDataServiceSoapClient.GetEndpointAddress(EndpointConfiguration.PublicDataServiceSoapPort);
        }
        
        public enum EndpointConfiguration {
            
            PublicDataServiceSoapPort,
        }
    }
}
