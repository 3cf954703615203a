using System;
using RALROVO.SharkPLC.Compiler.Ast;
using System.Diagnostics.Contracts;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Backend;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
    /// <summary>
    /// Indicates special flags set for call parameters.
    /// </summary>
    public enum FunctionInvocationParamFlags
    {
        /// <summary>
        /// Parameter has no attached flags.
        /// </summary>
        None = 0x00000000,
        /// <summary>
        /// Parameter has "NOT" modifier.
        /// </summary>
        Not = 0x00000001,
    }

    /// <summary>
    /// Holds a type, its inferred type and an array of parameter indices; the array is null unless
    /// it is assigned.
    /// </summary>
    public struct ParamInferInfo
    {
        public STLib.Type GType;
        public STLib.Type InferredType;
        public Int32[] ParamIndices;
    }
}
