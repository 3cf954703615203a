using System.ComponentModel.Composition;
using System.Reflection;

using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
	/// <summary>
	/// Pouze pro konverzi do nové verze platformníidentifikace.
	/// </summary>
	class FakeResourcePlatform : ResourcePlatform
	{
		/// <summary>
		/// Name and UniqueDeviceKey come from the constructor, not from the base platform data.
		/// </summary>
		public override string Name { get { return m_Name; } }
		public override string UniqueDeviceKey { get { return m_UniqueDeviceKey; } }
		/// <summary>
		/// Always valid and always deprecated, so these entries take part in conversion as outdated
		/// platforms.
		/// </summary>
		public override bool Valid { get { return true; } }
		public override LibraryElementStatus Status { get { return LibraryElementStatus.Obsolete; } }
		public override PlatformVisibility Visibility { get { return PlatformVisibility.HideFromListAndDetection; } }

		string m_Name = "";
		string m_UniqueDeviceKey = "";

		/// <summary>
		/// The fifth base argument is always empty here. In Platforms that position holds the model
		/// key, such as "domatmervis_mx".
		/// </summary>
		public FakeResourcePlatform(PlatformId platformId, int deviceNumericId, string configurationTypeId, string resourceRuntimeName, string resourceVersionName, Assembly sourceAssembly, string name, string uniqueDeviceKey)
			: base(platformId, deviceNumericId, configurationTypeId, resourceRuntimeName, "", resourceVersionName, sourceAssembly)
		{
			m_Name = name;
			m_UniqueDeviceKey = uniqueDeviceKey;
		}
	}

	/// <summary>
	/// Legacy entries for converting old platform identifiers. Each uses PlatformId.Linux_Intel and
	/// shares its numeric ID (2–6, 9) with the Shark_Linux_Intel entry in Platforms.
	/// </summary>
	static class PlatformsForConversion
	{
		const string m_RtImageFilename = "mervisrt.sh";

		// Několik verzí pro Linux. Architektura: Intel.
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_LinuxMxio_Platform = new FakeResourcePlatform(PlatformId.Linux_Intel, 2, "config.param.Shark", m_RtImageFilename, "domatmervis_shark", Assembly.GetExecutingAssembly(), "Cymerex PLC MX", "Linux_Mxio");
		/// <summary>
		/// Numbers skip 7 and 8, the same as in Platforms. Changing a number here breaks its
		/// pairing with the current entry.
		/// </summary>
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_LinuxiPLC_P100_Platform = new FakeResourcePlatform(PlatformId.Linux_Intel, 3, "config.param.Shark", m_RtImageFilename, "domatmervis_shark", Assembly.GetExecutingAssembly(), "Cymerex PLC P100", "Linux_iPLC_P100");
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_LinuxiPLC220_Platform = new FakeResourcePlatform(PlatformId.Linux_Intel, 4, "config.param.Shark", m_RtImageFilename, "domatmervis_shark", Assembly.GetExecutingAssembly(), "Cymerex PLC 220", "Linux_iPLC220");
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_LinuxiPLC320_Platform = new FakeResourcePlatform(PlatformId.Linux_Intel, 5, "config.param.Shark", m_RtImageFilename, "domatmervis_shark", Assembly.GetExecutingAssembly(), "Cymerex PLC 320", "Linux_iPLC320");
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_LinuxiPLC520_Platform = new FakeResourcePlatform(PlatformId.Linux_Intel, 6, "config.param.Shark", m_RtImageFilename, "domatmervis_shark", Assembly.GetExecutingAssembly(), "Cymerex PLC 520", "Linux_iPLC520");
		[Export(typeof(IControllerPlatform))] static IControllerPlatform m_LinuxMark325_Platform = new FakeResourcePlatform(PlatformId.Linux_Intel, 9, "config.param.Shark", m_RtImageFilename, "domatmervis_shark", Assembly.GetExecutingAssembly(), "Cymerex PLC 325", "Linux_Mark325");
	}
}
