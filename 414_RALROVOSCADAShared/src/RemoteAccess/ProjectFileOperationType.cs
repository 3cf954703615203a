/*
 * Lists project file operations, numbered from 1, so the default value 0 names none.
 */
using RALROVO.Core.Persistence.Storage;
using RALROVO.SCADA.Shared.Persistence.Storage;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public enum ProjectFileOperationType
    {
        CreateOrUpdate = 1,

        Delete = 2,

        CleanUp = 3,

        Rename = 4
    }
}
