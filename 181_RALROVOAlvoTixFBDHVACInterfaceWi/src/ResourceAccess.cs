/*
 * Builds an Image from a resource embedded under the ImageResources prefix, or returns null when
 * no resource has that name.
 */
using System.IO;


namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms
{
    public class ResourceAccess
    {
        public static System.Drawing.Image GetImageResource(string file_name)
        {
            string[] names = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames(); 


            using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.ImageResources." + file_name))
            {
                if (stream == null)
                {
                    return null;
                }
                else
                {
                    // Image.FromStream needs its stream to stay open as long as the image lives,
                    // so the data is copied out before the resource stream closes. CopyTo leaves
                    // Position at the end, which is why it is reset to 0.
                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    ms.Position = 0;
                    System.Drawing.Image image = System.Drawing.Image.FromStream(ms); 
                    return image;
                }

            }
        }

    }
}
