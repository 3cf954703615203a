/*
 * Finds every exported type in the folder's *.dll files that derives from ModuleLibrary<T> and
 * creates an instance of each, passing all of them the same constructor arguments. Each instance
 * is told through LibraryLoaded before the next one is made, and the instances can then be
 * enumerated in the order they were found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Shared.Plugins
{
    public class LibraryClient<T> : IEnumerable<ModuleLibrary<T>>
    {
        private string m_LibraryPath;
        List<ModuleLibrary<T>> m_Libraries;

        public LibraryClient(IServerEnvironment serverEnvironment, string libraryPath, ILoggerFactory loggerFactory, params object[] libraryCtorParams)
        {
            m_LibraryPath = libraryPath;
            var assemblyInfos = Loader<ModuleLibrary<T>>.LoadImplementingTypes(libraryPath, "*.dll", loggerFactory);

            m_Libraries = new List<ModuleLibrary<T>>();

            foreach (var assemblyInfo in assemblyInfos)
            {
                ModuleLibrary<T> lib;
                // If a type has no constructor matching libraryCtorParams, Activator throws and
                // the exception leaves this constructor, so no later library is created.
                m_Libraries.Add(lib = (ModuleLibrary<T>)Activator.CreateInstance(assemblyInfo.ImplementingType, libraryCtorParams));
                // Runs right after this instance is created and added, before the next type is
                // instantiated.
                lib.LibraryLoaded(serverEnvironment);
            }
        }

        IEnumerator<ModuleLibrary<T>> IEnumerable<ModuleLibrary<T>>.GetEnumerator()
        {
            return m_Libraries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Libraries.GetEnumerator();
        }
    }
}
