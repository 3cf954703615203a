using System.IO.Compression;

namespace System.IO.Compression;

/// <summary>
/// Provides extension methods for working with ZipArchive files.
/// </summary>
public static class ZipArchiveExtensions
{
    /// <summary>
    /// Extracts a file entry from the specified <see cref="ZipArchive"/> and returns it as a stream.
    /// </summary>
    /// <param name="zipArchive">The <see cref="ZipArchive"/> instance from which to extract the file entry.</param>
    /// <param name="entryName">The name of the file entry to extract.</param>
    /// <returns>A stream containing the data from the specified file entry, or null if the entry is not found or if the entryName is not provided.</returns>
    public static Stream OpenEntryStream(this ZipArchive zipArchive, string entryName)
    {
        if (string.IsNullOrWhiteSpace(entryName))
        {
            return null;
        }

        //Ensure the path separators match the zip file
        string fixedEntryName = entryName.Replace('\\', '/');
        ZipArchiveEntry entry = zipArchive.GetEntry(fixedEntryName);

        if (entry is null)
        {
            return null;
        }

        using Stream e = entry.Open();
        // The entry is copied into memory so the returned stream can still be read and seeked
        // after the entry stream is disposed. Large entries are held fully in memory.
        MemoryStream ms = new MemoryStream();
        e.CopyTo(ms);
        // Rewound so callers read from the start, not from the end of the copy.
        ms.Position = 0;
        return ms;
    }
}
