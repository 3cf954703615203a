#pragma warning disable 1591

namespace OTE_CR {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public class GetImPriceEResponseItem {
        
        private System.DateTime dateField;
        
        private int hourField;
        
        private decimal emergField;
        
        private bool emergFieldSpecified;
        
        private decimal priceField;
        
        private bool priceFieldSpecified;
        
        private decimal volumeField;
        
        private bool volumeFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Hour {
            get {
                return this.hourField;
            }
            set {
                this.hourField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public decimal Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceSpecified {
            get {
                return this.priceFieldSpecified;
            }
            set {
                this.priceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public decimal Volume {
            get {
                return this.volumeField;
            }
            set {
                this.volumeField = value;
            }
        }
        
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public class GetDamFlowsPeriodEResponseItem {
        
        private System.DateTime dateField;
        
        private string periodResolutionField;
        
        private int periodIndexField;
        
        private string periodIntervalField;
        
        private decimal flowCZATField;
        
        private decimal flowATCZField;
        
        private decimal flowCZPLField;
        
        private decimal flowPLCZField;
        
        private decimal flowCZSKField;
        
        private decimal flowSKCZField;
        
        private decimal flowCZDEField;
        
        private decimal flowDECZField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string PeriodResolution {
            get {
                return this.periodResolutionField;
            }
            set {
                this.periodResolutionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int PeriodIndex {
            get {
                return this.periodIndexField;
            }
            set {
                this.periodIndexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string PeriodInterval {
            get {
                return this.periodIntervalField;
            }
            set {
                this.periodIntervalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public decimal FlowCZAT {
            get {
                return this.flowCZATField;
            }
            set {
                this.flowCZATField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal FlowATCZ {
            get {
                return this.flowATCZField;
            }
            set {
                this.flowATCZField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public decimal FlowCZPL {
            get {
                return this.flowCZPLField;
            }
            set {
                this.flowCZPLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public decimal FlowPLCZ {
            get {
                return this.flowPLCZField;
            }
            set {
                this.flowPLCZField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public decimal FlowCZSK {
            get {
                return this.flowCZSKField;
            }
            set {
                this.flowCZSKField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public decimal FlowSKCZ {
            get {
                return this.flowSKCZField;
            }
            set {
                this.flowSKCZField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public decimal FlowCZDE {
            get {
                return this.flowCZDEField;
            }
            set {
                this.flowCZDEField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public decimal FlowDECZ {
            get {
                return this.flowDECZField;
            }
            set {
                this.flowDECZField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public class GetImbalanceSettlementGResponseItem {
        
        private System.DateTime dateField;
        
        private string versionField;
        
        private decimal systemImbalanceField;
        
        private decimal positiveImbalanceField;
        
        private decimal negativeImbalanceField;
        
        private decimal transferTsDsField;
        
        private bool transferTsDsFieldSpecified;
        
        private decimal balancingGasPriceField;
        
        private bool balancingGasPriceFieldSpecified;
        
        private decimal cnbRateField;
        
        private decimal balancingGasSettlPriceField;
        
        private bool balancingGasSettlPriceFieldSpecified;
        
        private decimal missingBalancingGasPriceField;
        
        private bool missingBalancingGasPriceFieldSpecified;
        
        private decimal excessiveBalancingGasPriceField;
        
        private bool excessiveBalancingGasPriceFieldSpecified;
        
        private decimal differenceField;
        
        private decimal offToleranceDeviationPriceField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=1)]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal SystemImbalance {
            get {
                return this.systemImbalanceField;
            }
            set {
                this.systemImbalanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public decimal PositiveImbalance {
            get {
                return this.positiveImbalanceField;
            }
            set {
                this.positiveImbalanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public decimal NegativeImbalance {
            get {
                return this.negativeImbalanceField;
            }
            set {
                this.negativeImbalanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal TransferTsDs {
            get {
                return this.transferTsDsField;
            }
            set {
                this.transferTsDsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransferTsDsSpecified {
            get {
                return this.transferTsDsFieldSpecified;
            }
            set {
                this.transferTsDsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public decimal BalancingGasPrice {
            get {
                return this.balancingGasPriceField;
            }
            set {
                this.balancingGasPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BalancingGasPriceSpecified {
            get {
                return this.balancingGasPriceFieldSpecified;
            }
            set {
                this.balancingGasPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public decimal CnbRate {
            get {
                return this.cnbRateField;
            }
            set {
                this.cnbRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public decimal BalancingGasSettlPrice {
            get {
                return this.balancingGasSettlPriceField;
            }
            set {
                this.balancingGasSettlPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BalancingGasSettlPriceSpecified {
            get {
                return this.balancingGasSettlPriceFieldSpecified;
            }
            set {
                this.balancingGasSettlPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public decimal MissingBalancingGasPrice {
            get {
                return this.missingBalancingGasPriceField;
            }
            set {
                this.missingBalancingGasPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MissingBalancingGasPriceSpecified {
            get {
                return this.missingBalancingGasPriceFieldSpecified;
            }
            set {
                this.missingBalancingGasPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public decimal ExcessiveBalancingGasPrice {
            get {
                return this.excessiveBalancingGasPriceField;
            }
            set {
                this.excessiveBalancingGasPriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExcessiveBalancingGasPriceSpecified {
            get {
                return this.excessiveBalancingGasPriceFieldSpecified;
            }
            set {
                this.excessiveBalancingGasPriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public decimal Difference {
            get {
                return this.differenceField;
            }
            set {
                this.differenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public decimal OffToleranceDeviationPrice {
            get {
                return this.offToleranceDeviationPriceField;
            }
            set {
                this.offToleranceDeviationPriceField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public class GetDamIndexEResponseDamIndex {
        
        private System.DateTime dateField;
        
        private decimal eurRateField;
        
        private bool eurRateFieldSpecified;
        
        private decimal baseLoadField;
        
        private bool baseLoadFieldSpecified;
        
        private decimal peakLoadField;
        
        private bool peakLoadFieldSpecified;
        
        private decimal offpeakLoadField;
        
        private bool offpeakLoadFieldSpecified;
        
        private decimal baseLoadVolumeField;
        
        private bool baseLoadVolumeFieldSpecified;
        
        private decimal peakLoadVolumeField;
        
        private bool peakLoadVolumeFieldSpecified;
        
        private decimal offpeakLoadVolumeField;
        
        private bool offpeakLoadVolumeFieldSpecified;
        
        private decimal emergencyStateField;
        
        private bool emergencyStateFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public decimal EurRate {
            get {
                return this.eurRateField;
            }
            set {
                this.eurRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EurRateSpecified {
            get {
                return this.eurRateFieldSpecified;
            }
            set {
                this.eurRateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal BaseLoad {
            get {
                return this.baseLoadField;
            }
            set {
                this.baseLoadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseLoadSpecified {
            get {
                return this.baseLoadFieldSpecified;
            }
            set {
                this.baseLoadFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public decimal PeakLoad {
            get {
                return this.peakLoadField;
            }
            set {
                this.peakLoadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PeakLoadSpecified {
            get {
                return this.peakLoadFieldSpecified;
            }
            set {
                this.peakLoadFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public decimal OffpeakLoad {
            get {
                return this.offpeakLoadField;
            }
            set {
                this.offpeakLoadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OffpeakLoadSpecified {
            get {
                return this.offpeakLoadFieldSpecified;
            }
            set {
                this.offpeakLoadFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public decimal BaseLoadVolume {
            get {
                return this.baseLoadVolumeField;
            }
            set {
                this.baseLoadVolumeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseLoadVolumeSpecified {
            get {
                return this.baseLoadVolumeFieldSpecified;
            }
            set {
                this.baseLoadVolumeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public decimal PeakLoadVolume {
            get {
                return this.peakLoadVolumeField;
            }
            set {
                this.peakLoadVolumeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PeakLoadVolumeSpecified {
            get {
                return this.peakLoadVolumeFieldSpecified;
            }
            set {
                this.peakLoadVolumeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public decimal OffpeakLoadVolume {
            get {
                return this.offpeakLoadVolumeField;
            }
            set {
                this.offpeakLoadVolumeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OffpeakLoadVolumeSpecified {
            get {
                return this.offpeakLoadVolumeFieldSpecified;
            }
            set {
                this.offpeakLoadVolumeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public decimal EmergencyState {
            get {
                return this.emergencyStateField;
            }
            set {
                this.emergencyStateField = value;
            }
        }
        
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.ote-cr.cz/schema/service/public")]
    public class GetDamPriceGResponseItem {
        
        private System.DateTime dateField;
        
        private string sessionField;
        
        private decimal priceField;
        
        private bool priceFieldSpecified;
        
        private decimal volumeField;
        
        private bool volumeFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=0)]
        public System.DateTime Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Session {
            get {
                return this.sessionField;
            }
            set {
                this.sessionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal Price {
            get {
                return this.priceField;
            }
            set {
                this.priceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceSpecified {
            get {
                return this.priceFieldSpecified;
            }
            set {
                this.priceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public decimal Volume {
            get {
                return this.volumeField;
            }
            set {
                this.volumeField = value;
            }
        }
        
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
}

#pragma warning restore 1591
