/*
 * Specializes the auto-device prototype for MXIO. A channel qualifies only if its link protocol's
 * COM port equals 3, new channels get COM port 3, and new devices get Modbus address 2. Each step
 * looks up its property definition by name and type from the current DefinitionManager. It quietly
 * returns, or rejects the channel, when the protocol or parameters object is null, the property is
 * missing, or the property is not defined for that object.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  using System.ComponentModel.Composition;
  using System.Linq;

  using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
  using RALROVO.ApplicationModel.Infrastructure;
  using RALROVO.ApplicationModel.Infrastructure.Document;
  using RALROVO.Drivers.SscpParser;

  public class MarkMxAutoDevicePrototype : ControllerAutoDevicePrototype
  {
    protected const string ComPortPropertyName = "SerialLinkProtocol.ComPort";

    const ushort InternalModbusComPort = 3;

    const string ModbusDeviceAddressPropertyName = "Device.Modbus.DeviceAddress";

    const byte InternalModbusDeviceAddress = 2;

    public MarkMxAutoDevicePrototype(string resultPrototypeId, string[] existingPrototypes, IControllerPlatform[] targetPlatforms) : base(resultPrototypeId, existingPrototypes, targetPlatforms) { }

    /// <summary>
    /// Returns the first property definition whose generic type is exactly T and whose name matches
    /// exactly, or null if there is none. A ushort lookup never finds a property of another value
    /// type.
    /// </summary>
    protected static PropertyDefinitionBase<T> GetProperty<T>(string propertyName)
    {
      return
        RALROVO.ApplicationModel.Infrastructure.Document.DefinitionManager.Current.Properties.OfType<PropertyDefinitionBase<T>>()
          .FirstOrDefault(pr => pr.Name.Equals(propertyName));
    }

    protected override bool FilterChannel(ApplicationModel.Infrastructure.Document.Item ch)
    {
      var protocol = SolutionModel.ChannelProperties.LinkProtocol.Get(ch);
      if (protocol == null)
        return false;

      var comPortProperty = GetProperty<ushort>(ComPortPropertyName);
      if (comPortProperty == null || !comPortProperty.IsDefinedFor(protocol))
        return false;

      return comPortProperty.Get(protocol) == InternalModbusComPort;
    }

    protected override void InitNewChannel(ApplicationModel.Infrastructure.Document.Item controller, SolutionModel.Protocol protocol, ApplicationModel.Infrastructure.Document.Item channel)
    {
      // The base initialization runs first, so the COM port written below overrides any value the
      // base set.
      base.InitNewChannel(controller, protocol, channel);

      var linkProtocol = SolutionModel.ChannelProperties.LinkProtocol.Get(channel);
      if (linkProtocol == null)
        return;

      var comPortProperty = GetProperty<ushort>(ComPortPropertyName);
      if (comPortProperty == null || !comPortProperty.IsDefinedFor(linkProtocol))
        return;

      comPortProperty.Set(linkProtocol, InternalModbusComPort);
    }

    /// <summary>
    /// The base runs first, then the Modbus device address is set to 2 when the property applies to
    /// the device parameters.
    /// </summary>
    protected override void InitNewDevice(Item newDevice)
    {
      base.InitNewDevice(newDevice);

      var deviceParameters = SolutionModel.DeviceProperties.DeviceParameters.Get(newDevice);
      if (deviceParameters == null)
        return;

      var addressProperty = GetProperty<byte>(ModbusDeviceAddressPropertyName);
      if (addressProperty == null || !addressProperty.IsDefinedFor(deviceParameters))
        return;

      addressProperty.Set(deviceParameters, InternalModbusDeviceAddress);
    }
  }
}
