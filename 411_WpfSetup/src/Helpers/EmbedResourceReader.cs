/*
 * Reads manifest resources of the installer assembly, by full resource name, as a stream or as
 * text.
 */
using System.IO;
using System.Reflection;

namespace WpfSetup.Helpers
{
    /// <summary>Reads the installer's embedded resources (SQL scripts, Version.xml).</summary>
    public static class EmbedResourceReader
    {
        public static Stream ReadEmbedResourceStream(string name) =>
            Assembly.GetExecutingAssembly().GetManifestResourceStream(name);

        public static string ReadEmbedResourceString(string name)
        {
            // An unknown name gives a null stream, so the StreamReader constructor throws here.
            // Disposing the reader also closes the resource stream.
            using (var reader = new StreamReader(ReadEmbedResourceStream(name)))
                return reader.ReadToEnd();
        }
    }
}
