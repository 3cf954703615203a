/*
 * Shortens assembly-qualified type names to just the type name and assembly name. It splits only
 * on commas outside square brackets, so generic arguments stay whole.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Extensions;

public static class Types
{
    /// <summary>
    /// Removes unnecesary stuff from FullName to make it sorter
    /// </summary>
    public static string NameWithAssemblyName(this Type t)
    {
        return GetNameWithAssemblyName(t.AssemblyQualifiedName);
    }


    public static string GetNameWithAssemblyName(this string assemblyQualifiedName)
    {
        if (assemblyQualifiedName == null)
        {
            throw new ArgumentNullException(nameof(assemblyQualifiedName));
        }

        // Example: "G`1[[X, Lib2]], Lib, Culture=neutral" splits into "G`1[[X, Lib2]]", " Lib" and
        // " Culture=neutral", which gives "G`1[[X, Lib2]], Lib".
        string[] splitted = SplitTopLevel(assemblyQualifiedName);
        // A name without a top-level comma, such as a bare type name, yields one part and is
        // rejected.
        if (splitted.Length < 2)
        {
            throw new ArgumentException("Not a qualified name.");
        }
        return splitted[0].Trim() + ", " + splitted[1].Trim();
    }

    private static string[] SplitTopLevel(string s)
    {
        var parts = new List<string>();
        int depth = 0, start = 0;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '[') depth++;
            else if (c == ']') depth--;
            else if (c == ',' && depth == 0)
            {
                parts.Add(s.Substring(start, i - start));
                start = i + 1;
            }
        }
        parts.Add(s.Substring(start));
        return parts.ToArray();
    }
}
