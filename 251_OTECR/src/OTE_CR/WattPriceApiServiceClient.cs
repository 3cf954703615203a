using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.ServiceModel;
using System.Xml.Serialization;

namespace OTE_CR
{
  [MessageContract(WrapperName = "GetDamPricePeriodE", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public",
           IsWrapped = true)]
  [DebuggerStepThrough()]
  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal partial class GetDamPricePeriodE
  {
    public GetDamPricePeriodE()
    {
    }
    public GetDamPricePeriodE(DateTime StartDate, DateTime EndDate, string PeriodResolution, int StartPeriod,
                              int EndPeriod)
    {
      this.StartDate = StartDate;
      this.EndDate = EndDate;
      this.PeriodResolution = PeriodResolution;
      this.StartPeriod = StartPeriod;
      this.EndPeriod = EndPeriod;
    }

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 0)]
    [XmlElement(DataType = "date")]
    public DateTime StartDate;

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 1)]
    [XmlElement(DataType = "date")]
    public DateTime EndDate;

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 2)]
    public string PeriodResolution;

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 3)]
    public int StartPeriod;

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 4)]
    public int EndPeriod;
  }

  [MessageContract(WrapperName = "GetDamPricePeriodEResponse", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public",
           IsWrapped = true)]
  [DebuggerStepThrough()]
  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal partial class GetDamPricePeriodEResponse
  {
    public GetDamPricePeriodEResponse()
    {
    }
    public GetDamPricePeriodEResponse(GetDamPricePeriodEResponseItem[] Result)
    {
      this.Result = Result;
    }

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 0)]
    [XmlArrayItem("Item", IsNullable = false)]
    public GetDamPricePeriodEResponseItem[] Result;
  }

  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [DebuggerStepThrough()]
  [XmlType(AnonymousType = true, Namespace = "http://www.ote-cr.cz/schema/service/public")]
  public partial class GetImbalanceNCBALSettlementGResponseItem
  {

    #region Public Properties

    [XmlElement(DataType = "date", Order = 0)]
    public System.DateTime Date
    {
      get => dateField;
      set => dateField = value;
    }

    [XmlElement(DataType = "integer", Order = 1)]
    public string Version
    {
      get => versionField;
      set => versionField = value;
    }

    [XmlElement(Order = 2)]
    public decimal SystemImbalance
    {
      get => systemImbalanceField;
      set => systemImbalanceField = value;
    }

    [XmlElement(Order = 3)]
    public decimal PositiveImbalance
    {
      get => positiveImbalanceField;
      set => positiveImbalanceField = value;
    }

    [XmlElement(Order = 4)]
    public decimal NegativeImbalance
    {
      get => negativeImbalanceField;
      set => negativeImbalanceField = value;
    }

    [XmlElement(Order = 5)]
    public decimal TransferTsDs
    {
      get => transferTsDsField;
      set => transferTsDsField = value;
    }

    [XmlIgnore()]
    public bool TransferTsDsSpecified
    {
      get => transferTsDsFieldSpecified;
      set => transferTsDsFieldSpecified = value;
    }

    [XmlElement(Order = 6)]
    public decimal CnbRate
    {
      get => cnbRateField;
      set => cnbRateField = value;
    }

    [XmlElement(Order = 7)]
    public decimal IndexOTE
    {
      get => indexOTEField;
      set => indexOTEField = value;
    }

    [XmlIgnore()]
    public bool IndexOTESpecified
    {
      get => indexOTEFieldSpecified;
      set => indexOTEFieldSpecified = value;
    }

    [XmlElement(Order = 8)]
    public decimal PositiveImbalancePriceCZK
    {
      get => positiveImbalancePriceCZKField;
      set => positiveImbalancePriceCZKField = value;
    }

    [XmlIgnore()]
    public bool PositiveImbalancePriceCZKSpecified
    {
      get => positiveImbalancePriceCZKFieldSpecified;
      set => positiveImbalancePriceCZKFieldSpecified = value;
    }

    [XmlElement(Order = 9)]
    public decimal NegativeImbalancePriceCZK
    {
      get => negativeImbalancePriceCZKField;
      set => negativeImbalancePriceCZKField = value;
    }

    [XmlIgnore()]
    public bool NegativeImbalancePriceCZKSpecified
    {
      get => negativeImbalancePriceCZKFieldSpecified;
      set => negativeImbalancePriceCZKFieldSpecified = value;
    }

    [XmlElement(Order = 10)]
    public decimal PositiveImbalancePriceEUR
    {
      get => positiveImbalancePriceEURField;
      set => positiveImbalancePriceEURField = value;
    }

    [XmlIgnore()]
    public bool PositiveImbalancePriceEURSpecified
    {
      get => positiveImbalancePriceEURFieldSpecified;
      set => positiveImbalancePriceEURFieldSpecified = value;
    }

    [XmlElement(Order = 11)]
    public decimal NegativeImbalancePriceEUR
    {
      get => negativeImbalancePriceEURField;
      set => negativeImbalancePriceEURField = value;
    }

    [XmlIgnore()]
    public bool NegativeImbalancePriceEURSpecified
    {
      get => negativeImbalancePriceEURFieldSpecified;
      set => negativeImbalancePriceEURFieldSpecified = value;
    }

    [XmlElement(Order = 12)]
    public decimal MonthBalancingGasPrice
    {
      get => monthBalancingGasPriceField;
      set => monthBalancingGasPriceField = value;
    }

    [XmlIgnore()]
    public bool MonthBalancingGasPriceSpecified
    {
      get => monthBalancingGasPriceFieldSpecified;
      set => monthBalancingGasPriceFieldSpecified = value;
    }

    #endregion

    #region Fields

    private System.DateTime dateField;

    private string versionField;

    private decimal systemImbalanceField;

    private decimal positiveImbalanceField;

    private decimal negativeImbalanceField;

    private decimal transferTsDsField;

    private bool transferTsDsFieldSpecified;

    private decimal cnbRateField;

    private decimal indexOTEField;

    private bool indexOTEFieldSpecified;

    private decimal positiveImbalancePriceCZKField;

    private bool positiveImbalancePriceCZKFieldSpecified;

    private decimal negativeImbalancePriceCZKField;

    private bool negativeImbalancePriceCZKFieldSpecified;

    private decimal positiveImbalancePriceEURField;

    private bool positiveImbalancePriceEURFieldSpecified;

    private decimal negativeImbalancePriceEURField;

    private bool negativeImbalancePriceEURFieldSpecified;

    private decimal monthBalancingGasPriceField;

    private bool monthBalancingGasPriceFieldSpecified;

    #endregion
  }

  [MessageContract(WrapperName = "GetImbalanceNCBALSettlementG", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public",
           IsWrapped = true)]
  [DebuggerStepThrough()]
  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal partial class GetImbalanceNCBALSettlementG
  {
    #region Public Constructors

    public GetImbalanceNCBALSettlementG()
    {
    }

    public GetImbalanceNCBALSettlementG(string Version, System.DateTime StartDate, System.DateTime EndDate)
    {
      this.Version = Version;
      this.StartDate = StartDate;
      this.EndDate = EndDate;
    }

    #endregion

    #region Public Fields

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 0)]
    [XmlElement(DataType = "integer")]
    public string Version;

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 1)]
    [XmlElement(DataType = "date")]
    public System.DateTime StartDate;

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 2)]
    [XmlElement(DataType = "date")]
    public System.DateTime EndDate;

    #endregion
  }

  [MessageContract(WrapperName = "GetImbalanceNCBALSettlementGResponse", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public",
           IsWrapped = true)]
  [DebuggerStepThrough()]
  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal partial class GetImbalanceNCBALSettlementGResponse
  {
    public GetImbalanceNCBALSettlementGResponse()
    {
    }
    public GetImbalanceNCBALSettlementGResponse(GetImbalanceNCBALSettlementGResponseItem[] Result)
    {
      this.Result = Result;
    }

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 0)]
    [XmlArrayItem("Item", IsNullable = false)]
    public GetImbalanceNCBALSettlementGResponseItem[] Result;
  }

  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [DebuggerStepThrough()]
  [XmlType(AnonymousType = true, Namespace = "http://www.ote-cr.cz/schema/service/public")]
  public partial class GetRutListResponseResult
  {

    [XmlElement("Rut", Order = 0)]
    public GetRutListResponseResultRut[] Rut
    {
      get => rutField;
      set => rutField = value;
    }

    [XmlAttribute]
    public int IdRutFrom
    {
      get => idRutFromField;
      set => idRutFromField = value;
    }

    [XmlIgnore()]
    public bool IdRutFromSpecified
    {
      get => idRutFromFieldSpecified;
      set => idRutFromFieldSpecified = value;
    }

    [XmlAttribute]
    public int IdRutTo
    {
      get => idRutToField;
      set => idRutToField = value;
    }

    [XmlIgnore()]
    public bool IdRutToSpecified
    {
      get => idRutToFieldSpecified;
      set => idRutToFieldSpecified = value;
    }

    [XmlAttribute]
    public int RutCount
    {
      get => rutCountField;
      set => rutCountField = value;
    }

    [XmlAttribute]
    public int ExceededRecordLimit
    {
      get => exceededRecordLimitField;
      set => exceededRecordLimitField = value;
    }

    #region Fields

    private GetRutListResponseResultRut[] rutField;

    private int idRutFromField;

    private bool idRutFromFieldSpecified;

    private int idRutToField;

    private bool idRutToFieldSpecified;

    private int rutCountField;

    private int exceededRecordLimitField;

    #endregion
  }

  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [DebuggerStepThrough()]
  [XmlType(AnonymousType = true, Namespace = "http://www.ote-cr.cz/schema/service/public")]
  public partial class GetRutListResponseResultRut
  {

    #region Public Properties

    [XmlElement(Order = 0)]
    public string Id
    {
      get => idField;
      set => idField = value;
    }

    [XmlElement(Order = 1)]
    public string Ean
    {
      get => eanField;
      set => eanField = value;
    }

    [XmlElement(Order = 2)]
    public string Eic
    {
      get => eicField;
      set => eicField = value;
    }

    [XmlElement(Order = 3)]
    public string VatNo
    {
      get => vatNoField;
      set => vatNoField = value;
    }

    [XmlElement(Order = 4)]
    public string Company
    {
      get => companyField;
      set => companyField = value;
    }

    [XmlElement(DataType = "date", Order = 5)]
    public System.DateTime RegistrationDate
    {
      get => registrationDateField;
      set => registrationDateField = value;
    }

    [XmlElement(DataType = "date", Order = 6)]
    public System.DateTime SubjectSettlementDateElectricityFrom
    {
      get => subjectSettlementDateElectricityFromField;
      set => subjectSettlementDateElectricityFromField = value;
    }

    [XmlIgnore()]
    public bool SubjectSettlementDateElectricityFromSpecified
    {
      get => subjectSettlementDateElectricityFromFieldSpecified;
      set => subjectSettlementDateElectricityFromFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 7)]
    public System.DateTime SubjectSettlementDateElectricityTo
    {
      get => subjectSettlementDateElectricityToField;
      set => subjectSettlementDateElectricityToField = value;
    }

    [XmlIgnore()]
    public bool SubjectSettlementDateElectricityToSpecified
    {
      get => subjectSettlementDateElectricityToFieldSpecified;
      set => subjectSettlementDateElectricityToFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 8)]
    public System.DateTime SubjectSettlementDateGasFrom
    {
      get => subjectSettlementDateGasFromField;
      set => subjectSettlementDateGasFromField = value;
    }

    [XmlIgnore()]
    public bool SubjectSettlementDateGasFromSpecified
    {
      get => subjectSettlementDateGasFromFieldSpecified;
      set => subjectSettlementDateGasFromFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 9)]
    public System.DateTime SubjectSettlementDateGasTo
    {
      get => subjectSettlementDateGasToField;
      set => subjectSettlementDateGasToField = value;
    }

    [XmlIgnore()]
    public bool SubjectSettlementDateGasToSpecified
    {
      get => subjectSettlementDateGasToFieldSpecified;
      set => subjectSettlementDateGasToFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 10)]
    public System.DateTime DamElectricityValidityFrom
    {
      get => damElectricityValidityFromField;
      set => damElectricityValidityFromField = value;
    }

    [XmlIgnore()]
    public bool DamElectricityValidityFromSpecified
    {
      get => damElectricityValidityFromFieldSpecified;
      set => damElectricityValidityFromFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 11)]
    public System.DateTime DamElectricityValidityTo
    {
      get => damElectricityValidityToField;
      set => damElectricityValidityToField = value;
    }

    [XmlIgnore()]
    public bool DamElectricityValidityToSpecified
    {
      get => damElectricityValidityToFieldSpecified;
      set => damElectricityValidityToFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 12)]
    public System.DateTime DamGasValidityFrom
    {
      get => damGasValidityFromField;
      set => damGasValidityFromField = value;
    }

    [XmlIgnore()]
    public bool DamGasValidityFromSpecified
    {
      get => damGasValidityFromFieldSpecified;
      set => damGasValidityFromFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 13)]
    public System.DateTime DamGasValidityTo
    {
      get => damGasValidityToField;
      set => damGasValidityToField = value;
    }

    [XmlIgnore()]
    public bool DamGasValidityToSpecified
    {
      get => damGasValidityToFieldSpecified;
      set => damGasValidityToFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 14)]
    public System.DateTime DistributorElectricityFrom
    {
      get => distributorElectricityFromField;
      set => distributorElectricityFromField = value;
    }

    [XmlIgnore()]
    public bool DistributorElectricityFromSpecified
    {
      get => distributorElectricityFromFieldSpecified;
      set => distributorElectricityFromFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 15)]
    public System.DateTime DistributorElectricityTo
    {
      get => distributorElectricityToField;
      set => distributorElectricityToField = value;
    }

    [XmlIgnore()]
    public bool DistributorElectricityToSpecified
    {
      get => distributorElectricityToFieldSpecified;
      set => distributorElectricityToFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 16)]
    public System.DateTime DistributorGasFrom
    {
      get => distributorGasFromField;
      set => distributorGasFromField = value;
    }

    [XmlIgnore()]
    public bool DistributorGasFromSpecified
    {
      get => distributorGasFromFieldSpecified;
      set => distributorGasFromFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 17)]
    public System.DateTime DistributorGasTo
    {
      get => distributorGasToField;
      set => distributorGasToField = value;
    }

    [XmlIgnore()]
    public bool DistributorGasToSpecified
    {
      get => distributorGasToFieldSpecified;
      set => distributorGasToFieldSpecified = value;
    }

    #endregion

    #region Fields

    private string idField;

    private string eanField;

    private string eicField;

    private string vatNoField;

    private string companyField;

    private System.DateTime registrationDateField;

    private System.DateTime subjectSettlementDateElectricityFromField;

    private bool subjectSettlementDateElectricityFromFieldSpecified;

    private System.DateTime subjectSettlementDateElectricityToField;

    private bool subjectSettlementDateElectricityToFieldSpecified;

    private System.DateTime subjectSettlementDateGasFromField;

    private bool subjectSettlementDateGasFromFieldSpecified;

    private System.DateTime subjectSettlementDateGasToField;

    private bool subjectSettlementDateGasToFieldSpecified;

    private System.DateTime damElectricityValidityFromField;

    private bool damElectricityValidityFromFieldSpecified;

    private System.DateTime damElectricityValidityToField;

    private bool damElectricityValidityToFieldSpecified;

    private System.DateTime damGasValidityFromField;

    private bool damGasValidityFromFieldSpecified;

    private System.DateTime damGasValidityToField;

    private bool damGasValidityToFieldSpecified;

    private System.DateTime distributorElectricityFromField;

    private bool distributorElectricityFromFieldSpecified;

    private System.DateTime distributorElectricityToField;

    private bool distributorElectricityToFieldSpecified;

    private System.DateTime distributorGasFromField;

    private bool distributorGasFromFieldSpecified;

    private System.DateTime distributorGasToField;

    private bool distributorGasToFieldSpecified;

    #endregion
  }

  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [DebuggerStepThrough()]
  [XmlType(AnonymousType = true, Namespace = "http://www.ote-cr.cz/schema/service/public")]
  public partial class GetBmPriceEResponseItem
  {
    [XmlElement(Order = 0)]
    public decimal Emerg
    {
      get => emergField;
      set => emergField = value;
    }

    [XmlIgnore()]
    public bool EmergSpecified
    {
      get => emergFieldSpecified;
      set => emergFieldSpecified = value;
    }

    [XmlElement(DataType = "date", Order = 1)]
    public System.DateTime Date
    {
      get => dateField;
      set => dateField = value;
    }

    [XmlElement("Product", Order = 2)]
    public ProductType[] Product
    {
      get => productField;
      set => productField = value;
    }

    #region Fields

    private decimal emergField;

    private bool emergFieldSpecified;

    private System.DateTime dateField;

    private ProductType[] productField;

    #endregion
  }

  [MessageContract(WrapperName = "GetBmPriceE", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public",
           IsWrapped = true)]
  [DebuggerStepThrough()]
  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal partial class GetBmPriceE
  {

    public GetBmPriceE()
    {
    }

    public GetBmPriceE(System.DateTime StartDate, System.DateTime EndDate, bool InEur)
    {
      this.StartDate = StartDate;
      this.EndDate = EndDate;
      this.InEur = InEur;
    }

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 0)]
    [XmlElement(DataType = "date")]
    public System.DateTime StartDate;

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 1)]
    [XmlElement(DataType = "date")]
    public System.DateTime EndDate;

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 2)]
    public bool InEur;
  }

  [MessageContract(WrapperName = "GetBmPriceEResponse", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public",
           IsWrapped = true)]
  [DebuggerStepThrough()]
  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal partial class GetBmPriceEResponse
  {
    public GetBmPriceEResponse()
    {
    }
    public GetBmPriceEResponse(GetBmPriceEResponseItem[] Result)
    {
      this.Result = Result;
    }
    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 0)]
    [XmlArrayItem("Item", IsNullable = false)]
    public GetBmPriceEResponseItem[] Result;
  }

  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [DebuggerStepThrough()]
  [XmlType(AnonymousType = true, Namespace = "http://www.ote-cr.cz/schema/service/public")]
  public partial class GetIDAPriceEResponseItem
  {
    [XmlElement(DataType = "date", Order = 0)]
    public System.DateTime Date
    {
      get => dateField;
      set => dateField = value;
    }

    [XmlElement(Order = 1)]
    public string Auction
    {
      get => auctionField;
      set => auctionField = value;
    }

    [XmlElement(Order = 2)]
    public int Hour
    {
      get => hourField;
      set => hourField = value;
    }

    [XmlElement(Order = 3)]
    public decimal Price
    {
      get => priceField;
      set => priceField = value;
    }

    [XmlIgnore()]
    public bool PriceSpecified
    {
      get => priceFieldSpecified;
      set => priceFieldSpecified = value;
    }

    [XmlElement(Order = 4)]
    public decimal Volume
    {
      get => volumeField;
      set => volumeField = value;
    }

    [XmlIgnore()]
    public bool VolumeSpecified
    {
      get => volumeFieldSpecified;
      set => volumeFieldSpecified = value;
    }

    [XmlElement(Order = 5)]
    public decimal Emerg
    {
      get => emergField;
      set => emergField = value;
    }

    [XmlIgnore()]
    public bool EmergSpecified
    {
      get => emergFieldSpecified;
      set => emergFieldSpecified = value;
    }

    #region Fields

    private System.DateTime dateField;

    private string auctionField;

    private int hourField;

    private decimal priceField;

    private bool priceFieldSpecified;

    private decimal volumeField;

    private bool volumeFieldSpecified;

    private decimal emergField;

    private bool emergFieldSpecified;

    #endregion
  }

  [MessageContract(WrapperName = "GetIDAPriceE", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public",
           IsWrapped = true)]
  [DebuggerStepThrough()]
  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal partial class GetIDAPriceE
  {

    public GetIDAPriceE()
    {
    }

    public GetIDAPriceE(System.DateTime StartDate, System.DateTime EndDate, int StartHour, int EndHour, string Auction,
                        bool InEur)
    {
      this.StartDate = StartDate;
      this.EndDate = EndDate;
      this.StartHour = StartHour;
      this.EndHour = EndHour;
      this.Auction = Auction;
      this.InEur = InEur;
    }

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
    public string Auction;

    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 5)]
    public bool InEur;
  }

  [MessageContract(WrapperName = "GetIDAPriceEResponse", WrapperNamespace = "http://www.ote-cr.cz/schema/service/public",
           IsWrapped = true)]
  [DebuggerStepThrough()]
  [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal partial class GetIDAPriceEResponse
  {
    public GetIDAPriceEResponse()
    {
    }
    public GetIDAPriceEResponse(GetIDAPriceEResponseItem[] Result)
    {
      this.Result = Result;
    }
    [MessageBodyMember(Namespace = "http://www.ote-cr.cz/schema/service/public", Order = 0)]
    [XmlArrayItem("Item", IsNullable = false)]
    public GetIDAPriceEResponseItem[] Result;
  }
}
