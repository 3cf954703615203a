// WebEditor resource strings class

namespace RALROVO.SharkPLC.IDE.WebEditor.Resources
{
  using GT = RALROVO.Core.Gettext.GT;

  /// <summary>
  /// Each property calls GT._ on every read instead of caching the translated text.
  /// </summary>
  public static class Strings
  {
    public static string Start => GT._("Start");
    public static string End => GT._("End");
    public static string Offset => GT._("Offset");
    public static string Profile => GT._("Profile");
    public static string Apply => GT._("Apply");
    public static string SelectItems => GT._("Select what to upload:");
    /// <summary>
    /// These three labels match the three options of SelectItemsForUpload.
    /// </summary>
    public static string UploadAll => GT._("All");
    public static string UploadPanelsAndImages => GT._("Panels + Images");
    public static string UploadPanels => GT._("Panels");

  }
}
