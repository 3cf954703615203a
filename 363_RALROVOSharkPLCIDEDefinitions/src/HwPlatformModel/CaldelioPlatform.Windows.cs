/*
 * Exports the single Windows runtime platform: id 0 under PlatformId.Windows, with the Winruntime
 * configuration key, an empty runtime image name and "windows" as both the caps and version names.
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
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform _WindowsPlatform = new ResourcePlatform(PlatformId.Windows, 0, "config.param.Winruntime", "",
      "windows", "windows",
        Assembly.GetExecutingAssembly());
  }
}
