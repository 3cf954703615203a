using System;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// The base abstraction for all Type objects
    /// </summary>
    public class Type : LibraryElement
    {
        #region API

        /// <summary>
        /// The default value for variables of this type; it may be null.
        /// </summary>
        public InitialValue InitialValue { get; set; }

        /// <summary>
        /// Whether the type is not actually named but rather represented through the textual representation
        /// </summary>
        public bool Unnamed { get; set; }

        #endregion

        #region Construction

        protected Type() : base(null)
        {
        }

        protected Type(Library library) : base(library)
        {
        }

        #endregion
    }
}
