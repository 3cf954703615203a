using System;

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

        string[] splitted = assemblyQualifiedName.Split(',');
        if (splitted.Length < 2)
        {
            throw new ArgumentException("Not a qualified name.");
        }
        return splitted[0].Trim() + ", " + splitted[1].Trim();
    }
}
