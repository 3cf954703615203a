namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;

/// <summary>
/// Written only for request, header and URL-encode groups.
/// </summary>
public enum WebGroupProcessingMode : byte
{
    Optional = 0x00,
    AtleastOnce = 0x01,
    PerRequest = 0x02,
}
