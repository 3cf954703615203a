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
        UrlEncode = 0x03
    }
}
