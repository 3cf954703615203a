/*
 * Enums for the packing side and the compression algorithm, serialized by name. Both default to
 * None at 0, so an omitted value means no packing.
 */
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    #region FilePacker

    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum FilePacker
    {
        None = 0,

        Server = 1,

        Client = 2
    }
    #endregion

    #region FilePackerAlg

    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum FilePackerAlg
    {
        None = 0,

        Deflate = 1,
        GZip = 2
    }
    #endregion
}
