/*
 * Builds, once at construction, a map from box type to FBD editor. It loads plugin DLLs from a
 * folder, creates each IFBDEditorAccess implementation and asks it for an editor for every type it
 * lists. GetEditor then only looks types up in that map.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using RALROVO.EvaluationEngine.FBD.UI;

namespace RALROVO.AlvoTix.IDE.Auxiliary
{
	public class BoxEditorManipulation
	{
		/// <summary>
		/// Keep created editors in this dictionary for future use. 
		/// </summary>
		private Dictionary<System.Type, IFBDEditor> m_editors;
		
		private void LoadEditors(string path)
		{
			PluginAssemblyInfo[] ais = Plugins.LoadTypesImplementingTypes(typeof(IFBDEditorAccess), path, "*.dll");
			foreach(PluginAssemblyInfo ai in ais)
			{
                IFBDEditorAccess mbea =
                    Activator.CreateInstance(ai.ImplementingType) as IFBDEditorAccess;

				System.Type[] this_editor_types = mbea.ImplementedTypes;
				foreach(System.Type t in this_editor_types)
				{
					IFBDEditor editor = mbea.GetEditor(t);

					// Types whose access object returns no editor are skipped; a type listed twice
					// makes Dictionary.Add throw, which escapes the constructor.
					if( editor != null )
						m_editors.Add(t, editor);
				}
			}
		}

		public BoxEditorManipulation(string path)
		{
            this.m_editors = new Dictionary<System.Type, IFBDEditor>();
            this.LoadEditors(path);
		}

		public IFBDEditor GetEditor(System.Type box_type)
		{
			IFBDEditor editor = null;
			// Unregistered types leave editor null, so callers get null, not an exception.
			this.m_editors.TryGetValue(box_type, out editor);
			return editor;
		}
	}
}
