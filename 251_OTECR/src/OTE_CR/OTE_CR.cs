namespace OTE_CR {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public partial class GetIDAPricePeriodEResponseItem {
        
        private System.DateTime dateField;
        
        private string periodResolutionField;
        
        private int periodIndexField;
        
        private string periodIntervalField;
        
        private string auctionField;
        
        private decimal emergField;
        
        private bool emergFieldSpecified;
        
        private decimal priceField;
        
        private bool priceFieldSpecified;
        
        private decimal volumeField;
        
        private bool volumeFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string PeriodResolution {
            get {
                return this.periodResolutionField;
            }
            set {
                this.periodResolutionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int PeriodIndex {
            get {
                return this.periodIndexField;
            }
            set {
                this.periodIndexField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string PeriodInterval {
            get {
                return this.periodIntervalField;
            }
            set {
                this.periodIntervalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string Auction {
            get {
                return this.auctionField;
            }
            set {
                this.auctionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal Emerg {
            get {
                return this.emergField;
            }
            set {
                this.emergField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EmergSpecified {
            get {
                return this.emergFieldSpecified;
            }
            set {
                this.emergFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public decimal Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceSpecified {
            get {
                return this.priceFieldSpecified;
            }
            set {
                this.priceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public decimal Volume {
            get {
                return this.volumeField;
            }
            set {
                this.volumeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VolumeSpecified {
            get {
                return this.volumeFieldSpecified;
            }
            set {
                this.volumeFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIDAPricePeriodE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetIDAPricePeriodE {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=2)]
        public int StartPeriod;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=3)]
        public int EndPeriod;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=4)]
        public string Auction;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=5)]
        public bool InEur;
        
        /// <remarks/>
        public GetIDAPricePeriodE() {
        }
        
        public GetIDAPricePeriodE(System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod, string Auction, bool InEur) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartPeriod = StartPeriod;
            this.EndPeriod = EndPeriod;
            this.Auction = Auction;
            this.InEur = InEur;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIDAPricePeriodEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetIDAPricePeriodEResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetIDAPricePeriodEResponseItem[] Result;
        
        /// <remarks/>
        public GetIDAPricePeriodEResponse() {
        }
        
        public GetIDAPricePeriodEResponse(OTE_CR.GetIDAPricePeriodEResponseItem[] Result) {
            this.Result = Result;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public partial class GetIDAAllPeriodEResponseItem {
        
        private System.DateTime dateField;
        
        private string periodResolutionField;
        
        private int periodIndexField;
        
        private string periodIntervalField;
        
        private string auctionField;
        
        private decimal emergField;
        
        private bool emergFieldSpecified;
        
        private decimal priceCZField;
        
        private bool priceCZFieldSpecified;
        
        private decimal volumeCZField;
        
        private bool volumeCZFieldSpecified;
        
        private decimal importCZField;
        
        private bool importCZFieldSpecified;
        
        private decimal exportCZField;
        
        private bool exportCZFieldSpecified;
        
        private decimal saldoCZField;
        
        private bool saldoCZFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string PeriodResolution {
            get {
                return this.periodResolutionField;
            }
            set {
                this.periodResolutionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int PeriodIndex {
            get {
                return this.periodIndexField;
            }
            set {
                this.periodIndexField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string PeriodInterval {
            get {
                return this.periodIntervalField;
            }
            set {
                this.periodIntervalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string Auction {
            get {
                return this.auctionField;
            }
            set {
                this.auctionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal Emerg {
            get {
                return this.emergField;
            }
            set {
                this.emergField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EmergSpecified {
            get {
                return this.emergFieldSpecified;
            }
            set {
                this.emergFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public decimal PriceCZ {
            get {
                return this.priceCZField;
            }
            set {
                this.priceCZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceCZSpecified {
            get {
                return this.priceCZFieldSpecified;
            }
            set {
                this.priceCZFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public decimal VolumeCZ {
            get {
                return this.volumeCZField;
            }
            set {
                this.volumeCZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VolumeCZSpecified {
            get {
                return this.volumeCZFieldSpecified;
            }
            set {
                this.volumeCZFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public decimal ImportCZ {
            get {
                return this.importCZField;
            }
            set {
                this.importCZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ImportCZSpecified {
            get {
                return this.importCZFieldSpecified;
            }
            set {
                this.importCZFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public decimal ExportCZ {
            get {
                return this.exportCZField;
            }
            set {
                this.exportCZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExportCZSpecified {
            get {
                return this.exportCZFieldSpecified;
            }
            set {
                this.exportCZFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public decimal SaldoCZ {
            get {
                return this.saldoCZField;
            }
            set {
                this.saldoCZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SaldoCZSpecified {
            get {
                return this.saldoCZFieldSpecified;
            }
            set {
                this.saldoCZFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIDAAllPeriodE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetIDAAllPeriodE {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=2)]
        public int StartPeriod;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=3)]
        public int EndPeriod;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=4)]
        public string Auction;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=5)]
        public bool InEur;
        
        /// <remarks/>
        public GetIDAAllPeriodE() {
        }
        
        public GetIDAAllPeriodE(System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod, string Auction, bool InEur) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartPeriod = StartPeriod;
            this.EndPeriod = EndPeriod;
            this.Auction = Auction;
            this.InEur = InEur;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIDAAllPeriodEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetIDAAllPeriodEResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetIDAAllPeriodEResponseItem[] Result;
        
        /// <remarks/>
        public GetIDAAllPeriodEResponse() {
        }
        
        public GetIDAAllPeriodEResponse(OTE_CR.GetIDAAllPeriodEResponseItem[] Result) {
            this.Result = Result;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImPriceG", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetImPriceG {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        /// <remarks/>
        public GetImPriceG() {
        }
        
        public GetImPriceG(System.DateTime StartDate, System.DateTime EndDate) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImPriceGResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetImPriceGResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetImPriceGResponseItem[] Result;
        
        /// <remarks/>
        public GetImPriceGResponse() {
        }
        
        public GetImPriceGResponse(OTE_CR.GetImPriceGResponseItem[] Result) {
            this.Result = Result;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public partial class GetImPriceGResponseItem {
        
        private System.DateTime dateField;
        
        private decimal priceField;
        
        private bool priceFieldSpecified;
        
        private decimal volumeField;
        
        private bool volumeFieldSpecified;
        
        private decimal minPriceField;
        
        private bool minPriceFieldSpecified;
        
        private decimal maxPriceField;
        
        private bool maxPriceFieldSpecified;
        
        private decimal indexOteField;
        
        private bool indexOteFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public decimal Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceSpecified {
            get {
                return this.priceFieldSpecified;
            }
            set {
                this.priceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal Volume {
            get {
                return this.volumeField;
            }
            set {
                this.volumeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VolumeSpecified {
            get {
                return this.volumeFieldSpecified;
            }
            set {
                this.volumeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public decimal MinPrice {
            get {
                return this.minPriceField;
            }
            set {
                this.minPriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinPriceSpecified {
            get {
                return this.minPriceFieldSpecified;
            }
            set {
                this.minPriceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public decimal MaxPrice {
            get {
                return this.maxPriceField;
            }
            set {
                this.maxPriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxPriceSpecified {
            get {
                return this.maxPriceFieldSpecified;
            }
            set {
                this.maxPriceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal IndexOte {
            get {
                return this.indexOteField;
            }
            set {
                this.indexOteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IndexOteSpecified {
            get {
                return this.indexOteFieldSpecified;
            }
            set {
                this.indexOteFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public partial class GetDamAllPeriodEResponseItem {
        
        private System.DateTime dateField;
        
        private string periodResolutionField;
        
        private int periodIndexField;
        
        private string periodIntervalField;
        
        private decimal priceField;
        
        private bool priceFieldSpecified;
        
        private decimal hourlyPriceField;
        
        private bool hourlyPriceFieldSpecified;
        
        private decimal volumeTotalField;
        
        private bool volumeTotalFieldSpecified;
        
        private decimal volumeBuyQuarterlyField;
        
        private bool volumeBuyQuarterlyFieldSpecified;
        
        private decimal volumeSellQuarterlyField;
        
        private bool volumeSellQuarterlyFieldSpecified;
        
        private decimal volumeBuyHourlyField;
        
        private bool volumeBuyHourlyFieldSpecified;
        
        private decimal volumeSellHourlyField;
        
        private bool volumeSellHourlyFieldSpecified;
        
        private decimal importField;
        
        private decimal exportField;
        
        private decimal emergencyStateField;
        
        private bool emergencyStateFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string PeriodResolution {
            get {
                return this.periodResolutionField;
            }
            set {
                this.periodResolutionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int PeriodIndex {
            get {
                return this.periodIndexField;
            }
            set {
                this.periodIndexField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string PeriodInterval {
            get {
                return this.periodIntervalField;
            }
            set {
                this.periodIntervalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public decimal Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceSpecified {
            get {
                return this.priceFieldSpecified;
            }
            set {
                this.priceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal HourlyPrice {
            get {
                return this.hourlyPriceField;
            }
            set {
                this.hourlyPriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HourlyPriceSpecified {
            get {
                return this.hourlyPriceFieldSpecified;
            }
            set {
                this.hourlyPriceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public decimal VolumeTotal {
            get {
                return this.volumeTotalField;
            }
            set {
                this.volumeTotalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VolumeTotalSpecified {
            get {
                return this.volumeTotalFieldSpecified;
            }
            set {
                this.volumeTotalFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public decimal VolumeBuyQuarterly {
            get {
                return this.volumeBuyQuarterlyField;
            }
            set {
                this.volumeBuyQuarterlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VolumeBuyQuarterlySpecified {
            get {
                return this.volumeBuyQuarterlyFieldSpecified;
            }
            set {
                this.volumeBuyQuarterlyFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public decimal VolumeSellQuarterly {
            get {
                return this.volumeSellQuarterlyField;
            }
            set {
                this.volumeSellQuarterlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VolumeSellQuarterlySpecified {
            get {
                return this.volumeSellQuarterlyFieldSpecified;
            }
            set {
                this.volumeSellQuarterlyFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public decimal VolumeBuyHourly {
            get {
                return this.volumeBuyHourlyField;
            }
            set {
                this.volumeBuyHourlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VolumeBuyHourlySpecified {
            get {
                return this.volumeBuyHourlyFieldSpecified;
            }
            set {
                this.volumeBuyHourlyFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public decimal VolumeSellHourly {
            get {
                return this.volumeSellHourlyField;
            }
            set {
                this.volumeSellHourlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VolumeSellHourlySpecified {
            get {
                return this.volumeSellHourlyFieldSpecified;
            }
            set {
                this.volumeSellHourlyFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public decimal Import {
            get {
                return this.importField;
            }
            set {
                this.importField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public decimal Export {
            get {
                return this.exportField;
            }
            set {
                this.exportField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public decimal EmergencyState {
            get {
                return this.emergencyStateField;
            }
            set {
                this.emergencyStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EmergencyStateSpecified {
            get {
                return this.emergencyStateFieldSpecified;
            }
            set {
                this.emergencyStateFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamAllPeriodE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetDamAllPeriodE {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=2)]
        public string PeriodResolution;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=3)]
        public int StartPeriod;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=4)]
        public int EndPeriod;
        
        /// <remarks/>
        public GetDamAllPeriodE() {
        }
        
        public GetDamAllPeriodE(System.DateTime StartDate, System.DateTime EndDate, string PeriodResolution, int StartPeriod, int EndPeriod) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.PeriodResolution = PeriodResolution;
            this.StartPeriod = StartPeriod;
            this.EndPeriod = EndPeriod;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamAllPeriodEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetDamAllPeriodEResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetDamAllPeriodEResponseItem[] Result;
        
        /// <remarks/>
        public GetDamAllPeriodEResponse() {
        }
        
        public GetDamAllPeriodEResponse(OTE_CR.GetDamAllPeriodEResponseItem[] Result) {
            this.Result = Result;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIDAAllE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetIDAAllE {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=2)]
        public int StartHour;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=3)]
        public int EndHour;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=4)]
        public string Auction;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=5)]
        public bool InEur;
        
        /// <remarks/>
        public GetIDAAllE() {
        }
        
        public GetIDAAllE(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour, string Auction, bool InEur) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartHour = StartHour;
            this.EndHour = EndHour;
            this.Auction = Auction;
            this.InEur = InEur;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIDAAllEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", 
        IsWrapped=true)]
    internal partial class GetIDAAllEResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetIDAAllEResponseItem[] Result;
        
        /// <remarks/>
        public GetIDAAllEResponse() {
        }
        
        public GetIDAAllEResponse(OTE_CR.GetIDAAllEResponseItem[] Result) {
            this.Result = Result;
        }
    }
}
