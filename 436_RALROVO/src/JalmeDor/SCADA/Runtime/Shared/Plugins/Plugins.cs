using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins {
/// <summary>
/// Auxiliary methods for plugin handling.
/// </summary>
public abstract class Plugins {
     /// <summary>
     /// Matches by exact type equality.
     /// </summary>
     private static bool Filter(Type t, object criteria) {
        if (criteria != null)
            return (t == (Type)criteria);
        else
            return false;
    }

    /// <summary>
    /// Loads assemblies from a given directory and gathers references to types that implement a given interface.
    /// </summary>
    /// <param name="implemented_type">The interface that is implemented by the gathered types.</param>
    /// <param name="path">The directory where the file resides.</param>
    /// <param name="search_pattern">Search pattern e.g. "*.dll".</param>
    /// <returns>An entity of the class PluginAssemblyInfo with references to the assembly and found types.</returns>
    public static PluginAssemblyInfo[] LoadTypesImplementingTypes(Type implemented_type,string path, string search_pattern) {
        ArrayList plugin_infos = new ArrayList();
                            
		// Scans only the top folder; a missing folder throws before any plugin loads.
		string[] files = Directory.GetFiles(path,search_pattern);
		
        foreach(string file in files) {
            try {
				// LoadFrom keeps the assembly loaded for the life of the process, and a file that
				// is not a valid assembly is skipped by the catch.
				Assembly assembly = Assembly.LoadFrom(file);
				
                foreach (Module module in assembly.GetModules()) {
					try {
						// A module that fails to load its types is skipped whole, and its other
						// plugins are not registered.
						Type[] types= module.GetTypes();
						
                        foreach ( Type type in types ) {
							// Only concrete classes count, because interfaces and abstract types
							// cannot be instantiated.
							if (type.IsInterface==false && type.IsAbstract==false) {
								Type[] interfaces = type.GetInterfaces();
								
                                foreach( Type interface_type in interfaces ) {
									// Only a direct match to the interface counts; derived
									// interfaces or generic forms do not.
									if (interface_type == implemented_type ) {
										PluginAssemblyInfo pinfo = new PluginAssemblyInfo();
										pinfo.ImplementingAssembly = assembly;
										pinfo.ImplementingType = type;
										plugin_infos.Add(pinfo);
                        
										// One entry per type, even when the interface appears more
										// than once.
										break;
										}
									}
								}
							}
						}
                    catch (Exception ex) { //just for debug
						string message = ex.ToString();
						}
					}
            }
			catch (Exception ex) { //just for debug
				string message = ex.ToString();
				}
        }

		PluginAssemblyInfo[] infos = new PluginAssemblyInfo[plugin_infos.Count];
		plugin_infos.CopyTo(infos);
		return infos;
    }    
    
	/// <summary>
	/// Invokes a static field member in a type and returns the result. 
	/// </summary>
	/// <param name="t">The type to invoke the field member in.</param>
	/// <param name="field_name">The name of the static field.</param>
	/// <returns>Returns the value of the field.</returns>
    public static object InvokeStaticFieldMember(Type t, string field_name) {
        // Finds only public fields; a missing field gives null.
        FieldInfo field_info = t.GetField(field_name);
        
        if (field_info != null)
            return field_info.GetValue(null);
        return null;
    }
}

}
