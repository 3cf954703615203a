/*
 * Represents an enumerated type as an array of value identifiers, with lookups by string.
 */
using System;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Enumerated Type
    /// </summary>
    public class EnumeratedType : Type
    {
        #region API

        public CasePreservingIdentifier[] Values { get; set; }

        protected override bool CanHoldChildren => false;

        /// <summary>
        /// Builds an identifier from the string and returns its first position under the
        /// identifier's equality, or -1 when it is absent.
        /// </summary>
        public int GetIndexOf(string value)
        {
            var v = CasePreservingIdentifier.Create(value);
            return Array.IndexOf(Values, v);
        }

        /// <summary>
        /// Returns the stored identifier rather than the lookup key, or
        /// CasePreservingIdentifier.Empty when nothing matches.
        /// </summary>
        public CasePreservingIdentifier GetIdentifier(string value)
        {
            var i = CasePreservingIdentifier.Create(value);
            var idx = Array.IndexOf(Values, i);
            if (idx >= 0)
                return Values[idx];
            return CasePreservingIdentifier.Empty;
        }

        #endregion
    }
}
