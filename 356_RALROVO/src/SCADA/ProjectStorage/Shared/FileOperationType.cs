/*
 * File operation kinds, serialized by name. The values 0 to 4 also map integer JSON input.
 */
using Newtonsoft.Json.Converters;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    #region FileOperationType

    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public enum FileOperationType
    {
        Add = 0,
        Delete = 1,
        Vacuum = 2,
        Rename = 3,
        Recover = 4
    }
    #endregion
}
