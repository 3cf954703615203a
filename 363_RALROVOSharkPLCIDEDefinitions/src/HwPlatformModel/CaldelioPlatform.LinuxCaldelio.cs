/*
 * Declares the Linux controller platforms and exports each through MEF. Every entry is a plain
 * ResourcePlatform, so none of them runs the FreeRTOS migration step. Ids 1 to 9 load the PPC
 * runtime image constant and ids 18 to 24 load the i.MX image constant; both constants are
 * declared in the FreeRTOS partial. Most entries use the "config.param.Shark" key, while ids 21 to
 * 23 use the DualEthImx key that ControllerConfigurationPropertiesImx also uses.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  using System.ComponentModel.Composition;
  using System.Reflection;

  using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
  using RALROVO.ApplicationModel.Infrastructure;
  using RALROVO.Drivers.SscpParser;

  public static partial class CaldelioPlatform
  {
    /// <summary>
    /// Id 1 passes empty hardware caps and version names.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxiPLC5xx_Platform = new ResourcePlatform(PlatformId.Linux, 1, "config.param.Shark", PpcRtImageFilename, "", "", Assembly.GetExecutingAssembly());

    /// <summary>
    /// ControllerPrototypesCaldelioPlatform lists this platform, together with
    /// LinuxMarkMXv2_Platform, as a target of the MarkMx auto-device prototype.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxMxio_Platform = new ResourcePlatform(PlatformId.Linux, 2, "config.param.Shark", PpcRtImageFilename, "markmx", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxiPLC_P100_Platform = new ResourcePlatform(PlatformId.Linux, 3, "config.param.Shark", PpcRtImageFilename, "iplc-p100", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxiPLC220_Platform = new ResourcePlatform(PlatformId.Linux, 4, "config.param.Shark", PpcRtImageFilename, "mark220", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxiPLC320_Platform = new ResourcePlatform(PlatformId.Linux, 5, "config.param.Shark", PpcRtImageFilename, "mark320", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxiPLC520_Platform = new ResourcePlatform(PlatformId.Linux, 6, "config.param.Shark", PpcRtImageFilename, "iplc520", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxMark325_Platform = new ResourcePlatform(PlatformId.Linux, 9, "config.param.Shark", PpcRtImageFilename, "mark325", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxMark320v2_Platform = new ResourcePlatform(PlatformId.Linux, 18, "config.param.Shark", ImxRtImageFilename, "mark320v2", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxMark220v2_Platform = new ResourcePlatform(PlatformId.Linux, 19, "config.param.Shark", ImxRtImageFilename, "mark220v2", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxMarkMXv2_Platform = new ResourcePlatform(PlatformId.Linux, 20, "config.param.Shark", ImxRtImageFilename, "markmxv2", "shark", Assembly.GetExecutingAssembly());

    /// <summary>
    /// This key is the same string as
    /// ControllerConfigurationPropertiesImx.SharkDualEthImxParametersTypeKey, which tags the
    /// property overrides in that class.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxImio105_Platform = new ResourcePlatform(PlatformId.Linux, 21, "config.param.Shark.DualEthImx", ImxRtImageFilename, "imio105v2", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxImio110_Platform = new ResourcePlatform(PlatformId.Linux, 22, "config.param.Shark.DualEthImx", ImxRtImageFilename, "imio110v2", "shark", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxIcio205_Platform = new ResourcePlatform(PlatformId.Linux, 23, "config.param.Shark.DualEthImx", ImxRtImageFilename, "icio205v2", "shark", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Uses the i.MX image but the plain "config.param.Shark" key, not the DualEthImx key.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform LinuxMark130_Platform = new ResourcePlatform(PlatformId.Linux, 24, "config.param.Shark", ImxRtImageFilename, "mark130v2", "shark", Assembly.GetExecutingAssembly());
  }
}
