namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;

/// <summary>
///     The type of a button
/// </summary>
public enum ButtonType
{
    /// <summary>
    /// This is a button which shows a label
    /// </summary>
    Text,
    
    /// <summary>
    /// This is a button which shows an icon
    /// </summary>
    Icon,
    
    /// <summary>
    /// This is a button which shows an image
    /// </summary>
    Image
}
