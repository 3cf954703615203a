using RALROVO.Drivers.SscpParser;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  /// <summary>
  /// This class includes statically defined SCADA IDE platform definitions
  /// Runtime images provided by all resource packages are to be associated with one of these platforms
  /// or with one of platforms list PlatformManager after all.
  /// 
  /// This list will be shared and visible after all whatever resource package is installed 
  /// (even if package is not actually installed or its assembly cannot be loaded)
  /// 
  /// 
  /// Before changing this, please be aware how the previous version of this SW works and how the same change will affect this SW when previous version is run.
  /// ADD ONLY 
  /// </summary>
  public class DefaultPlatforms
  {
  /// <summary>
  /// Linux platform with no runtime image; its capabilities and version rules come from the "linux"
  /// resources.
  /// </summary>
  [Export(typeof(IControllerPlatform))] private static IControllerPlatform m_LinuxGenericPlatform = new ResourcePlatform(PlatformId.Linux, 0, "config.param.Shark", "", "linux", "linux");
  }
}
