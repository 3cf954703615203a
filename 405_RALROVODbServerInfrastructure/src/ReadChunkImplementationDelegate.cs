using System.IO;


namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// Represents a method that is called for implementing read chunking.
    /// </summary>
    /// <param name="stream">
    /// Raw stream. This is here to denote where the lock should be acquired by the implementor doing reading.
    /// </param>
    public delegate void ReadChunkImplementationDelegate(Stream stream);
}
