/*
 * Defines the Hauser communication protocol, which runs over a serial line link, along with its
 * parameter classes for devices, groups and data points, and the metadata that gives their
 * properties and grid groups display names. The protocol is a single shared instance, Key; each
 * parameter class reports it through DefiningProtocol, and other code identifies Hauser items by
 * comparing against Key by reference. Data points carry a persisted unit address and sensor
 * number. When the serial link protocol is picked on a channel, the initializer fills in the fixed
 * serial settings the protocol expects.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.Compiler.STLib;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
  public class HauserProtocol : Protocol
  {
    /// <summary>
    /// The one instance all Hauser parameter classes return. Validators and grid rules test for it
    /// with ==, so no other HauserProtocol should be created.
    /// </summary>
    public static readonly Protocol Key;

    static HauserProtocol()
    {
      Key = new HauserProtocol();
    }

    public override string Kind => "communication";
    public override string Name => "Hauser (.NET)";


    /// <summary>
    /// The serial line link is the only co-protocol offered, so a Hauser channel can only be paired
    /// with a serial port.
    /// </summary>
    private readonly Protocol[] m_SupportedCoProtocols = new[]
    {
      SerialLineLinkProtocol.Key
    };

    public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

    /// <summary>
    /// Yields a single initializer, tied to the serial link protocol, so
    /// InitializeHauserSerialParameters runs only for that co-protocol.
    /// </summary>
    protected override IEnumerable<ProtocolParametersInitializer> ParametersInitializator
    {
      get
      {
        yield return new ProtocolParametersInitializer
        {
          Protocol = SerialLineLinkProtocol.Key,
          Initializer = InitializeHauserSerialParameters
        };
      }
    }

    /// <summary>
    /// Acts only when the property that changed is the channel's link protocol. For any other
    /// property the target is left as it is.
    /// </summary>
    void InitializeHauserSerialParameters(object target, PropertyDefinitionBase linkProperty)
    {
      if (linkProperty == ChannelProperties.LinkProtocol)
      {
        // Fixes the port at 38400 baud, 8 data bits, no parity, one stop bit and no flow control,
        // overwriting whatever the channel held before.
        SerialLineLinkProtocol.BaudRateProperty.Set(target, SerialPortBaudRates.CBR_38400);
        SerialLineLinkProtocol.DataBitsProperty.Set(target, 8U);
        SerialLineLinkProtocol.ParityProperty.Set(target, ExecutableImage.Parity.None);
        SerialLineLinkProtocol.StopBitsProperty.Set(target, ExecutableImage.StopBits.One);
        SerialLineLinkProtocol.FlowControlProperty.Set(target, ExecutableImage.SerialPortFlowControl.None);
      }
    }



    /// <summary>
    /// Accepts only elementary types whose generic kind is ANY_REAL or ANY_BIT. A type reporting
    /// ANY_INT falls through to false, and so does any non-elementary element such as a structure.
    /// </summary>
    public override bool IsSupportedDataType(LibraryElement type)
    {
      if (type is ElementaryType elementaryType)
      {
        switch (BackendHelpers.GetTypeGenericType(elementaryType).Type)
        {
          case GenericType.Kind.ANY_REAL:
          case GenericType.Kind.ANY_BIT:
            return true;
        }
      }

      return false;
    }
  }

  public class HauserDeviceParameters : DeviceParameters
  {
    public override Protocol DefiningProtocol => HauserProtocol.Key;
  }

  public class HauserGroupParameters : GroupParameters
  {
    #region Overrides of GroupParameters

    public override Protocol DefiningProtocol => HauserProtocol.Key;

    /// <summary>
    /// Names HauserDataPointParameters as the data point parameter type that goes with this group
    /// parameter type.
    /// </summary>
    public override System.Type MatchParameterType => typeof(HauserDataPointParameters);

    #endregion
  }

  public class HauserDataPointParameters : DataPointParameters
  {
    /// <summary>
    /// Bus address of the device a point is read from, a ushort defaulting to 0. It is persisted
    /// and marked as semantic data, and shown as "Unit Address" at grid order 10.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(HauserDataPointParameters))]
    public static readonly PropertyDefinitionBase<ushort> DeviceAddress = ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineSimple<ushort>(
      "DataPoint.Net.Hauser.DeviceAddress", 0,
      flags: ApplicationModel.Infrastructure.Document.PropertyFlags.IsSemanticData |
             ApplicationModel.Infrastructure.Document.PropertyFlags.IsPersistent |
             ApplicationModel.Infrastructure.Document.PropertyFlags.DeferredParsingToInflatedObject);
    
    /// <summary>
    /// Sensor index within the addressed device, a byte defaulting to 0, so 0 to 255. Shown as
    /// "Sensor Number" at grid order 20, after the address.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(HauserDataPointParameters))]
    public static readonly PropertyDefinitionBase<byte> SensorNumber = ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineSimple<byte>(
      "DataPoint.Net.Hauser.SensorNumber", 0,
      flags: ApplicationModel.Infrastructure.Document.PropertyFlags.IsSemanticData |
             ApplicationModel.Infrastructure.Document.PropertyFlags.IsPersistent |
             ApplicationModel.Infrastructure.Document.PropertyFlags.DeferredParsingToInflatedObject);

    #region Overrides of DataPointParameters

    public override Protocol DefiningProtocol => HauserProtocol.Key;

    #endregion
  }

  /// <summary>
  /// Attaches display names and property grid order to the two data point properties, and a grid
  /// group caption to each Hauser type. The fields are not read in code here; they are declared
  /// through their definition attributes.
  /// </summary>
  static class HauserMetadata
  {
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition DeviceAddressMetadata = MetadataDefinition.Create(HauserDataPointParameters.DeviceAddress,
      MetadataProperties.DisplayName, GT._("Unit Address"),
      MetadataProperties.PropertyGridOrder, 10);

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition SensorNumberMetadata = MetadataDefinition.Create(HauserDataPointParameters.SensorNumber,
      MetadataProperties.DisplayName, GT._("Sensor Number"),
      MetadataProperties.PropertyGridOrder, 20);
   
    [ItemDefinition]
    [Definition(typeof(System.Type))]
    static readonly MetadataDefinition DeviceParametersMetadata = MetadataDefinition.Create(typeof(HauserDeviceParameters),
      MetadataProperties.PropertyGridGroupName, GT._("Hauser Device Parameters"));
    
    [ItemDefinition]
    [Definition(typeof(System.Type))]
    static readonly MetadataDefinition GroupParametersMetadata = MetadataDefinition.Create(typeof(HauserGroupParameters),
      MetadataProperties.PropertyGridGroupName, GT._("Hauser Group Parameters"));

    [ItemDefinition]
    [Definition(typeof(System.Type))]
    static readonly MetadataDefinition DataPointMetadata = MetadataDefinition.Create(typeof(HauserDataPointParameters),
      MetadataProperties.PropertyGridGroupName, GT._("Hauser Data Point Parameters"));

    [ItemDefinition]
    [Definition(typeof(System.Type))]
    static readonly MetadataDefinition ProtocolMetadata = MetadataDefinition.Create(typeof(HauserProtocol),
      MetadataProperties.PropertyGridGroupName, GT._("Hauser Protocol Parameters"));
  }
}
