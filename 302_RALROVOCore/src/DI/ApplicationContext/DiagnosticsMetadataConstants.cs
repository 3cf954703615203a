namespace RALROVO.Core.DI.ApplicationContext;

/// <summary>
/// Constants used for the diagnostics metadata.
/// </summary>
public class DiagnosticsMetadataConstants
{
    /// <summary>
    /// The key for the name of the sender application.
    /// </summary>
    public const string SenderApplicationName = "SenderApplicationName";

    /// <summary>
    /// The key for the id of the sender application.
    /// </summary>
    public const string SenderApplicationId = "SenderApplicationId";
}
