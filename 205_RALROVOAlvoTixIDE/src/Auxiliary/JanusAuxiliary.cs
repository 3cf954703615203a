/*
 * Turns a layout held as text into a UTF-8 memory stream and passes it to a caller-supplied loader
 * that only accepts streams.
 */
namespace RALROVO.AlvoTix.IDE.Auxiliary
{
    using System.IO;

    /// <summary>Loads a layout (Janus) from a stream.</summary>
    public delegate void LayoutLoaderDelegate(Stream stream);

    abstract class JanusAuxiliary
    {
        public static void SetStringLayout(LayoutLoaderDelegate layout_loader, string layout_string)
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                byte[] layout_stringBytes = System.Text.Encoding.UTF8.GetBytes(layout_string);
                memory_stream.Write(layout_stringBytes, 0, layout_stringBytes.Length);
                // Rewinds after writing; otherwise the loader would start reading at the end and
                // see no data.
                memory_stream.Position = 0;
                layout_loader(memory_stream);
            }
        }
    }
}
