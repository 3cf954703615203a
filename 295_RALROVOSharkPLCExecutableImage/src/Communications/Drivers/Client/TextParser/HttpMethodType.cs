/*
 * Lists the one-byte HTTP method codes that web groups store. CustomFlag is the high bit 0x80 and
 * marks a custom method; the length of that method's name fills the low seven bits.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser
{
    public enum HttpMethodType : byte
    {
        Post = 0x00,
        Get = 0x01,
        Trace = 0x02,
        Put = 0x03,
        Options = 0x04,
        Head = 0x05,
        Delete = 0x06,
        CustomFlag = 0x80,

        // The names the text-parser net driver (290) uses.
        POST = Post,
        GET = Get,
        TRACE = Trace,
        PUT = Put,
        OPTIONS = Options,
        HEAD = Head,
        DELETE = Delete,
        CUSTOM = CustomFlag,
    }
}
