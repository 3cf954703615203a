using System.IO;

namespace RALROVO.Db.Server.Infrastructure.FileBackend
{
    // The callbacks PersistenceHelpers takes: writing and reading back one item of a saved collection,
    // and writing and reading one typed value.

    /// <summary>Writes one item of a collection to the (compressed) stream.</summary>
    public delegate void SaveObjectDelegate<V>(Stream stream, V item);

    /// <summary>Reads one item of the given file version and adds it where param keeps them; true when it was taken.</summary>
    public delegate bool CreateObjectAndAddToCollectionDelegate<T>(Stream stream, byte version, T param);

    public delegate void ValueSerializerDelegate(Stream stream, ref byte[] buffer, object value);

    public delegate object ValueDeserializerDelegate(Stream stream, ref byte[] buffer);
}
