/*
 * Loads every *.dll in a directory, creates one instance of each concrete IDriverEditor type
 * found, and indexes these editors by their EditorGUID. GetEditor then returns that shared editor
 * for a Guid, or null if none matches.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;


namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers {
    public class DriverEditorsManager {

        private class EditorInfo {
            public Guid GUID;
            public IDriverEditor Editor;
        }

        private string m_dll_path;
        private Hashtable m_editors;

        public DriverEditorsManager(string dll_path) {
            m_editors = new Hashtable();

            m_dll_path = dll_path;
            PluginAssemblyInfo[] drivers = Plugins.Plugins.LoadTypesImplementingTypes(typeof(IDriverEditor), m_dll_path, "*.dll");

            foreach (PluginAssemblyInfo pinfo in drivers) {
                // Each editor is built with its parameterless constructor at load time; a type
                // lacking one makes Activator throw out of this constructor.
                IDriverEditor editor = Activator.CreateInstance(pinfo.ImplementingType) as IDriverEditor;
                if (editor != null) {
                    EditorInfo info = new EditorInfo();
                    info.GUID = editor.EditorGUID;
                    info.Editor = editor;
                    // A second editor reporting the same EditorGUID makes Hashtable.Add throw
                    // ArgumentException.
                    m_editors.Add(info.GUID, info);
                }
            }
        }

        private EditorInfo GetEditorInfo(Guid driver_guid) {
            if (m_editors.Contains(driver_guid)) {
                return (EditorInfo)m_editors[driver_guid];
            }
            return null;
        }

        public IDriverEditor GetEditor(Guid driver_guid) {
            EditorInfo einfo = GetEditorInfo(driver_guid);

            if (einfo != null)
                return einfo.Editor;
            return null;
        }

    }
}
