using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// (written from its caller, the OPC export): where a client reads a variable of a controller's last
    /// compilation, as the SSCP data points' deploy (424) resolves it: the communication uid of its root variable
    /// from the persistent id map, the offset and length of its value (a field path's member) in that variable's
    /// section. False when the variable is not in the compiled program (no id or no section).
    /// </summary>
    static class VariableCommParams
    {
        public static bool GetVariableCommParams(this VariableModel variable, IDictionary<SectionMapKey, ProgramPartSection> sectionMap, IdMap idMap,
            out uint commUid, out uint offset, out uint length)
        {
            offset = length = 0;
            commUid = 0;
            return idMap != null && idMap.TryGetValue(variable.VariableParentOrSelf.GetIdKey(), out commUid)
                && variable.GetOffsetAndLength(sectionMap, out _, out offset, out length);
        }
    }
}
