namespace RALROVO.AlvoTix.Engine.TorsaRix {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public enum HistoryValueType {
        
        /// <remarks/>
        Double,
        
        /// <remarks/>
        Blob,
        
        /// <remarks/>
        String,
        
        /// <remarks/>
        Int64,
        
        /// <remarks/>
        NotDefined,
        
        /// <remarks/>
        ISODateTime,
        
        /// <remarks/>
        Boolean,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public enum ParticularDataSpecification {
        
        /// <remarks/>
        MinTimestamp,
        
        /// <remarks/>
        MaxTimestamp,
        
        /// <remarks/>
        FirstLessThanReferenceDateTime,
        
        /// <remarks/>
        FirstLessThanOrEqualThanReferenceTime,
        
        /// <remarks/>
        FirstGreaterThanReferenceDateTime,
        
        /// <remarks/>
        FirstGreaterThanOrEqualThanReferenceTime,
    }
}
