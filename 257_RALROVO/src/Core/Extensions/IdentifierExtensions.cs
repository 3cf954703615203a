using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.Core.Extensions
{
    public static class IdentifierExtensions
    {
        /// <summary>
        /// The identifiers among a compound's parts (operators left out), count of them.
        /// </summary>
        public static IIdentifier[] GetIdentifiersOnly(this object[] compounds, int count)
        {
            var result = new IIdentifier[count];
            int n = 0;
            foreach (var item in compounds)
                if (item is IIdentifier identifier && n < count)
                    result[n++] = identifier;
            return result;
        }

        /// <summary>
        /// Creates identifier.
        /// </summary>
        public static IIdentifier AsIdentifier(this ICompoundIdentifier ci)
        {
            return ci;
        }

        /// <summary>
        /// Creates identifier.
        /// </summary>
        public static IIdentifier AsIdentifier(this string ci, bool preservecase = false)
        {
            // With preservecase false the name is cached in lower case, so "Motor" and "MOTOR"
            // yield the same instance.
            if (preservecase)
            {
                return CasePreservingIdentifier.Create(ci);
            }

            return CanonicalIdentifier.Create(ci);
        }

        /// <summary>
        /// Creates identifier.
        /// </summary>
        public static IIdentifier AsIdentifier(this IEnumerable<string> ci, bool preservecase = false)
        {
            if (preservecase)
            {
                return CasePreservingCompoundIdentifier.Create(ci, false);
            }

            return CanonicalCompoundIdentifier.Create(ci, false);
        }

        /// <summary>
        /// Returns true if this identifier starts with the given identifier.
        /// </summary>
        public static bool StartsWith(this ICompoundIdentifier ident, IIdentifier value)
        {
            // A null on either side is never a prefix and gives false, not an exception.
            if (ident == null || value == null)
            {
                return false;
            }
            
            if (ident.Equals(value))
            {
                return true;
            }

            var input = AsCompound(value);

            // A prefix must have fewer parts than the identifier; equal paths were already
            // accepted by the Equals check above.
            if (input.Count >= ident.Count)
            {
                return false;
            }

            // The canonical parts are compared one by one, so a prefix must match whole parts.
            return ident.CanonicalForm.Value.StartsWith(input.CanonicalForm.Value);
        }

        public static ICompoundIdentifier AsCompound(this IIdentifier ident)
        {
            if (ident == null)
            {
                return null;
            }

            if (ident is ICompoundIdentifier iCompoundIdentifier)
            {
                return iCompoundIdentifier;
            }

            // A simple identifier is wrapped as a one-part compound so part counts can be
            // compared.
            return CasePreservingCompoundIdentifier.Create(new[] {ident}, false);
        }
    }
}
