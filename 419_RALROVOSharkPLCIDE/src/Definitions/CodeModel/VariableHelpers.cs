/*
 * Decides whether a proposed name is free. It parses the name into a canonical compound identifier
 * and searches the modules table for that identifier within the given scope, or within the default
 * namespace. A null or empty name counts as not unique.
 */
using System.Collections.Generic;
using System.Linq;

using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using static RALROVO.SharkPLC.Compiler.STLib.Library;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    public static class VariableHelpers
    {
        public static bool IsVariableNameUnique(string newVariableName, IEnumerable<LibraryElement> scope = null)
        {
            bool unique = false;
            if (!string.IsNullOrEmpty(newVariableName))
            {
                (var simpleName, var nameIdentifiers) = Compiler.Compiler.ParseNameChecked(newVariableName);
                var newVariableIdentifier = CanonicalCompoundIdentifier.Create(nameIdentifiers);

                foreach (var element in scope ?? Enumerable.Empty<LibraryElement>())
                {
                    // A Function in scope with an equal identifier ends the check with true before
                    // the modules table is searched.
                    if (element is Function && element.NameIdentifier.Equals(newVariableIdentifier))
                    {
                        return true;
                    }
                }
            
                // A missing or empty scope, or one holding only null entries, falls back to the
                // base library's default namespace.
                if (scope == null || !scope.Any(ns => ns != null))
                {
                    scope = new[] { BaseLibrary.DefaultNamespace };
                }

                var foundVariableByName = TypeManager.Current.AllModulesTable.FindAny(scope, newVariableIdentifier);

                // The name counts as unique only when FindAny finds nothing in the chosen scope.
                if (foundVariableByName == null)
                {
                    unique = true;
                }
            }

            return unique;
        }
    }
}
