using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using RALROVO.AlvoTix.Platforms.IDEExtension;

namespace RALROVO.AlvoTix.IDE.Auxiliary
{
	/// <summary>
	/// The IDE's platform plug-ins: every IIDEPlatformExtension in the Platforms folder's DLLs,
	/// created once and handed the IDE's compile of the current project.
	/// </summary>
	public class PlatformManipulation : IEnumerable
	{
		private ArrayList m_platforms = new ArrayList();

		public PlatformManipulation(string path, CompileProjectDelegate compile_project)
		{
			PluginAssemblyInfo[] ais = Plugins.LoadTypesImplementingTypes(typeof(IIDEPlatformExtension), path, "*.dll");
			foreach (PluginAssemblyInfo ai in ais)
			{
				IIDEPlatformExtension platform = Activator.CreateInstance(ai.ImplementingType) as IIDEPlatformExtension;
				if (platform != null)
				{
					platform.CompileProject = compile_project;
					m_platforms.Add(platform);
				}
			}
		}

		/// <summary>
		/// The platform of the GUID; a project whose platform isn't installed gets the first one
		/// loaded (found is false then), so its blocks and settings can still be shown.
		/// </summary>
		public IIDEPlatformExtension GetPlatform(Guid platform_guid, out bool found)
		{
			found = false;
			foreach (IIDEPlatformExtension platform in m_platforms)
				if (platform.Platform.GUID == platform_guid)
				{
					found = true;
					return platform;
				}
			return m_platforms.Count > 0 ? (IIDEPlatformExtension)m_platforms[0] : null;
		}

		public IEnumerator GetEnumerator()
		{
			return m_platforms.GetEnumerator();
		}
	}
}
