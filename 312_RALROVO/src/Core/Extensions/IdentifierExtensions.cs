/*
 * Tests whether a compound identifier begins with another identifier. A simple identifier is first
 * wrapped as a one-part compound, so both sides can be compared by part count and then by
 * canonical text.
 */
using System;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.Core.Extensions {
    public static class IdentifierExtensions {
        /// <summary>
        /// Jsou stejné, nebo to nesťahuje že nesúhlasí (např. hodnota je IO.X1 a ident je IO.X123 =>  false)
        /// </summary>
        public static bool StartsWith(this ICompoundIdentifier ident, IIdentifier value)
        {
            if (ident == null || value == null) {
                return false;
            }

            if (ident.Equals(value)) {
                return true;
            }

            var vs = value.AsCompound();
            // Only a strictly shorter value can be a proper prefix. For IO.X1 against IO.X123,
            // both have two parts, so this returns false before the text comparison could match.
            if (vs.Count >= ident.Count) {
                return false;
            }

            return ident.CanonicalForm.Value.StartsWith(vs.CanonicalForm.Value);
        }

        public static ICompoundIdentifier AsCompound(this IIdentifier ident)
        {
            if (ident == null) {
                return null;
            }
            if (ident is ICompoundIdentifier) {
                return (ident as ICompoundIdentifier);
            }

            return CasePreservingCompoundIdentifier.Create(new[] { ident }, false);
        }
    }
}
