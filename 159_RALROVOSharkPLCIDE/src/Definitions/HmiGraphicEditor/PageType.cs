namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

/// <summary>
///     The type of a page
/// </summary>
public enum PageType
{
    /// <summary>
    /// This is a normal non-screen-saver page
    /// </summary>
    Page,
    
    /// <summary>
    /// This is a screen saver page
    /// </summary>
    ScreenSaver
}
