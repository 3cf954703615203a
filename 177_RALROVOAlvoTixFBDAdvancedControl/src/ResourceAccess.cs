/*
 * Loads an image embedded in the executing assembly by its file name, and returns null when no
 * such resource exists.
 */
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.Drawing;
using System.Drawing.Imaging;


namespace RALROVO.AlvoTix.FBDAdvancedControl.Interface.WinForms
{
public class ResourceAccess
{
	public static Image GetImageResource(string file_name)
	{
		using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream("RALROVO.AlvoTix.FBDAdvancedControl.Interface.WinForms.ImageResources." + file_name))
		{
		if (str == null)
			return null;

		// The data is copied to a memory stream that stays open, because Image.FromStream needs
		// its stream alive after the resource stream is disposed.
		MemoryStream ms = new MemoryStream();
		str.CopyTo(ms);
		ms.Position = 0;
		return Image.FromStream(ms);
		} //using (Stream str...
	}
}
}
