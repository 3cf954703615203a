using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace RALROVO.Core.Archives;

/// <summary>
/// Class to create and modify zip files.
/// </summary>
public class Zip : IDisposable
{
    private const long BufferSize = 4096;
    private readonly Stream m_Stream;
    private readonly Package m_Package;
    private readonly FileMode m_DefaultFileMode;

    /// <summary>
    /// Initializes a new instance of the <see cref="Zip"/> class.
    /// </summary>
    /// <param name="stream">Stream to read/write from/to.</param>
    /// <param name="mode">Default file mode.</param>
    /// <param name="access">Default file access mode.</param>
    public Zip(Stream stream, FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read)
    {
        if (stream is null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        m_DefaultFileMode = mode == FileMode.Create ? FileMode.OpenOrCreate : mode;

        m_Stream = stream;
        // Writes only reach the stream when the package is flushed or closed. Dispose closes it,
        // so a created archive must be disposed to be complete.
        m_Package = Package.Open(m_Stream, mode, access);
    }

    /// <summary>
    /// Adds a file from a given stream to the zip file.
    /// </summary>
    /// <param name="source">The stream to add.</param>
    /// <param name="pathInZip">The path of the file.</param>
    public void AddFromStream(Stream source, string pathInZip)
    {
        // CreatePartUri needs a relative path and returns it rooted. For example, "dir/a.txt"
        // becomes "/dir/a.txt".
        Uri uri = PackUriHelper.CreatePartUri(new Uri(pathInZip, UriKind.Relative));
        // An existing part is removed first because CreatePart throws if the part URI already
        // exists. Adding the same path twice therefore replaces the content.
        if (m_Package.PartExists(uri))
        {
            m_Package.DeletePart(uri);
        }

        PackagePart part = m_Package.CreatePart(uri, "", CompressionOption.Maximum);
        using Stream dest = part.GetStream();
        source.CopyTo(dest);
    }

    /// <summary>
    /// Adds a file to the zip file.
    /// </summary>
    /// <param name="fileToAdd">The file to add.</param>
    public void AddFile(ZipDefinitionItem fileToAdd)
    {
        using FileStream fileSourceStream = new FileStream(fileToAdd.FullPathFileName, FileMode.Open, FileAccess.Read);
        AddFromStream(fileSourceStream, fileToAdd.PathInZip);
    }

    /// <summary>
    /// Adds a file to the zip file.
    /// </summary>
    /// <param name="fileToAdd">The file to add.</param>
    public void AddStream(ZipDefinitionItem fileToAdd)
    {
        // The part is created before the source file is opened. If the file cannot be opened, the
        // new part stays in the package with no content.
        Uri uri = PackUriHelper.CreatePartUri(new Uri(fileToAdd.PathInZip, UriKind.Relative));
        if (m_Package.PartExists(uri))
        {
            m_Package.DeletePart(uri);
        }

        PackagePart packagePartDest = m_Package.CreatePart(uri, "", CompressionOption.Maximum);
        using FileStream fileSourceStream = new FileStream(fileToAdd.FullPathFileName, FileMode.Open, FileAccess.Read);
        using Stream dest = packagePartDest.GetStream();
        fileSourceStream.CopyTo(dest);
    }

    /// <summary>
    /// Deletes a file from the zip file.
    /// </summary>
    /// <param name="pathInZip">Path of the file.</param>
    public void DeleteFile(string pathInZip)
    {
        Uri uri = PackUriHelper.CreatePartUri(new Uri(pathInZip, UriKind.Relative));
        m_Package.DeletePart(uri);
    }

    /// <summary>
    /// Gets the paths of all files in the zip file.
    /// </summary>
    /// <returns>String with all files in the zip archive.</returns>
    public string[] GetFiles()
    {
        // Returns part URIs in rooted form, such as "/dir/a.txt", not the paths as they were
        // passed in.
        return m_Package.GetParts().Select(i => i.Uri.OriginalString).ToArray();
    }

    /// <summary>
    /// Gets a file from the zip file.
    /// </summary>
    /// <param name="pathInZip">Path of the file.</param>
    /// <param name="mode">File mode of the file.</param>
    /// <param name="access">File access of the file.</param>
    /// <returns>File as stream.</returns>
    public Stream GetFile(string pathInZip, FileMode mode, FileAccess access)
    {
        Uri uri = PackUriHelper.CreatePartUri(new Uri(pathInZip, UriKind.Relative));

        // True for the modes that allow the part to be created: Create, Append and OpenOrCreate.
        bool exists = mode switch
        {
            FileMode.Create => true,
            FileMode.Append => true,
            _ => mode == FileMode.OpenOrCreate,
        };
        // An existing part is opened. A missing part is created only when the mode allows it;
        // otherwise GetPart throws for the missing part.
        PackagePart p = m_Package.PartExists(uri) || !exists ? m_Package.GetPart(uri) : m_Package.CreatePart(uri, "", CompressionOption.Maximum);
        return p.GetStream(mode, access);
    }

    /// <summary>
    /// Gets a file from the zip file.
    /// </summary>
    /// <param name="pathInZip">Path of the file.</param>
    /// <returns>File as stream.</returns>
    public Stream GetFile(string pathInZip)
    {
        // Uses the mode given to the constructor and the access the package was opened with.
        return GetFile(pathInZip, m_DefaultFileMode, m_Package.FileOpenAccess);
    }

    /// <summary>
    /// Creates a new zip file with the given files.
    /// </summary>
    /// <param name="outputStream">Stream to write the zip to.</param>
    /// <param name="files">Files to add to the zip.</param>
    /// <returns>Zip file.</returns>
    public static Zip CreateArchive(Stream outputStream, IEnumerable<ZipDefinitionItem> files = null)
    {
        // The caller owns the returned Zip and must dispose it to finish writing the archive.
        Zip result = new Zip(outputStream, FileMode.Create, FileAccess.ReadWrite);

        if (files is not null)
        {
            foreach (ZipDefinitionItem file in files)
            {
                result.AddFile(file);
            }
        }

        return result;
    }

    /// <summary>
    /// Disposes the zip file.
    /// </summary>
    public void Dispose()
    {
        m_Package.Close();
    }
}
