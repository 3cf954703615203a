namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser
{
    /// <summary>
    /// One byte; it decides which extra fields a web group carries.
    /// </summary>
    public enum WebGroupType : byte
    {
        Response = 0x00,
        Request = 0x01,
        Header = 0x02,
        UrlEncode = 0x03,

        // The names the text-parser net driver (290) uses: the group that sends the request and
        // reads its response, the request body, a header, the URL arguments.
        ResponseBase = Response,
        RequestPayload = Request,
        HeaderWriter = Header,
        ArgumentField = UrlEncode
    }
}
