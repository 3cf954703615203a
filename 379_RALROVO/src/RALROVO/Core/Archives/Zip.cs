using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.Archives
{
    /// <summary>
    /// Wraps a System.IO.Packaging package over a caller-supplied stream. Dispose closes the
    /// package, which flushes pending part data, but leaves the underlying stream open for the
    /// caller to dispose.
    /// </summary>
    public class Zip : IDisposable
    {
        private const long BufferSize = 4096;
        private Stream m_Stream;
        private Package m_Package;
        private FileMode m_DefaultFileMode;

        public Zip(Stream stream, FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read)
        {
            if(stream == null) {
                throw new ArgumentNullException("stream");
            }
            // Kept so that GetFile(path) opens parts with the mode the package itself was opened
            // with, except that Create becomes OpenOrCreate so existing part content is kept.
            m_DefaultFileMode = mode == FileMode.Create ? FileMode.OpenOrCreate : mode;
            m_Stream = stream;
            m_Package = Package.Open(m_Stream, mode, access);
        }

        public void AddFromStream(Stream source, string pathInZip)
        {
            Uri partUri = PackUriHelper.CreatePartUri(new Uri(pathInZip, UriKind.Relative));
            // A package cannot hold two parts with the same URI, so an existing entry is removed
            // first and adding again replaces the file.
            if(m_Package.PartExists(partUri)) {
                m_Package.DeletePart(partUri);
            }

            // The content type is left empty, and every part is written with maximum compression.
            PackagePart part = m_Package.CreatePart(partUri, string.Empty, CompressionOption.Maximum);
            using(Stream destination = part.GetStream()) {
                // The source is read from its current position, so a stream already read to its
                // end adds an empty part.
                source.CopyStream(destination);
            }
        }

        public void AddFile(ZipDefinitionItem fileToAdd)
        {
            // The file is opened read-only and is closed once its content has been copied, even if
            // the copy fails.
            using(Stream source = new FileStream(fileToAdd.FullPathFileName, FileMode.Open, FileAccess.Read)) {
                AddFromStream(source, fileToAdd.PathInZip);
            }
        }

        public void AddStream(ZipDefinitionItem fileToAdd)
        {
            // Does the same as AddFile but creates the part before opening the source file, so a
            // missing source file throws after the old part has been deleted and an empty part
            // created.
            Uri partUri = PackUriHelper.CreatePartUri(new Uri(fileToAdd.PathInZip, UriKind.Relative));
            if(m_Package.PartExists(partUri)) {
                m_Package.DeletePart(partUri);
            }

            PackagePart part = m_Package.CreatePart(partUri, string.Empty, CompressionOption.Maximum);
            using(Stream source = new FileStream(fileToAdd.FullPathFileName, FileMode.Open, FileAccess.Read)) {
                using(Stream destination = part.GetStream()) {
                    source.CopyStream(destination);
                }
            }
        }

        public void DeleteFile(string pathInZip)
        {
            // Paths are turned into part URIs the same way as when adding, so "a/b.txt" and
            // "/a/b.txt" name the same part.
            Uri partUri = PackUriHelper.CreatePartUri(new Uri(pathInZip, UriKind.Relative));
            m_Package.DeletePart(partUri);
        }

        public string[] GetFiles()
        {
            // Returns part URIs, which start with a slash, so the names differ from the relative
            // paths passed in when adding.
            return m_Package.GetParts().Select(i => i.Uri.OriginalString).ToArray();
        }

        /// <summary>
        /// Opens a specified part in given file mode.
        /// Can be used for both reading and writing given file mode and file access permissions.
        /// 
        /// Note, that in ZIP if you open a file with write access, you need to obtain a new stream 
        /// to the same partition afterwards! 
        /// Search: "If you change any part content ... need to call"
        /// on https://learn.microsoft.com/en-us/dotnet/api/system.io.packaging.packagepart.getstream
        /// 
        /// </summary>
        /// <param name="pathInZip"></param>
        /// <param name="mode"></param>
        /// <param name="access"></param>
        /// <returns></returns>
        public Stream GetFile(string pathInZip, FileMode mode, FileAccess access)
        {
            Uri partUri = PackUriHelper.CreatePartUri(new Uri(pathInZip, UriKind.Relative));
            // Only the creating modes may add a missing part. With Open or Truncate, a missing
            // part makes GetPart throw.
            bool create = mode == FileMode.OpenOrCreate || mode == FileMode.Create || mode == FileMode.Append;
            PackagePart part = (m_Package.PartExists(partUri) || !create) ? m_Package.GetPart(partUri) : m_Package.CreatePart(partUri, string.Empty, CompressionOption.Maximum);
            return part.GetStream(mode, access);
        }

        /// <summary>
        /// Opens a specified part in default file mode.
        /// Can be used for both reading and writing given file mode and file access permissions.
        /// 
        /// Note, that in ZIP if you open a file with write access, you need to obtain a new stream 
        /// to the same partition afterwards! 
        /// Search: "If you change any part content ... need to call"
        /// on https://learn.microsoft.com/en-us/dotnet/api/system.io.packaging.packagepart.getstream
        /// 
        /// </summary>
        /// <param name="pathInZip"></param>
        /// <returns></returns>
        public Stream GetFile(string pathInZip)
        {
            // Uses the access the package was actually opened with, which may differ from the
            // access requested in the constructor.
            return GetFile(pathInZip, m_DefaultFileMode, m_Package.FileOpenAccess);
        }

        /// <summary>
        /// Creates new archive on streams
        /// </summary>
        /// <param name="outputStream"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public static Zip CreateArchive(Stream outputStream, System.Collections.Generic.IEnumerable<ZipDefinitionItem> files = null)
        {
            // FileMode.Create discards any existing content in the output stream. ReadWrite access
            // is required so that parts can be created.
            var zip = new Zip(outputStream, FileMode.Create, FileAccess.ReadWrite);
            if(files != null) {
                foreach(ZipDefinitionItem item in files) {
                    zip.AddFile(item);
                }
            }
            return zip;
        }

        public void Dispose()
        {
            m_Package.Close();
        }
    }
}
