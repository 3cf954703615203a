/*
 * Localized UI labels for the UniPi detection dialogs. Each property calls GT on every access, so
 * the text follows the catalog that is current at that moment.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.UniPi.Resources
{
  public static class Strings
  {
    public static string DetectionProgress => "Detection Progress".GT();
    public static string StartAddress => "Start Address:".GT();
    public static string EndAddress => "End Address:".GT();
    public static string FoundModules => "Found modules".GT();
    public static string FoundModulesImport => "Import".GT();
    public static string FoundModulesAddress => "Address".GT();
    public static string FoundModulesType => "Type".GT();
    public static string FoundModulesVersion => "FW version".GT();
  }
}
