/*
 * A container element in the library tree. An unnamed namespace counts as a default namespace, and
 * named ones come from the string constructor.
 */
using System;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Represents a container for other elements
    /// </summary>
    public class Namespace : LibraryElement
    {
        #region API

        public static Namespace Default => Library.BaseLibrary.DefaultNamespace;

        public bool IsDefault => NameIdentifier == CasePreservingIdentifier.Empty;

        /// <summary>
        /// Rejects null or empty names, because an Empty name would make the namespace report
        /// IsDefault.
        /// </summary>
        public Namespace(string name) : this()
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("name must not be empty or null");
            NameIdentifier = CasePreservingIdentifier.Create(name);
        }

        #region Children

        #endregion

        #endregion

        #region Construction

        public Namespace()
        {
        }

        /// <summary>
        /// Binds the namespace to a library directly; a null library throws ArgumentException.
        /// </summary>
        internal Namespace(Library library) : base(library)
        {
            if (library == null) throw new ArgumentException("Library must not be null");
        }

        #endregion
    }
}
