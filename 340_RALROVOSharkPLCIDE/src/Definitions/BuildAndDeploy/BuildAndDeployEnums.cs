using System;

// The build flags and the parameter-file key types, which no part declares; written from
// their callers (BuildTaskParameters, RecompilationManager, the build commands; GetParameterFileId's
// callers in 255, 323, 330, 404 and the SetupImage tasks). The key types are written out by name
// (ToString) into the project metadata, so only the names matter.
namespace RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy
{
    [Flags]
    public enum BuildTaskFlags
    {
        None = 0,
        Rebuild = 1
    }

    public enum OemKeyDataType
    {
        Bool,
        Boolean,
        Byte,
        Enumeration,
        IP4,
        Int16,
        Logical,
        Numeric,
        SignedInteger32,
        String,
        UInt16,
        Uint32
    }
}
