using System;

namespace RALROVO.AlvoTix.Platforms.MiniPLC
{
    /// <summary>
    /// Ties an engine variable name to its index and GUID. The fields are public and can be changed
    /// after construction.
    /// </summary>
    class NativeVariableMapping
    {
        public NativeVariableMapping(string engineVariableName, int variableIndex, Guid guid)
        {
            EngineVariableName = engineVariableName;
            VariableIndex      = variableIndex;
            GUID               = guid;
        }
        public string EngineVariableName;
        public int    VariableIndex;
        public Guid   GUID;
    }
}
