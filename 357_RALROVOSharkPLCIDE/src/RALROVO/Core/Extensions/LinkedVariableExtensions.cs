/*
 * Filters linked variables down to those bound to a given property definition. The source-based
 * overloads pass the source's LinkedVariables to the enumerable overload, and the FindVariable
 * overloads return the first match or null. Because the searches are iterators, the null checks
 * run only when the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.Core.Extensions
{
    public static class LinkedVariableExtensions
    {
        public static IEnumerable<LinkedVariable> FindVariables(this IEnumerable<LinkedVariable> variables, PropertyDefinitionBase property)
        {
            if (variables == null)
                yield break;

            foreach (var v in variables)
            {
                // This is static object.Equals, so a null property matches variables whose
                // Property is also null instead of throwing.
                if (Equals(property, v.Property))
                    yield return v;
            }
        }

        public static IEnumerable<LinkedVariable> FindVariables(this ILinkedVariables variablesSource, PropertyDefinitionBase property)
        {
            if (variablesSource == null)
                yield break;

            foreach (var v in FindVariables(variablesSource.LinkedVariables, property))
                yield return v;
        }

        public static LinkedVariable FindVariable(this ILinkedVariables variablesSource, PropertyDefinitionBase property)
        {
            // FirstOrDefault stops the lazy search at the first match, so later variables are
            // never examined.
            return FindVariables(variablesSource, property).FirstOrDefault();
        }

        public static LinkedVariable FindVariable(this IEnumerable<LinkedVariable> variables, PropertyDefinitionBase property)
        {
            return FindVariables(variables, property).FirstOrDefault();
        }
    }
}
