/*
 * Wraps a System.IO.Packaging Package opened over a caller-supplied stream, exposing its parts as
 * files addressed by slash-separated paths. AddFile, AddStream and AddFromStream replace any part
 * at the same path. GetFiles lists the parts and GetFile opens one as a stream. CreateArchive
 * builds a fresh read-write package and fills it from file definitions. Dispose closes the
 * package, which writes pending changes to the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Web;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.Archives
{
    public class Zip : IDisposable
    {
        const long BufferSize = 4096;

        Stream m_Stream;
        Package m_Package;
        FileMode m_DefaultFileMode;


        public Zip(Stream stream, FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            m_DefaultFileMode = mode == FileMode.Create ? FileMode.OpenOrCreate : mode;
            m_Stream = stream;
            // The mode given here is also the default that GetFile(string) uses later (Create as
            // OpenOrCreate, so part content is kept).
            m_Package = Package.Open(m_Stream, mode, access);
        }


        public void AddFromStream(Stream source, string pathInZip)
        {
            // CreatePartUri turns a relative path such as "docs/a.txt" into the part name
            // "/docs/a.txt".
            Uri uri = PackUriHelper.CreatePartUri(new Uri(pathInZip, UriKind.Relative));
            // An existing part is deleted first because CreatePart throws when a part with that
            // URI already exists; the effect is overwrite.
            if (m_Package.PartExists(uri))
                m_Package.DeletePart(uri);
            PackagePart part = m_Package.CreatePart(uri, "", CompressionOption.Maximum);
            using (Stream dest = part.GetStream())
                source.CopyStream(dest);
        }


        public void AddFile(ZipDefinitionItem fileToAdd)
        {
            // The file is opened read-only and closed right after its bytes are copied into the
            // package part.
            using (FileStream fs = new FileStream(fileToAdd.FullPathFileName, FileMode.Open, FileAccess.Read))
            {
                AddFromStream(fs, fileToAdd.PathInZip);
            }
        }

        public void AddStream(ZipDefinitionItem fileToAdd)
        {
            // Same replace-then-create steps as AddFromStream, with the file opened here instead
            // of by the caller.
            Uri uri = PackUriHelper.CreatePartUri(new Uri(fileToAdd.PathInZip, UriKind.Relative));
            if (m_Package.PartExists(uri))
                m_Package.DeletePart(uri);
            PackagePart target = m_Package.CreatePart(uri, "", CompressionOption.Maximum);
            using (FileStream fs = new FileStream(fileToAdd.FullPathFileName, FileMode.Open, FileAccess.Read))
            using (Stream dest = target.GetStream())
                fs.CopyStream(dest);
        }


        public void DeleteFile(string pathInZip)
        {
            // notice how we construct URI. The input is a /-separated string, which we convert 
            // to URI relative to this zip container.
            Uri uri = PackUriHelper.CreatePartUri(new Uri(pathInZip, UriKind.Relative));

            m_Package.DeletePart(uri);
        }
        
        public string[] GetFiles()
        {
            // Names come back as part URIs with a leading slash, for example "/docs/a.txt", not in
            // the form passed to the add methods.
            return m_Package.GetParts().Select(i => i.Uri.OriginalString).ToArray();
        }

        public Stream GetFile(string pathInZip, FileMode mode, FileAccess access)
        {
            Uri uri = PackUriHelper.CreatePartUri(new Uri(pathInZip, UriKind.Relative));
            // Example: for a missing part, Open goes to GetPart, which throws; Create, Append or
            // OpenOrCreate create an empty part instead.
            bool createOnMissing = mode == FileMode.Create || mode == FileMode.Append || mode == FileMode.OpenOrCreate;
            PackagePart part = (m_Package.PartExists(uri) || !createOnMissing) ? m_Package.GetPart(uri) : m_Package.CreatePart(uri, "", CompressionOption.Maximum);
            return part.GetStream(mode, access);
        }

        public Stream GetFile(string pathInZip)
        {
            // The package's own access is used, so an archive opened read-only yields read-only
            // part streams.
            return GetFile(pathInZip, m_DefaultFileMode, m_Package.FileOpenAccess);
        }


        public static Zip CreateArchive(Stream outputStream, IEnumerable<ZipDefinitionItem> files = null)
        {
            // Create with ReadWrite starts a new package over the stream; a later item with the
            // same PathInZip replaces an earlier one.
            Zip zip = new Zip(outputStream, FileMode.Create, FileAccess.ReadWrite);
            if (files != null)
            {
                foreach (var file in files)
                {
                    zip.AddFile(file);
                }
            }
            return zip;
        }

        public void Dispose()
        {
            // Close flushes added or deleted parts to the stream, so an archive that is never
            // disposed may leave the stream incomplete.
            m_Package.Close();
        }
    }
}
