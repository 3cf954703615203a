namespace OTE_CR {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public partial class GetImbalanceSettlementPeriodEResponseItem {
        
        private string versionField;
        
        private System.DateTime dateField;
        
        private string periodResolutionField;
        
        private int periodIndexField;
        
        private decimal emergField;
        
        private bool emergFieldSpecified;
        
        private decimal systemImbalanceField;
        
        private bool systemImbalanceFieldSpecified;
        
        private decimal sumField;
        
        private bool sumFieldSpecified;
        
        private decimal positiveImbalanceField;
        
        private bool positiveImbalanceFieldSpecified;
        
        private decimal negativeImbalanceField;
        
        private bool negativeImbalanceFieldSpecified;
        
        private decimal roundedImbalanceField;
        
        private bool roundedImbalanceFieldSpecified;
        
        private decimal reCostField;
        
        private bool reCostFieldSpecified;
        
        private decimal imbalanceCostField;
        
        private bool imbalanceCostFieldSpecified;
        
        private decimal settlImbalancePriceField;
        
        private bool settlImbalancePriceFieldSpecified;
        
        private decimal settlCounterImbalancePriceField;
        
        private bool settlCounterImbalancePriceFieldSpecified;
        
        private decimal priceWAREField;
        
        private bool priceWAREFieldSpecified;
        
        private decimal priceREField;
        
        private bool priceREFieldSpecified;
        
        private decimal priceWAIMField;
        
        private bool priceWAIMFieldSpecified;
        
        private decimal priceCurveField;
        
        private bool priceCurveFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=0)]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=1)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string PeriodResolution {
            get {
                return this.periodResolutionField;
            }
            set {
                this.periodResolutionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int PeriodIndex {
            get {
                return this.periodIndexField;
            }
            set {
                this.periodIndexField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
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
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal SystemImbalance {
            get {
                return this.systemImbalanceField;
            }
            set {
                this.systemImbalanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SystemImbalanceSpecified {
            get {
                return this.systemImbalanceFieldSpecified;
            }
            set {
                this.systemImbalanceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public decimal Sum {
            get {
                return this.sumField;
            }
            set {
                this.sumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SumSpecified {
            get {
                return this.sumFieldSpecified;
            }
            set {
                this.sumFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public decimal PositiveImbalance {
            get {
                return this.positiveImbalanceField;
            }
            set {
                this.positiveImbalanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PositiveImbalanceSpecified {
            get {
                return this.positiveImbalanceFieldSpecified;
            }
            set {
                this.positiveImbalanceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public decimal NegativeImbalance {
            get {
                return this.negativeImbalanceField;
            }
            set {
                this.negativeImbalanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NegativeImbalanceSpecified {
            get {
                return this.negativeImbalanceFieldSpecified;
            }
            set {
                this.negativeImbalanceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public decimal RoundedImbalance {
            get {
                return this.roundedImbalanceField;
            }
            set {
                this.roundedImbalanceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoundedImbalanceSpecified {
            get {
                return this.roundedImbalanceFieldSpecified;
            }
            set {
                this.roundedImbalanceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public decimal ReCost {
            get {
                return this.reCostField;
            }
            set {
                this.reCostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReCostSpecified {
            get {
                return this.reCostFieldSpecified;
            }
            set {
                this.reCostFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public decimal ImbalanceCost {
            get {
                return this.imbalanceCostField;
            }
            set {
                this.imbalanceCostField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ImbalanceCostSpecified {
            get {
                return this.imbalanceCostFieldSpecified;
            }
            set {
                this.imbalanceCostFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public decimal SettlImbalancePrice {
            get {
                return this.settlImbalancePriceField;
            }
            set {
                this.settlImbalancePriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SettlImbalancePriceSpecified {
            get {
                return this.settlImbalancePriceFieldSpecified;
            }
            set {
                this.settlImbalancePriceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public decimal SettlCounterImbalancePrice {
            get {
                return this.settlCounterImbalancePriceField;
            }
            set {
                this.settlCounterImbalancePriceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SettlCounterImbalancePriceSpecified {
            get {
                return this.settlCounterImbalancePriceFieldSpecified;
            }
            set {
                this.settlCounterImbalancePriceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public decimal PriceWARE {
            get {
                return this.priceWAREField;
            }
            set {
                this.priceWAREField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceWARESpecified {
            get {
                return this.priceWAREFieldSpecified;
            }
            set {
                this.priceWAREFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public decimal PriceRE {
            get {
                return this.priceREField;
            }
            set {
                this.priceREField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceRESpecified {
            get {
                return this.priceREFieldSpecified;
            }
            set {
                this.priceREFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public decimal PriceWAIM {
            get {
                return this.priceWAIMField;
            }
            set {
                this.priceWAIMField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceWAIMSpecified {
            get {
                return this.priceWAIMFieldSpecified;
            }
            set {
                this.priceWAIMFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public decimal PriceCurve {
            get {
                return this.priceCurveField;
            }
            set {
                this.priceCurveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceCurveSpecified {
            get {
                return this.priceCurveFieldSpecified;
            }
            set {
                this.priceCurveFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImbalanceSettlementPeriodE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal partial class GetImbalanceSettlementPeriodE {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string Version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=3)]
        public int StartPeriod;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=4)]
        public int EndPeriod;
        
        public GetImbalanceSettlementPeriodE() {
        }
        
        public GetImbalanceSettlementPeriodE(string Version, System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod) {
            this.Version = Version;
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartPeriod = StartPeriod;
            this.EndPeriod = EndPeriod;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImbalanceSettlementPeriodEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal partial class GetImbalanceSettlementPeriodEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetImbalanceSettlementPeriodEResponseItem[] Result;
        
        public GetImbalanceSettlementPeriodEResponse() {
        }
        
        public GetImbalanceSettlementPeriodEResponse(OTE_CR.GetImbalanceSettlementPeriodEResponseItem[] Result) {
            this.Result = Result;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public partial class GetIDAIndexEResponseIDAIndex {
        
        private System.DateTime dateField;
        
        private string auctionField;
        
        private decimal eurRateField;
        
        private bool eurRateFieldSpecified;
        
        private decimal baseLoadField;
        
        private bool baseLoadFieldSpecified;
        
        private decimal peakLoadField;
        
        private bool peakLoadFieldSpecified;
        
        private decimal offpeakLoadField;
        
        private bool offpeakLoadFieldSpecified;
        
        private decimal emergField;
        
        private bool emergFieldSpecified;
        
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
        public string Auction {
            get {
                return this.auctionField;
            }
            set {
                this.auctionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal EurRate {
            get {
                return this.eurRateField;
            }
            set {
                this.eurRateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EurRateSpecified {
            get {
                return this.eurRateFieldSpecified;
            }
            set {
                this.eurRateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public decimal BaseLoad {
            get {
                return this.baseLoadField;
            }
            set {
                this.baseLoadField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseLoadSpecified {
            get {
                return this.baseLoadFieldSpecified;
            }
            set {
                this.baseLoadFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public decimal PeakLoad {
            get {
                return this.peakLoadField;
            }
            set {
                this.peakLoadField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PeakLoadSpecified {
            get {
                return this.peakLoadFieldSpecified;
            }
            set {
                this.peakLoadFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal OffpeakLoad {
            get {
                return this.offpeakLoadField;
            }
            set {
                this.offpeakLoadField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OffpeakLoadSpecified {
            get {
                return this.offpeakLoadFieldSpecified;
            }
            set {
                this.offpeakLoadFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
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
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIDAIndexE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal partial class GetIDAIndexE {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=2)]
        public string Auction;
        
        public GetIDAIndexE() {
        }
        
        public GetIDAIndexE(System.DateTime StartDate, System.DateTime EndDate, string Auction) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.Auction = Auction;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIDAIndexEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal partial class GetIDAIndexEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("IDAIndex", IsNullable=false)]
        public OTE_CR.GetIDAIndexEResponseIDAIndex[] Result;
        
        public GetIDAIndexEResponse() {
        }
        
        public GetIDAIndexEResponse(OTE_CR.GetIDAIndexEResponseIDAIndex[] Result) {
            this.Result = Result;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public partial class GetImPricePeriodEResponseItem {
        
        private System.DateTime dateField;
        
        private string periodResolutionField;
        
        private int periodIndexField;
        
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
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImPricePeriodE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal partial class GetImPricePeriodE {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=2)]
        public int StartPeriod;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=3)]
        public int EndPeriod;
        
        public GetImPricePeriodE() {
        }
        
        public GetImPricePeriodE(System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartPeriod = StartPeriod;
            this.EndPeriod = EndPeriod;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImPricePeriodEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal partial class GetImPricePeriodEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetImPricePeriodEResponseItem[] Result;
        
        public GetImPricePeriodEResponse() {
        }
        
        public GetImPricePeriodEResponse(OTE_CR.GetImPricePeriodEResponseItem[] Result) {
            this.Result = Result;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public partial class GetDamPriceEResponseItem {
        
        private System.DateTime dateField;
        
        private int hourField;
        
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
        public int Hour {
            get {
                return this.hourField;
            }
            set {
                this.hourField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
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
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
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
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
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
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamPriceE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal partial class GetDamPriceE {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=2)]
        public int StartHour;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=3)]
        public int EndHour;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=4)]
        public bool InEur;
        
        public GetDamPriceE() {
        }
        
        public GetDamPriceE(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour, bool InEur) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartHour = StartHour;
            this.EndHour = EndHour;
            this.InEur = InEur;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamPriceEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal partial class GetDamPriceEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetDamPriceEResponseItem[] Result;
        
        public GetDamPriceEResponse() {
        }
        
        public GetDamPriceEResponse(OTE_CR.GetDamPriceEResponseItem[] Result) {
            this.Result = Result;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public partial class GetIDAAllEResponseItem {
        
        private System.DateTime dateField;
        
        private int hourField;
        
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
        
        private decimal emergField;
        
        private bool emergFieldSpecified;
        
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
        public int Hour {
            get {
                return this.hourField;
            }
            set {
                this.hourField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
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
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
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
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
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
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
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
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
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
    }
}
