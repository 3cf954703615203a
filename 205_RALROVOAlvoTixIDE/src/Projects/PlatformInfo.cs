/*
 * Wraps an IDE platform extension so it can be listed by a readable name.
 */
using RALROVO.AlvoTix.Platforms.IDEExtension;

namespace RALROVO.AlvoTix.IDE.Projects
{
	internal class PlatformInfo
	{
		public IIDEPlatformExtension PlatformExtension;

		public PlatformInfo(IIDEPlatformExtension platform_extension)
		{
			PlatformExtension = platform_extension;
		}

		/// <summary>
		/// Formats as "Name [Description]", for example "X [Demo]".
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} [{1}]", PlatformExtension.Platform.Name, PlatformExtension.Platform.Description);
		}
	}
}
