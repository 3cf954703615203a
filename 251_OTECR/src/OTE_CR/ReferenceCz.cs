namespace OTE_CR {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public class GetImbalanceSettlementEResponseItem {
        
        private string versionField;
        
        private System.DateTime dateField;
        
        private int hourField;
        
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
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=0)]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=1)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int Hour {
            get {
                return this.hourField;
            }
            set {
                this.hourField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public decimal Emerg {
            get {
                return this.emergField;
            }
            set {
                this.emergField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EmergSpecified {
            get {
                return this.emergFieldSpecified;
            }
            set {
                this.emergFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public decimal SystemImbalance {
            get {
                return this.systemImbalanceField;
            }
            set {
                this.systemImbalanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SystemImbalanceSpecified {
            get {
                return this.systemImbalanceFieldSpecified;
            }
            set {
                this.systemImbalanceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal Sum {
            get {
                return this.sumField;
            }
            set {
                this.sumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SumSpecified {
            get {
                return this.sumFieldSpecified;
            }
            set {
                this.sumFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public decimal PositiveImbalance {
            get {
                return this.positiveImbalanceField;
            }
            set {
                this.positiveImbalanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PositiveImbalanceSpecified {
            get {
                return this.positiveImbalanceFieldSpecified;
            }
            set {
                this.positiveImbalanceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public decimal NegativeImbalance {
            get {
                return this.negativeImbalanceField;
            }
            set {
                this.negativeImbalanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NegativeImbalanceSpecified {
            get {
                return this.negativeImbalanceFieldSpecified;
            }
            set {
                this.negativeImbalanceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public decimal RoundedImbalance {
            get {
                return this.roundedImbalanceField;
            }
            set {
                this.roundedImbalanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RoundedImbalanceSpecified {
            get {
                return this.roundedImbalanceFieldSpecified;
            }
            set {
                this.roundedImbalanceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public decimal ReCost {
            get {
                return this.reCostField;
            }
            set {
                this.reCostField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReCostSpecified {
            get {
                return this.reCostFieldSpecified;
            }
            set {
                this.reCostFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public decimal ImbalanceCost {
            get {
                return this.imbalanceCostField;
            }
            set {
                this.imbalanceCostField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ImbalanceCostSpecified {
            get {
                return this.imbalanceCostFieldSpecified;
            }
            set {
                this.imbalanceCostFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public decimal SettlImbalancePrice {
            get {
                return this.settlImbalancePriceField;
            }
            set {
                this.settlImbalancePriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SettlImbalancePriceSpecified {
            get {
                return this.settlImbalancePriceFieldSpecified;
            }
            set {
                this.settlImbalancePriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public decimal SettlCounterImbalancePrice {
            get {
                return this.settlCounterImbalancePriceField;
            }
            set {
                this.settlCounterImbalancePriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SettlCounterImbalancePriceSpecified {
            get {
                return this.settlCounterImbalancePriceFieldSpecified;
            }
            set {
                this.settlCounterImbalancePriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public decimal PriceWARE {
            get {
                return this.priceWAREField;
            }
            set {
                this.priceWAREField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceWARESpecified {
            get {
                return this.priceWAREFieldSpecified;
            }
            set {
                this.priceWAREFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public decimal PriceRE {
            get {
                return this.priceREField;
            }
            set {
                this.priceREField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceRESpecified {
            get {
                return this.priceREFieldSpecified;
            }
            set {
                this.priceREFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public decimal PriceWAIM {
            get {
                return this.priceWAIMField;
            }
            set {
                this.priceWAIMField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceWAIMSpecified {
            get {
                return this.priceWAIMFieldSpecified;
            }
            set {
                this.priceWAIMFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public decimal PriceCurve {
            get {
                return this.priceCurveField;
            }
            set {
                this.priceCurveField = value;
            }
        }
        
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

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImbalanceSettlementE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetImbalanceSettlementE {
        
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
        public int StartHour;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=4)]
        public int EndHour;
        
        public GetImbalanceSettlementE() {
        }
        
        public GetImbalanceSettlementE(string Version, System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour) {
            this.Version = Version;
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartHour = StartHour;
            this.EndHour = EndHour;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImbalanceSettlementEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetImbalanceSettlementEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetImbalanceSettlementEResponseItem[] Result;
        
        public GetImbalanceSettlementEResponse() {
        }
        
        public GetImbalanceSettlementEResponse(OTE_CR.GetImbalanceSettlementEResponseItem[] Result) {
            this.Result = Result;
        }
    }
}
