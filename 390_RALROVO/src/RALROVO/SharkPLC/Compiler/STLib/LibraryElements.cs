using System;
using System.Diagnostics.Contracts;
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Represents constants used within library elements.
    /// </summary>
    public static class Limits
    {
        /// <summary>
        /// Specifies maximum number of elements within a single array dimension.
        /// </summary>
        public const Int32 MaxArrayDimensionExtent = 1048576;
        /// <summary>
        /// Specifies maximum total extent of linear array.
        /// </summary>
        public const Int32 MaxArrayExtent = 1048576;
        /// <summary>
        /// Maximum length of STRING.
        /// </summary>
        public const Int32 MaxStringLength = 16384;
        /// <summary>
        /// Default length of STRING.
        /// </summary>
        public const Int32 DefaultStringLength = 255;
        /// <summary>
        /// Maximum allowed dynamic parameter count per construct.
        /// Theoretically maximum ushort.MaxValue.
        /// </summary>
        public const Int32 MaxDynamicParametersCount = 512;
    }

    /// <summary>
    /// Represents type of marked method.
    /// </summary>
    public enum MethodType
    {
        /// <summary>
        /// Not marked method.
        /// </summary>
        None,
        /// <summary>
        /// Initializer method.
        /// </summary>
        Init,
        /// <summary>
        /// Finalize method.
        /// </summary>
        Finish,
        /// <summary>
        /// Main method.
        /// </summary>
        Main
    }
}
