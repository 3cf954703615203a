using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;


namespace RALROVO.EvaluationEngine.FBD
{
public class BoxLibrary
{
  IFBDLibraryAccessor m_library_accessor;
  Assembly            m_assembly;
  Guid                m_library_guid;

  public IFBDLibraryAccessor  LibraryAccessor   { get { return m_library_accessor; } }
  public Guid                 LibraryGUID       { get { return m_library_guid;     } }
  public Assembly             AssemblyReference { get { return m_assembly;         } }

  public BoxLibrary(Guid library_guid, Assembly assembly, IFBDLibraryAccessor library_accessor)
  {
    m_library_guid = library_guid;
    m_assembly = assembly;
    m_library_accessor = library_accessor;
  }
}

/// <summary>
/// Loads every *.dll under the plugin directory that implements IFBDLibraryAccessor and keeps one
/// BoxLibrary per accessor created.
/// </summary>
public class BoxPluginsManipulation : IEnumerable
{
#region fields
    /// <summary>
    /// Adresar, odkud se nahravaji zakladni FBD knihovny.
    /// </summary>
    private string m_plugins_path;
    private ArrayList m_libraries = new ArrayList();
#endregion fields

#region constructors

    /// <summary>
    /// Zkonstruuje plugin manazera, nahraje do nej pluginy a prevezme do sve default knihovny.
    /// </summary>
    /// <param name="plugins_path">Cesta k adresari pluginu.</param>
    public BoxPluginsManipulation(string plugins_path)
    {
        // The path is normalized to exactly one trailing separator, so "C:\p" and "C:\p\\" both
        // become "C:\p\".
        m_plugins_path = plugins_path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;

        // Z pluginu, nalezejicich ve specifikovanem adresari, vyberu ty, ktere implementuji
        // rozhrani IFBDLibraryAccessor, a nahraju je.
        PluginAssemblyInfo[] assembly_infos = Plugins.LoadTypesImplementingTypes(typeof(IFBDLibraryAccessor), m_plugins_path, @"*.dll");

        foreach (PluginAssemblyInfo assembly_info in assembly_infos)
        {
            Type implementing_type = assembly_info.ImplementingType;
            // Built by type name through the default constructor. If the result is not an
            // accessor, that type is skipped.
            IFBDLibraryAccessor library_accessor = assembly_info.ImplementingAssembly.CreateInstance(implementing_type.FullName) as IFBDLibraryAccessor;					
          
            // load library
            if (library_accessor != null)
            {
                m_libraries.Add(new BoxLibrary(library_accessor.LibraryGUID, assembly_info.ImplementingAssembly, library_accessor));
            }
        }

        CreateUserNodeLibraries(m_plugins_path);
    }

    public void CreateUserNodeLibraries(string plugin_path)
    {
    }

#endregion constructors

#region methods

  /// <summary>
  /// Vytvori node pomoci knihovny se zadanym guidem.
  /// </summary>
  public FunctionNode CreateNode(Guid library_guid, string type_name, Guid guid)
  {
    // The first library with a matching GUID wins; null means no library has that GUID. A null
    // from the library itself is also returned unchanged.
    for (int i = 0; i < Count; ++i)
    {
      BoxLibrary library = this[i];

      // Je knihovna hledaneho guidu?
      if (library.LibraryGUID == library_guid)
      {
        return library.LibraryAccessor.CreateNode(type_name, guid);
      }
    }

    return null;
  }

  public FBDDescription GetNodeDescription(FunctionNode p_node)
  {
      for (int i = 0; i < Count; i++)
      {

          BoxLibrary library = this[i];

          // Returns the first library that describes the node. GetFBD is called a second time to
          // fetch the result.
          if (library.LibraryAccessor.GetFBD(p_node) != null)
          {
              return library.LibraryAccessor.GetFBD(p_node);
          }
      }
      return null;
   }
#endregion methods

#region properties

    /// <summary>
    /// Indexer nad plugin manazerem. Vraci knihovnu na zadanem indexu.
    /// </summary>
    public BoxLibrary this[int index]
    {
        get { return m_libraries[index] as BoxLibrary; }
    }

    /// <summary>
    /// Vraci pocet prvku v plugin manazeru.
    /// </summary>
    public int Count
    {
        get { return m_libraries.Count; }
    }

    /// <summary>
    /// Vrati guid knihovny na zaklade sestaveni, ve kterem je umisteny
    /// </summary>
    /// <param name="assembly"></param>
    /// <returns></returns>
    public Guid GetAssemblyGuid(Assembly assembly)
    {
      foreach (BoxLibrary library in m_libraries)
      {
        if (Object.ReferenceEquals(assembly, library.AssemblyReference))
          return library.LibraryGUID;
      }

      // Guid.Empty means the assembly is not one of the loaded libraries; the match is by
      // reference, not by name.
      return Guid.Empty;
    }
#endregion properties

#region enumerating

    public IEnumerator GetEnumerator()
    {
        return m_libraries.GetEnumerator();
    }

#endregion enumerating
}

}
