using System;
using System.Collections;
using System.Reflection;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;

namespace RALROVO.EvaluationEngine.FBD
{
    /// <summary>
    /// Box library record definition.
    /// </summary>
    public class BoxLibrary
    {
        private IFBDLibraryAccessor m_library_accessor;
        private Assembly m_assembly;
        private Guid m_library_guid;

        /// <summary>
        /// Library accessor interface
        /// </summary>
        public IFBDLibraryAccessor LibraryAccessor
        {
            get { return m_library_accessor; }
        }

        /// <summary>
        /// Unique library GUID
        /// </summary>
        public Guid LibraryGUID
        {
            get { return m_library_guid; }
        }

        /// <summary>
        /// Reference to assembly
        /// </summary>
        public Assembly AssemblyReference
        {
            get { return m_assembly; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="library_guid">Unique library GUID</param>
        /// <param name="assembly">Assembly</param>
        /// <param name="library_accessor">Library accessor interface</param>
        public BoxLibrary(Guid library_guid, Assembly assembly, IFBDLibraryAccessor library_accessor)
        {
            m_library_guid = library_guid;
            m_assembly = assembly;
            m_library_accessor = library_accessor;
        }
    }

    /// <summary>
    /// Class containing all available boxes ("plugins").
    /// </summary>
    public class BoxPluginsManipulation : IEnumerable
    {
        private string m_plugins_path;
        private ArrayList m_libraries = new ArrayList();       

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="plugins_path">Plugins path</param>
        public BoxPluginsManipulation(string plugins_path)
        {
            // Guarantees exactly one trailing separator, whether or not the given path has one.
            m_plugins_path = plugins_path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            PluginAssemblyInfo[] plugin_info_arr = Plugins.LoadTypesImplementingTypes(
                typeof(IFBDLibraryAccessor), m_plugins_path, "*.dll");

            foreach (PluginAssemblyInfo info in plugin_info_arr)
            {
                Type refType = info.ImplementingType;

                // Types whose instance is not an IFBDLibraryAccessor are skipped without error.
                IFBDLibraryAccessor plugin = info.ImplementingAssembly.CreateInstance(refType.FullName) as IFBDLibraryAccessor;
                if (plugin != null)
                    m_libraries.Add(new BoxLibrary(plugin.LibraryGUID, info.ImplementingAssembly, plugin));
            }

            CreateUserNodeLibraries(m_plugins_path);
        }

        /// <summary>
        /// Create user node libraries
        /// </summary>
        /// <param name="plugin_path"></param>
        public void CreateUserNodeLibraries(string plugin_path)
        {
        }

        /// <summary>
        /// Create node.
        /// </summary>
        /// <param name="library_guid">Library guid.</param>
        /// <param name="type_name">Node type name..</param>
        /// <param name="guid">Instance guid.</param>
        /// <returns>Retuns new node or null on unknown library/node.</returns>
        public FunctionNode CreateNode(Guid library_guid, string type_name, Guid guid)
        {
            // Linear search; only the first library with a matching GUID is asked, and its result,
            // even null, is returned.
            for (int cnt = 0; cnt < Count; cnt++)
            {
                BoxLibrary library = this[cnt];

                if (library.LibraryGUID == library_guid)
                {
                    return library.LibraryAccessor.CreateNode(type_name, guid);
                }
            }

            return null;
        }

        /// <summary>
        /// Obtain node description.
        /// </summary>
        /// <param name="p_node">Referenced node.</param>
        /// <returns>Node description or null.</returns>
        public FBDDescription GetNodeDescription(FunctionNode p_node)
        {
            for (int cnt = 0; cnt < Count; cnt++)
            {
                BoxLibrary library = this[cnt];
              
                // GetFBD is called twice for the library that matches; the first non-null answer
                // wins.
                if (library.LibraryAccessor.GetFBD(p_node) != null)
                    return library.LibraryAccessor.GetFBD(p_node);
            }

            return null;
        }

        /// <summary>
        /// Library indexer.
        /// </summary>
        public BoxLibrary this[int index]
        {
            get { return m_libraries[index] as BoxLibrary; }
        }

        /// <summary>
        /// Libraries count.
        /// </summary>
        public int Count
        {
            get { return m_libraries.Count; }
        }

        /// <summary>
        /// Internal routine for obtaining library guid from assembly reference
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public Guid GetAssemblyGuid(Assembly assembly)
        {
            foreach (BoxLibrary bl in m_libraries)
                if (assembly == bl.AssemblyReference)
                    return bl.LibraryGUID;

            // Guid.Empty means the assembly belongs to no loaded library.
            return Guid.Empty;
        }

        /// <summary>
        /// Obtain enumerator.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_libraries.GetEnumerator();
        }
    }
}
