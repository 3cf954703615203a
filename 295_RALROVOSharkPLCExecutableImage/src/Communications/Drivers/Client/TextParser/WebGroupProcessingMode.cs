namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;

/// <summary>
/// Written only for request, header and URL-encode groups.
/// </summary>
public enum WebGroupProcessingMode : byte
{
    Optional = 0x00,
    AtleastOnce = 0x01,
    PerRequest = 0x02,

    // The names the text-parser net driver (290) uses: a part written at least once before the
    // request is sent, a part written anew for each request.
    OnceInResponse = AtleastOnce,
    Overlapped = PerRequest,
}
