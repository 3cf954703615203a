namespace RALROVO.AlvoTix.Engine.TorsaRix {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public partial class KeyValuePair {
        
        private bool isKeyField;
        
        private bool isKeyFieldSpecified;
        
        private string keyField;
        
        private string valueField;
        
        /// <remarks/>
        public bool IsKey {
            get {
                return this.isKeyField;
            }
            set {
                this.isKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsKeySpecified {
            get {
                return this.isKeyFieldSpecified;
            }
            set {
                this.isKeyFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public partial class VariableDescription {
        
        private KeyValuePair[] keysField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public KeyValuePair[] Keys {
            get {
                return this.keysField;
            }
            set {
                this.keysField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public partial class I {
        
        private byte[] binVField;
        
        private System.Nullable<bool> bvField;

        private bool bvFieldSpecified;

        private System.Nullable<System.DateTime> dtvField;

        private bool dtvFieldSpecified;

        private System.Nullable<double> dvField;

        private bool dvFieldSpecified;

        private System.DateTime gtField;

        private bool gtFieldSpecified;

        private HistoryValueType hvtField;

        private bool hvtFieldSpecified;

        private System.Nullable<long> ivField;

        private bool ivFieldSpecified;

        private double ivlField;

        private bool ivlFieldSpecified;

        private string svField;

        private System.DateTime tsField;

        private bool tsFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        public byte[] BinV {
            get {
                return this.binVField;
            }
            set {
                this.binVField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> Bv {
            get {
                return this.bvField;
            }
            set {
                this.bvField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BvSpecified {
            get {
                return this.bvFieldSpecified;
            }
            set {
                this.bvFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> Dtv {
            get {
                return this.dtvField;
            }
            set {
                this.dtvField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DtvSpecified {
            get {
                return this.dtvFieldSpecified;
            }
            set {
                this.dtvFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<double> Dv {
            get {
                return this.dvField;
            }
            set {
                this.dvField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DvSpecified {
            get {
                return this.dvFieldSpecified;
            }
            set {
                this.dvFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime Gt {
            get {
                return this.gtField;
            }
            set {
                this.gtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GtSpecified {
            get {
                return this.gtFieldSpecified;
            }
            set {
                this.gtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public HistoryValueType Hvt {
            get {
                return this.hvtField;
            }
            set {
                this.hvtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HvtSpecified {
            get {
                return this.hvtFieldSpecified;
            }
            set {
                this.hvtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<long> Iv {
            get {
                return this.ivField;
            }
            set {
                this.ivField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IvSpecified {
            get {
                return this.ivFieldSpecified;
            }
            set {
                this.ivFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public double Ivl {
            get {
                return this.ivlField;
            }
            set {
                this.ivlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IvlSpecified {
            get {
                return this.ivlFieldSpecified;
            }
            set {
                this.ivlFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Sv {
            get {
                return this.svField;
            }
            set {
                this.svField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime Ts {
            get {
                return this.tsField;
            }
            set {
                this.tsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TsSpecified {
            get {
                return this.tsFieldSpecified;
            }
            set {
                this.tsFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public partial class Mvr {
        
        private KeyValuePair[] keysField;
        
        private I[] valsField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public KeyValuePair[] Keys {
            get {
                return this.keysField;
            }
            set {
                this.keysField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public I[] Vals {
            get {
                return this.valsField;
            }
            set {
                this.valsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public partial class ValueRecord {

        private byte[] blobValueField;

        private bool booleanValueField;

        private bool booleanValueFieldSpecified;

        private System.DateTime dateTimeValueField;

        private bool dateTimeValueFieldSpecified;

        private double doubleValueField;

        private bool doubleValueFieldSpecified;

        private bool forceSaveField;

        private bool forceSaveFieldSpecified;

        private System.DateTime goodThroughField;

        private bool goodThroughFieldSpecified;

        private HistoryValueType historyValueTypeField;

        private bool historyValueTypeFieldSpecified;

        private long int64ValueField;

        private bool int64ValueFieldSpecified;

        private double intervalField;

        private bool intervalFieldSpecified;

        private KeyValuePair[] keysField;

        private string stringValueField;

        private System.DateTime utcTimeStampField;

        private bool utcTimeStampFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        public byte[] BlobValue {
            get {
                return this.blobValueField;
            }
            set {
                this.blobValueField = value;
            }
        }
        
        /// <remarks/>
        public bool BooleanValue {
            get {
                return this.booleanValueField;
            }
            set {
                this.booleanValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BooleanValueSpecified {
            get {
                return this.booleanValueFieldSpecified;
            }
            set {
                this.booleanValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime DateTimeValue {
            get {
                return this.dateTimeValueField;
            }
            set {
                this.dateTimeValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateTimeValueSpecified {
            get {
                return this.dateTimeValueFieldSpecified;
            }
            set {
                this.dateTimeValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public double DoubleValue {
            get {
                return this.doubleValueField;
            }
            set {
                this.doubleValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DoubleValueSpecified {
            get {
                return this.doubleValueFieldSpecified;
            }
            set {
                this.doubleValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool ForceSave {
            get {
                return this.forceSaveField;
            }
            set {
                this.forceSaveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForceSaveSpecified {
            get {
                return this.forceSaveFieldSpecified;
            }
            set {
                this.forceSaveFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime GoodThrough {
            get {
                return this.goodThroughField;
            }
            set {
                this.goodThroughField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GoodThroughSpecified {
            get {
                return this.goodThroughFieldSpecified;
            }
            set {
                this.goodThroughFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public HistoryValueType HistoryValueType {
            get {
                return this.historyValueTypeField;
            }
            set {
                this.historyValueTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HistoryValueTypeSpecified {
            get {
                return this.historyValueTypeFieldSpecified;
            }
            set {
                this.historyValueTypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public long Int64Value {
            get {
                return this.int64ValueField;
            }
            set {
                this.int64ValueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Int64ValueSpecified {
            get {
                return this.int64ValueFieldSpecified;
            }
            set {
                this.int64ValueFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public double Interval {
            get {
                return this.intervalField;
            }
            set {
                this.intervalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntervalSpecified {
            get {
                return this.intervalFieldSpecified;
            }
            set {
                this.intervalFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public KeyValuePair[] Keys {
            get {
                return this.keysField;
            }
            set {
                this.keysField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string StringValue {
            get {
                return this.stringValueField;
            }
            set {
                this.stringValueField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime UtcTimeStamp {
            get {
                return this.utcTimeStampField;
            }
            set {
                this.utcTimeStampField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UtcTimeStampSpecified {
            get {
                return this.utcTimeStampFieldSpecified;
            }
            set {
                this.utcTimeStampFieldSpecified = value;
            }
        }
    }
}
