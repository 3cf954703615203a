using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Xml.Serialization;

namespace OTE_CR
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [DebuggerStepThrough()]
    [XmlType(AnonymousType = true, Namespace = "http://www.ote-cr.cz/schema/service/public")]
    public partial class GetDamAllEResponseItem
    {
        private System.DateTime dateField;

        private int hourField;

        private decimal emergField;

        private bool emergFieldSpecified;

        private decimal priceCZField;

        private bool priceCZFieldSpecified;

        private decimal volumeCZField;

        private bool volumeCZFieldSpecified;

        private decimal flowCZSKField;

        private bool flowCZSKFieldSpecified;

        private decimal flowSKCRField;

        private bool flowSKCRFieldSpecified;

        private decimal importCZField;

        private bool importCZFieldSpecified;

        private decimal exportCZField;

        private bool exportCZFieldSpecified;

        [XmlElement(DataType = "date", Order = 0)]
        public System.DateTime Date
        {
            get
            {
                return this.dateField;
            }
            set
            {
                this.dateField = value;
            }
        }

        [XmlElement(Order = 1)]
        public int Hour
        {
            get
            {
                return this.hourField;
            }
            set
            {
                this.hourField = value;
            }
        }

        [XmlElement(Order = 2)]
        public decimal Emerg
        {
            get
            {
                return this.emergField;
            }
            set
            {
                this.emergField = value;
            }
        }

        [XmlIgnore()]
        public bool EmergSpecified
        {
            get
            {
                return this.emergFieldSpecified;
            }
            set
            {
                this.emergFieldSpecified = value;
            }
        }

        [XmlElement(Order = 3)]
        public decimal PriceCZ
        {
            get
            {
                return this.priceCZField;
            }
            set
            {
                this.priceCZField = value;
            }
        }

        [XmlIgnore()]
        public bool PriceCZSpecified
        {
            get
            {
                return this.priceCZFieldSpecified;
            }
            set
            {
                this.priceCZFieldSpecified = value;
            }
        }

        [XmlElement(Order = 4)]
        public decimal VolumeCZ
        {
            get
            {
                return this.volumeCZField;
            }
            set
            {
                this.volumeCZField = value;
            }
        }

        [XmlIgnore()]
        public bool VolumeCZSpecified
        {
            get
            {
                return this.volumeCZFieldSpecified;
            }
            set
            {
                this.volumeCZFieldSpecified = value;
            }
        }

        [XmlElement(Order = 5)]
        public decimal FlowCZSK
        {
            get
            {
                return this.flowCZSKField;
            }
            set
            {
                this.flowCZSKField = value;
            }
        }

        [XmlIgnore()]
        public bool FlowCZSKSpecified
        {
            get
            {
                return this.flowCZSKFieldSpecified;
            }
            set
            {
                this.flowCZSKFieldSpecified = value;
            }
        }

        [XmlElement(Order = 6)]
        public decimal FlowSKCR
        {
            get
            {
                return this.flowSKCRField;
            }
            set
            {
                this.flowSKCRField = value;
            }
        }

        [XmlIgnore()]
        public bool FlowSKCRSpecified
        {
            get
            {
                return this.flowSKCRFieldSpecified;
            }
            set
            {
                this.flowSKCRFieldSpecified = value;
            }
        }

        [XmlElement(Order = 7)]
        public decimal ImportCZ
        {
            get
            {
                return this.importCZField;
            }
            set
            {
                this.importCZField = value;
            }
        }

        [XmlIgnore()]
        public bool ImportCZSpecified
        {
            get
            {
                return this.importCZFieldSpecified;
            }
            set
            {
                this.importCZFieldSpecified = value;
            }
        }

        [XmlElement(Order = 8)]
        public decimal ExportCZ
        {
            get
            {
                return this.exportCZField;
            }
            set
            {
                this.exportCZField = value;
            }
        }

        [XmlIgnore()]
        public bool ExportCZSpecified
        {
            get
            {
                return this.exportCZFieldSpecified;
            }
            set
            {
                this.exportCZFieldSpecified = value;
            }
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [DebuggerStepThrough()]
    [XmlType(Namespace = "http://www.ote-cr.cz/schema/service/public")]
    public partial class ProductType
    {
        private string typeField;

        private decimal volumeField;

        private decimal averagePriceField;

        private decimal minPriceField;

        private decimal maxPriceField;

        [XmlElement(Order = 0)]
        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [XmlElement(Order = 1)]
        public decimal Volume
        {
            get
            {
                return this.volumeField;
            }
            set
            {
                this.volumeField = value;
            }
        }

        [XmlElement(Order = 2)]
        public decimal AveragePrice
        {
            get
            {
                return this.averagePriceField;
            }
            set
            {
                this.averagePriceField = value;
            }
        }

        [XmlElement(Order = 3)]
        public decimal MinPrice
        {
            get
            {
                return this.minPriceField;
            }
            set
            {
                this.minPriceField = value;
            }
        }

        [XmlElement(Order = 4)]
        public decimal MaxPrice
        {
            get
            {
                return this.maxPriceField;
            }
            set
            {
                this.maxPriceField = value;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetDamAllE", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public", IsWrapped = true)]
    [DebuggerStepThrough()]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    internal class GetDamAllE
    {
        [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 0)]
        [XmlElement(DataType = "date")]
        public System.DateTime StartDate;
        [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 1)]
        [XmlElement(DataType = "date")]
        public System.DateTime EndDate;
        [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 2)]
        public int StartHour;
        [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 3)]
        public int EndHour;
        [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 4)]
        public bool InEur;

        public GetDamAllE()
        {
        }

        public GetDamAllE(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour, bool InEur)
        {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.StartHour = StartHour;
            this.EndHour = EndHour;
            this.InEur = InEur;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetDamAllEResponse", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public", IsWrapped = true)]
    [DebuggerStepThrough()]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    internal class GetDamAllEResponse
    {
        [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 0)]
        [XmlArrayItem("Item", IsNullable = false)]
        public OTE_CR.GetDamAllEResponseItem[] Result;

        public GetDamAllEResponse()
        {
        }

        public GetDamAllEResponse(OTE_CR.GetDamAllEResponseItem[] Result)
        {
            this.Result = Result;
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [DebuggerStepThrough()]
    [XmlType(AnonymousType = true, Namespace = "http://www.ote-cr.cz/schema/service/public")]
    public partial class GetDamPricePeriodEResponseItem
    {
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

        private decimal emergencyStateField;

        private bool emergencyStateFieldSpecified;

        [XmlElement(DataType = "date", Order = 0)]
        public System.DateTime Date
        {
            get
            {
                return this.dateField;
            }
            set
            {
                this.dateField = value;
            }
        }

        [XmlElement(Order = 1)]
        public string PeriodResolution
        {
            get
            {
                return this.periodResolutionField;
            }
            set
            {
                this.periodResolutionField = value;
            }
        }

        [XmlElement(Order = 2)]
        public int PeriodIndex
        {
            get
            {
                return this.periodIndexField;
            }
            set
            {
                this.periodIndexField = value;
            }
        }

        [XmlElement(Order = 3)]
        public string PeriodInterval
        {
            get
            {
                return this.periodIntervalField;
            }
            set
            {
                this.periodIntervalField = value;
            }
        }

        [XmlElement(Order = 4)]
        public decimal Price
        {
            get
            {
                return this.priceField;
            }
            set
            {
                this.priceField = value;
            }
        }

        [XmlIgnore()]
        public bool PriceSpecified
        {
            get
            {
                return this.priceFieldSpecified;
            }
            set
            {
                this.priceFieldSpecified = value;
            }
        }

        [XmlElement(Order = 5)]
        public decimal HourlyPrice
        {
            get
            {
                return this.hourlyPriceField;
            }
            set
            {
                this.hourlyPriceField = value;
            }
        }

        [XmlIgnore()]
        public bool HourlyPriceSpecified
        {
            get
            {
                return this.hourlyPriceFieldSpecified;
            }
            set
            {
                this.hourlyPriceFieldSpecified = value;
            }
        }

        [XmlElement(Order = 6)]
        public decimal VolumeTotal
        {
            get
            {
                return this.volumeTotalField;
            }
            set
            {
                this.volumeTotalField = value;
            }
        }

        [XmlIgnore()]
        public bool VolumeTotalSpecified
        {
            get
            {
                return this.volumeTotalFieldSpecified;
            }
            set
            {
                this.volumeTotalFieldSpecified = value;
            }
        }

        [XmlElement(Order = 7)]
        public decimal EmergencyState
        {
            get
            {
                return this.emergencyStateField;
            }
            set
            {
                this.emergencyStateField = value;
            }
        }

        [XmlIgnore()]
        public bool EmergencyStateSpecified
        {
            get
            {
                return this.emergencyStateFieldSpecified;
            }
            set
            {
                this.emergencyStateFieldSpecified = value;
            }
        }
    }
}
