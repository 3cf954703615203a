/*
 * Loads the types that Plugins.Plugins.LoadTypesImplementingTypes finds implementing
 * IChannelEditor in the *.dll files of a folder. It creates one instance of each and keys it by
 * the ChannelGUID that instance reports, so callers can look up the editor for a channel type. All
 * loading happens once, in the constructor; GetEditor only reads the table and returns null for an
 * unknown Guid.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels
{
	public class ChannelEditorsManager
	{
		private class EditorInfo
		{
			public Guid GUID;
			public IChannelEditor Editor;
		}

		private string m_dll_path;
		private Hashtable m_editors;

		public ChannelEditorsManager(string dll_path)
		{
			m_editors = new Hashtable();
			m_dll_path = dll_path;
			
			PluginAssemblyInfo[] pluginInfos = Plugins.Plugins.LoadTypesImplementingTypes(typeof(IChannelEditor), m_dll_path, "*.dll");
			foreach (PluginAssemblyInfo pluginInfo in pluginInfos)
			{
				IChannelEditor chEditor = Activator.CreateInstance(pluginInfo.ImplementingType) as IChannelEditor;
				if (chEditor != null)
				{
					EditorInfo editorInfo = new EditorInfo();
					editorInfo.GUID = chEditor.ChannelGUID;
					editorInfo.Editor = chEditor;
				
					// Hashtable.Add throws ArgumentException if two editors report the same
					// ChannelGUID, and that aborts the constructor.
					m_editors.Add(editorInfo.GUID, editorInfo);
				}
			}
		}

		private EditorInfo GetEditorInfo(Guid driver_guid)
		{
			if (m_editors.Contains(driver_guid))
				return (EditorInfo) m_editors[driver_guid];
			else
				return null;
		}

		public IChannelEditor GetEditor(Guid driver_guid)
		{
			EditorInfo editorInfo = GetEditorInfo(driver_guid);
			if (editorInfo!=null)
				return editorInfo.Editor;
			
			return null;
		}
	}
}
