using System.ComponentModel.Composition;
using System.Reflection;

using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
	/// <summary>
	/// Current platforms. Windows uses ID 1024, which is apart from the Linux model IDs 2–9, and
	/// its runtime file name is empty.
	/// </summary>
	static class Platforms
	{
		/// <summary>
		/// Same value as in PlatformsForConversion, so legacy and current Linux entries name the
		/// same runtime image.
		/// </summary>
		const string m_RtImageFilename = "mervisrt.sh";

		// Jediná verze pro Windows. Architektura: Intel.
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_WindowsPlatform = new ResourcePlatform(PlatformId.Windows, 1024, "config.param.Winruntime", "", "windows", "windows", Assembly.GetExecutingAssembly());
		// Několik verzí pro Linux. Architektura: Intel.
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_CymerexPLC_MX_Platform = new ResourcePlatform(PlatformId.Shark_Linux_Intel, 2, "config.param.Shark", m_RtImageFilename, "domatmervis_mx", "domatmervis_shark", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Keep each numeric ID equal to that of its legacy counterpart in PlatformsForConversion.
		/// For example, P100 is 3 in both.
		/// </summary>
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_CymerexPLC_P100_Platform = new ResourcePlatform(PlatformId.Shark_Linux_Intel, 3, "config.param.Shark", m_RtImageFilename, "domatmervis_p100", "domatmervis_shark", Assembly.GetExecutingAssembly());
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_CymerexPLC_220_Platform = new ResourcePlatform(PlatformId.Shark_Linux_Intel, 4, "config.param.Shark", m_RtImageFilename, "domatmervis_220", "domatmervis_shark", Assembly.GetExecutingAssembly());
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_CymerexPLC_320_Platform = new ResourcePlatform(PlatformId.Shark_Linux_Intel, 5, "config.param.Shark", m_RtImageFilename, "domatmervis_320", "domatmervis_shark", Assembly.GetExecutingAssembly());
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_CymerexPLC_520_Platform = new ResourcePlatform(PlatformId.Shark_Linux_Intel, 6, "config.param.Shark", m_RtImageFilename, "domatmervis_520", "domatmervis_shark", Assembly.GetExecutingAssembly());
		/// <summary>
		/// IDs 7 and 8 are not used by any model here.
		/// </summary>
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_CymerexPLC_325_Platform = new ResourcePlatform(PlatformId.Shark_Linux_Intel, 9, "config.param.Shark", m_RtImageFilename, "domatmervis_325", "domatmervis_shark", Assembly.GetExecutingAssembly());
	}
}
