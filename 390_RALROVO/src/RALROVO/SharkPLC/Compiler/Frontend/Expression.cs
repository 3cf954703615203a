using System;
using RALROVO.SharkPLC.Compiler.Ast;
using System.Diagnostics.Contracts;
using System.Linq;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Backend;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
    /// <summary>
    /// Flags indicating expression special states.
    /// </summary>
    [Flags]
    public enum ExpressionFlags
    {
        /// <summary>
        /// Expression contains "dereference" modifier.
        /// </summary>
        Dereference = 0x00000100 >> 6,
        /// <summary>
        /// Expression is built from call argument, that has "NOT" modifier.
        /// </summary>
        SupressDynamicInvocation = 0x00000100 >> 5,
        /// <summary>
        /// Constant used in expression should stay typed with 'expression type' and will not be inference during generation phase.
        /// </summary>
        StronglyTypedConstant = 0x00000100 >> 4,
        /// <summary>
        /// "THIS" expression mask.
        /// </summary>
        This = 0x00000100 >> 3,
        /// <summary>
        /// Expression result is a readable value.
        /// </summary>
        R_Value = 0x00000100,
        /// <summary>
        /// Expression result is a writable value.
        /// </summary>
        L_Value = 0x00000100 << 1,
        /// <summary>
        /// Expression result is a writable definit.
        /// </summary>
        L_Writeable = 0x00000100 << 2,
        /// <summary>
        /// L-Value mask.
        /// </summary>
        L_ValueMask = L_Value | L_Writeable
    }

    /// <summary>
    /// L-value enumeration.
    /// </summary>
    public enum LValue
    {
        /// <summary>
        /// LValue is writable.
        /// </summary>
        Writable = (int)ExpressionFlags.L_ValueMask,
        /// <summary>
        /// LValue is not writable.
        /// </summary>
        NotWritable = (int)ExpressionFlags.L_Value,
        /// <summary>
        /// LValue is not at all.
        /// </summary>
        NotAtAll = 0
    }
}
