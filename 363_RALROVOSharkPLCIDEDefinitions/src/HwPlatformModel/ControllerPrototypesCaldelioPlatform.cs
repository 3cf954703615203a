/*
 * Exports controller prototypes that link a resulting device prototype id and a list of accepted
 * existing prototype ids to the platforms they cover. The constructor arguments come in the order
 * result id, existing ids, target platforms. The platform arrays read fields of CaldelioPlatform,
 * so that class's static initializer runs before these arrays are built.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  using ApplicationModel.Definitions.CompositionAttributes;
  using ApplicationModel.Infrastructure.Document;

  using RALROVO.Drivers.SscpClient;
  using RALROVO.Drivers.SscpParser;

  using System.ComponentModel.Composition;
  using System.Runtime.CompilerServices;

  using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
  using RALROVO.ApplicationModel.Infrastructure;
  using RALROVO.ApplicationModel.Infrastructure.Document;

  using RALROVO.SharkPLC.IDE.Definitions.Tasks;

  public static class ControllerPrototypesCaldelioPlatform
  {
    /// <summary>
    /// Device prototype identifiers, matched as plain strings.
    /// </summary>
    private const string MXIO_DevicePrototype = "Modbus.caldelio.MXIO.9";
    private const string RXIO_DevicePrototype = "Modbus.caldelio.RXIO.1";
    private const string RXIO_DevicePrototype_v1_0 = "Modbus.caldelio.RXIO.1.v1_0";
    private const string Mark150_DevicePrototype = "uPLCInternalBus.uPLC-Bus.Mark150.2";
    private const string ICIO20x_DevicePrototype = "uPLCInternalBus.uPLC-Bus.ICIO20x.1";
    private const string IMIO10x_DevicePrototype = "uPLCInternalBus.uPLC-Bus.IMIO10x.1";

    /// <summary>
    /// For MXIO the resulting prototype is the RXIO v1_0 id, while existing MXIO or RXIO prototypes
    /// count as accepted ones. It covers both markmx Linux platforms and uses the MarkMx subclass,
    /// which pins COM port 3 and Modbus address 2.
    /// </summary>
    [Export(typeof(IControllerPrototype))]
    static IControllerPrototype m_LinuxMxio_Prototype = new MarkMxAutoDevicePrototype(
      RXIO_DevicePrototype_v1_0,
      new[] { MXIO_DevicePrototype, RXIO_DevicePrototype },
      new[] { CaldelioPlatform.LinuxMxio_Platform, CaldelioPlatform.LinuxMarkMXv2_Platform }); 

    /// <summary>
    /// Mark150 is both the resulting prototype and the only accepted one, shared by the four
    /// Mark150 FreeRTOS variants.
    /// </summary>
    [Export(typeof(IControllerPrototype))]
    static IControllerPrototype m_uPlcMark150_485_Prototype = new ControllerAutoDevicePrototype(
      Mark150_DevicePrototype,
      new[] { Mark150_DevicePrototype },
      new[]
        { CaldelioPlatform.uPlcMark150_Platform, CaldelioPlatform.uPlcMark150_485_Platform, CaldelioPlatform.uPlc150_Platform,
          CaldelioPlatform.uPlc150_485s_Platform
        });

    /// <summary>
    /// One IMIO10x prototype spans FreeRTOS ids 4, 11 and 15 and Linux ids 21 and 22.
    /// </summary>
    [Export(typeof(IControllerPrototype))]
    static IControllerPrototype m_uPlcImio10x_Prototype = new ControllerAutoDevicePrototype(
      IMIO10x_DevicePrototype,
      new[] { IMIO10x_DevicePrototype },
      new[]
        { CaldelioPlatform.uPlcImio100_Platform, CaldelioPlatform.uPlcImio105_Platform, CaldelioPlatform.uPlcImio110_Platform,
          CaldelioPlatform.LinuxImio105_Platform, CaldelioPlatform.LinuxImio110_Platform
        });

    /// <summary>
    /// ICIO20x spans FreeRTOS ids 12 and 13 and Linux id 23.
    /// </summary>
    [Export(typeof(IControllerPrototype))]
    static IControllerPrototype m_UplcIcio20x_Prototype = new ControllerAutoDevicePrototype(
      ICIO20x_DevicePrototype,
      new[] { ICIO20x_DevicePrototype },
      new[]
        { CaldelioPlatform.uPlcIcio200_Platform, CaldelioPlatform.uPlcIcio205_Platform, CaldelioPlatform.LinuxIcio205_Platform });
  }
}
