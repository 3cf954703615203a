#pragma warning disable 1591

namespace OTE_CR {
    using System.Xml.Serialization;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImPriceE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetImPriceE {
        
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
        
        public GetImPriceE() {
        }
        
        public GetImPriceE(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartHour = StartHour;
            this.EndHour = EndHour;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImPriceEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetImPriceEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetImPriceEResponseItem[] Result;
        
        public GetImPriceEResponse() {
        }
        
        public GetImPriceEResponse(OTE_CR.GetImPriceEResponseItem[] Result) {
            this.Result = Result;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamFlowsPeriodE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetDamFlowsPeriodE {
        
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
        
        public GetDamFlowsPeriodE() {
        }
        
        public GetDamFlowsPeriodE(System.DateTime StartDate, System.DateTime EndDate, int StartPeriod, int EndPeriod) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartPeriod = StartPeriod;
            this.EndPeriod = EndPeriod;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamFlowsPeriodEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetDamFlowsPeriodEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetDamFlowsPeriodEResponseItem[] Result;
        
        public GetDamFlowsPeriodEResponse() {
        }
        
        public GetDamFlowsPeriodEResponse(OTE_CR.GetDamFlowsPeriodEResponseItem[] Result) {
            this.Result = Result;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImbalanceSettlementG", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetImbalanceSettlementG {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string Version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        public GetImbalanceSettlementG() {
        }
        
        public GetImbalanceSettlementG(string Version, System.DateTime StartDate, System.DateTime EndDate) {
            this.Version = Version;
            this.StartDate = StartDate;
            this.EndDate = EndDate;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetImbalanceSettlementGResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetImbalanceSettlementGResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetImbalanceSettlementGResponseItem[] Result;
        
        public GetImbalanceSettlementGResponse() {
        }
        
        public GetImbalanceSettlementGResponse(OTE_CR.GetImbalanceSettlementGResponseItem[] Result) {
            this.Result = Result;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamIndexE", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetDamIndexE {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        public GetDamIndexE() {
        }
        
        public GetDamIndexE(System.DateTime StartDate, System.DateTime EndDate) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamIndexEResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetDamIndexEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DamIndex", IsNullable=false)]
        public OTE_CR.GetDamIndexEResponseDamIndex[] Result;
        
        public GetDamIndexEResponse() {
        }
        
        public GetDamIndexEResponse(OTE_CR.GetDamIndexEResponseDamIndex[] Result) {
            this.Result = Result;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamPriceG", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetDamPriceG {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        public GetDamPriceG() {
        }
        
        public GetDamPriceG(System.DateTime StartDate, System.DateTime EndDate) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDamPriceGResponse", WrapperNamespace="http://www.ote-cr.cz/schema/service/public", IsWrapped=true)]
    internal class GetDamPriceGResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.ote-cr.cz/schema/service/public", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Item", IsNullable=false)]
        public OTE_CR.GetDamPriceGResponseItem[] Result;
        
        public GetDamPriceGResponse() {
        }
        
        public GetDamPriceGResponse(OTE_CR.GetDamPriceGResponseItem[] Result) {
            this.Result = Result;
        }
    }
}

#pragma warning restore 1591
