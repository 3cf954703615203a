/*
 * Holds a set of library elements plus a filter over them, with value equality that ignores the
 * order of elements.
 */
using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using RALROVO.SharkPLC.IDE.Views.StCodeEditor;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
    class ScopesResult:IEquatable<ScopesResult>
    {
        public IEnumerable<LibraryElement> Scopes;
        public Func<LibraryElement, bool> SuggestedFilter;

        public static ScopesResult FromScopes(IEnumerable<LibraryElement> scopes,Func<LibraryElement, bool> filter=null)
        {
            // A null filter becomes an accept-all predicate, so callers can invoke SuggestedFilter
            // without a null check.
            return new ScopesResult() { Scopes = scopes, SuggestedFilter = filter ?? new Func<LibraryElement, bool>(x => true) };
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScopesResult);
        }

        public bool Equals(ScopesResult other)
        {
            if (other == null)
                return false;

            // Counts must match first; the set difference below then checks membership, so {A,B}
            // equals {B,A}.
            if (other.Scopes.Count() != this.Scopes.Count())
                return false;

            // Filters are compared as delegates, not by how they behave.
            if (other.SuggestedFilter != this.SuggestedFilter)
                return false;


            // Except matches elements with LibraryElement's default equality.
            if (other.Scopes.Except(this.Scopes).FirstOrDefault() != null)
                return false;





            return true;
        }
    }
}
