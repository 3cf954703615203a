using System;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Semantic Representation of a Derived Type
    /// Needs a special representation for UDTs and structured representations
    /// </summary>
    public class DerivedType : Type
    {
        #region API

        /// <summary>
        /// The type this derived type is built on; it has no children of its own.
        /// </summary>
        public Type BaseType { get; set; }

        protected override bool CanHoldChildren => false;

        #endregion
    }
}
