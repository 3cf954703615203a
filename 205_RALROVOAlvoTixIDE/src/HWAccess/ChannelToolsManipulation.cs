/*
 * Loads every type that implements IChannelTool from the DLLs in a given directory, creates one
 * instance of each, and exposes the results for enumeration. All loading happens once, in the
 * constructor, and the enumerator then walks the stored ChannelToolInfo wrappers.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using RALROVO.AlvoTix.HW.Interface.Editors;

namespace RALROVO.AlvoTix.IDE.HWAccess
{
    /// <summary>
    ///  Class used to manipulate Channel tools: loads and instantiates them
    /// </summary>
    public class ChannelToolsManipulation : IEnumerable
    {
        #region Internal classes and structures
        #region Structures
        #region ChannelTool structure
        public class ChannelToolInfo
        {
            public IChannelTool ChannelTool;
        }
        #endregion
        #endregion
        #endregion

        private string m_dll_path;
        private ArrayList m_channel_tools;

        public ChannelToolsManipulation (string dll_path)
        {
            m_channel_tools = new ArrayList ();
            m_dll_path = dll_path;

            // Loading all Channel tools in process appDomain and getting information about them.
            PluginAssemblyInfo[] channel_tools = Plugins.LoadTypesImplementingTypes
                (typeof (IChannelTool), m_dll_path, "*.dll");
            
            // Activator.CreateInstance needs a parameterless constructor on each type. An instance
            // that does not cast to IChannelTool is skipped, so the list can be shorter than the
            // loaded type array.
            ChannelToolInfo info;
            foreach (PluginAssemblyInfo assembly_info in channel_tools) {
                info = new ChannelToolInfo ();
                info.ChannelTool = Activator.CreateInstance (assembly_info.ImplementingType) as IChannelTool;
                if (info.ChannelTool != null) {
                    m_channel_tools.Add (info);
                }
            }
        }

        #region IEnumerable implementation

        /// <summary>
        /// Yields ChannelToolInfo objects, not IChannelTool instances, in the order the plugin
        /// loader returned the types.
        /// </summary>
        public IEnumerator GetEnumerator ()
        {
            return m_channel_tools.GetEnumerator ();
        }

        #endregion
    }
}
