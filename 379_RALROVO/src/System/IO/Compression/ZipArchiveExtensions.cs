/*
 * Adds a ZipArchive helper that opens an entry by name and returns its whole content copied into
 * memory, or null for a blank name or missing entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace System.IO.Compression
{
  /// <summary>
  /// ZIP extensions.
  /// </summary>
  public static class ZipArchiveExtensions
  {
    public static Stream OpenEntryStream(
        this ZipArchive zipArchive, 
        string entryName)
    {
      if (string.IsNullOrWhiteSpace(entryName))
      {
        return null;
      }

      // Backslashes become forward slashes, e.g. dir\a.txt is looked up as dir/a.txt.
      string normalizedEntryName = entryName.Replace('\\', '/');
      ZipArchiveEntry entry = zipArchive.GetEntry(normalizedEntryName);

      if (entry == null)
      {
        return null;
      }

      using (Stream stream = entry.Open())
      {
        MemoryStream memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);
        // The copy outlives the disposed entry stream, and rewinding lets callers read from the
        // start.
        memoryStream.Position = 0;
        return memoryStream;
      }
    }

  }

}
