/*
 * Scans a folder for files matching a search pattern and loads each one as an assembly. It returns
 * every exported type that either derives from class T at any depth or implements interface T,
 * paired with its assembly. A failure in one file is logged and that file is skipped. A failure
 * while reading the folder is logged and returns whatever was collected so far. The logger is
 * created on the first call that supplies a factory, and later calls reuse it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Plugins
{
    /// <summary>
    /// Loads plugin libraries.
    /// </summary>
    public static class Loader<T>
    {
        /// <summary>
        /// This is a static field of a generic class, so each closed Loader&lt;T&gt; keeps its own
        /// logger.
        /// </summary>
        private static ILogger logger;

        public static List<PluginAssemblyInfo> LoadImplementingTypes(string path, string searchPattern, ILoggerFactory loggerFactory)
        {
            var implementingTypes = new List<PluginAssemblyInfo>();

            try
            {
                // Once set, the logger ignores factories passed in later calls; a null factory
                // leaves it null, and logging is then skipped.
                if (logger == null)
                    logger = loggerFactory?.CreateLogger("Loader");
            }
            catch
            {
            }

            try
            {
                if (Directory.Exists(path))
                {
                    var dlls = Directory.GetFiles(path, searchPattern);
                    foreach(var dll in dlls)
                    {
                        try
                        {
                            // The file path is used only to read the assembly name, and the
                            // assembly is then loaded by that full name.
                            Assembly asm = Assembly.Load(AssemblyName.GetAssemblyName(dll).FullName);
                            Type[] exportedTypes = asm.GetExportedTypes();
                            Type checkedType = typeof(T);

                            foreach (Type type in exportedTypes)
                            {
                                //Check whether type implements checkedType
                                bool implements = false;
                                // For a class T, InheritsFrom starts at the candidate's base type,
                                // so T itself never matches, only its descendants. If T is neither
                                // a class nor an interface, implements stays false.
                                if (checkedType.IsClass)
                                {
                                    implements = InheritsFrom(checkedType, type);
                                }
                                else if (checkedType.IsInterface)
                                {
                                    // FindInterfaces also reports inherited interfaces, so a type
                                    // that implements T only through a base class still matches.
                                    Type[] filteredTypes = type.FindInterfaces(delegate (Type m, Object filterCriteria) {
                                        return m == checkedType;
                                    }, null);

                                    implements = (filteredTypes != null) && filteredTypes.Length > 0;
                                }

                                if (implements)
                                {
                                    var pai = new PluginAssemblyInfo();
                                    pai.ImplementingAssembly = asm;
                                    pai.ImplementingType = type;
                                    implementingTypes.Add(pai);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            logger?.LogError(ex, $"Loading assembly {dll} error");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "Loading assemblies error " + ex.Message);
            }

            return implementingTypes;
        }

        /// <summary>
        /// Climbs t's base-type chain and reports whether ancestor appears above t. Example: for C
        /// : B : A with ancestor A, the loop visits B, then A, and returns true. If it reaches
        /// object without a match, it returns false.
        /// </summary>
        private static bool InheritsFrom(Type ancestor, Type t)
        {
            if (!t.IsClass)
                return false;

            Type objectType = typeof(Object);
            do
            {
                t = t.BaseType;
                if (t == ancestor)
                    return true;
            }while(t != objectType);

            return false;
        }
    }
}
