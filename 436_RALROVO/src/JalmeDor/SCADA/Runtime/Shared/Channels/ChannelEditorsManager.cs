using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;


namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels {
	/// <summary>
	/// An entity of this class provides support for instantiation of channel editors
    /// obtained from a given directory by searching the assemblies with a fixed extension
    /// searching for classes that implement the IChannelEditor interface.
	/// </summary>
	public class ChannelEditorsManager {

		// ***** Inner class 

		private class EditorInfo {
			public Guid GUID;
			public IChannelEditor Editor;
			}

		// ***** Non - brec
		private string m_dll_path;
		private Hashtable m_editors;

		// ***** Methods

        public ChannelEditorsManager(string dll_path) {
            m_editors = new Hashtable();

            m_dll_path = dll_path;
            PluginAssemblyInfo[] channels = Plugins.Plugins.LoadTypesImplementingTypes(typeof(IChannelEditor), m_dll_path, "*.dll");

            foreach (PluginAssemblyInfo pinfo in channels) {
                // Every editor is created at load time, so a constructor that throws ends the
                // constructor.
                IChannelEditor editor = Activator.CreateInstance(pinfo.ImplementingType) as IChannelEditor;
                if (editor != null) {
                    EditorInfo info = new EditorInfo();
                    info.GUID = editor.ChannelGUID;
                    info.Editor = editor;
                    // A duplicate ChannelGUID throws ArgumentException and stops the scan.
                    m_editors.Add(info.GUID, info);
                }
            }
        }

		private EditorInfo GetEditorInfo (Guid driver_guid) {
			if (m_editors.Contains (driver_guid)) {
				return (EditorInfo) m_editors[driver_guid];
				}
			return null;
			}

		/// <summary>
		/// The parameter is named driver_guid but it is matched against editor ChannelGUID keys.
		/// </summary>
		public IChannelEditor GetEditor(Guid driver_guid) {
			EditorInfo einfo = GetEditorInfo (driver_guid);
			
			if (einfo != null)
				return einfo.Editor;
			return null;
			}
		}
	}
