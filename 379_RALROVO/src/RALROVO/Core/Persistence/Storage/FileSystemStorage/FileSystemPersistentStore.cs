/*
 * Stores data items as files under a base directory, with each DataId path segment becoming one
 * directory or file name. Content goes into the file itself and metadata into a sidecar with the
 * .info extension, serialized with DataContractSerializer. Saving writes the content first and
 * then, optionally, rewrites the metadata with a raised revision. Every public operation first
 * resolves the DataId through CreateNormalizedFileName, which rejects empty segments and paths
 * that resolve outside the base directory. Reads open files with FileShare.None, so another open
 * of the same file fails while one is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.Core.Persistence.Storage.FileSystemStorage
{
    public class FileSystemPersistentStore : IPersistentStore
    {
        private const string MetadataExtension = ".info";

        private string m_BasePath;

        public FileSystemPersistentStore(string basePath)
        {
            // Trailing separators are trimmed and exactly one is added back, so with '/' as
            // separator both "/data//" and "/data" become "/data/".
            var trimmedPath = basePath.TrimEnd(Path.DirectorySeparatorChar);

            m_BasePath = trimmedPath + Path.DirectorySeparatorChar;
        }

        private string EncodePathSegment(string pathSegment)
        {
            return pathSegment;
        }

        private string DecodePathSegment(string pathSegment)
        {
            return pathSegment;
        }

        private string CreateNormalizedFileName(DataId id)
        {
            var retVal = new System.Text.StringBuilder(m_BasePath);
            // A null path yields the base directory itself, which GetAllDataNames can then list.
            var path = id.Path ?? new string[] { };
            // Segments are joined by the separator with none after the last, so base "/data/" with
            // ["a","b"] gives "/data/a/b".
            for (int i = 0; i < path.Length; i++)
            {
                if (path[i] == string.Empty)
                    throw new ArgumentException("DataId.Path is incorrect.");

                retVal.Append(EncodePathSegment(path[i]));
                if (i < path.Length - 1)
                    retVal.Append(Path.DirectorySeparatorChar);
            }

            var fileName = retVal.ToString();
            // GetFullPath resolves "..", so ["..","x"] lands outside the base and is rejected. The
            // prefix comparison ignores case, and the unresolved fileName is what gets returned.
            var fullBasePath = Path.GetFullPath(m_BasePath);
            var fullFileName = Path.GetFullPath(fileName);
            if (!fullFileName.StartsWith(fullBasePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("DataId.Path is incorrect.");

            return fileName;
        }

        public bool SaveData(DataId id, MetadataClientPart metadataClientPart, Content content, bool saveMetadata)
        {
            var fileName = CreateNormalizedFileName(id);
            if (fileName != null)
            {
                try
                {
                    // Content is written before metadata, so a failure in SaveMetadata leaves the
                    // new content in place; any failure is rethrown wrapped in
                    // ApplicationException.
                    SaveContent(content, fileName);
                    if (saveMetadata)
                    {
                        SaveMetadata(id, metadataClientPart, fileName);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    throw new ApplicationException("Exception during save.", e);
                }
            }
            else
            {
                return false;
            }
        }

        private static void SaveMetadata(DataId id, MetadataClientPart metadataClientPart, string fileSystemPath)
        {
            // OpenOrCreate with ReadWrite lets the existing metadata be read and replaced through
            // one stream.
            using (var fs = new FileStream(fileSystemPath + MetadataExtension, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                var serializer = new DataContractSerializer(typeof(Metadata));
                Metadata retVal;
                try
                {
                    // A new, empty or unreadable sidecar falls back to a fresh Metadata.
                    retVal = (Metadata)serializer.ReadObject(fs);
                }
                catch
                {
                    retVal = new Metadata();
                }

                retVal.ClientPart = metadataClientPart;
                // The server part records the id joined with '/', a revision one above the stored
                // one (3 becomes 4) and the UTC save time.
                retVal.ServerPart.Id = id.ToPath('/');
                retVal.ServerPart.Revision += 1;
                retVal.ServerPart.Modified = DateTime.UtcNow;
                // Rewinding and truncating before writing drops the old bytes, so a shorter
                // document leaves no leftover tail.
                fs.Position = 0;
                fs.SetLength(0);
                serializer.WriteObject(fs, retVal);
            }
        }

        private static void SaveContent(Content content, string fileSystemPath)
        {
            if (CheckPath(fileSystemPath))
            {
                // FileMode.Create truncates an existing file, so each save replaces earlier
                // content.
                using (var fs = new FileStream(fileSystemPath, FileMode.Create))
                {
                    fs.Write(content.Data, 0, content.Data.Length);
                }
            }
            else
            {
                throw new IOException("The folder for the data cannot be created.");
            }
        }

        private static bool CheckPath(string fileSystemPath)
        {
            var dirPath = Path.GetDirectoryName(fileSystemPath);
            if (Directory.Exists(dirPath))
                return true;

            try
            {
                // Any failure to create the directory is swallowed and reported as false, which
                // SaveContent turns into IOException.
                Directory.CreateDirectory(dirPath);
                return true;
            }
            catch
            { }

            return false;
        }

        private Content RetrieveContent(string fileSystemPath)
        {
            using (var fs = new FileStream(fileSystemPath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // The whole file is read into memory at once, whereas CopyData below streams it.
                var data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
                return new Content(data);
            }
        }

        private void CopyData(string fileSystemPath, Stream outputStream)
        {
            using (var input = new FileStream(fileSystemPath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                input.CopyTo(outputStream);
            }
        }

        private Metadata RetrieveMetadata(string fileSystemPath)
        {
            try
            {
                using (var fs = new FileStream(fileSystemPath + MetadataExtension, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    var serializer = new DataContractSerializer(typeof(Metadata));
                    return (Metadata)serializer.ReadObject(fs);
                }
            }
            catch
            { }

            // Reached after any failure, a missing sidecar included, so callers get Metadata.Empty
            // instead of an exception.
            return Metadata.Empty;
        }

        public Content RetrieveData(DataId id)
        {
            var fileName = CreateNormalizedFileName(id);
            if (fileName != null)
            {
                return RetrieveContent(fileName);
            }
            else
                throw new IOException("Data is not present.");
        }

        public void CopyData(DataId id, Stream outputStream)
        {
            var fileName = CreateNormalizedFileName(id);
            if (fileName != null)
            {
                CopyData(fileName, outputStream);
            }
            else
                throw new IOException("Data is not present.");
        }

        public DateTime GetLastModifiedTime(DataId id)
        {
            var fileName = CreateNormalizedFileName(id);
            if (fileName != null)
            { 
                // Returns the content file's UTC write time passed through TruncateMilliseconds,
                // and a missing file falls through to the IOException below.
                var fi = new FileInfo(fileName);
                if (fi.Exists)
                    return fi.LastWriteTimeUtc.TruncateMilliseconds();
            }

            throw new IOException("Data is not present.");
        }

        public Metadata RetrieveMetadata(DataId id)
        {
            var fileName = CreateNormalizedFileName(id);
            if (fileName != null)
            {
                try
                {
                    return RetrieveMetadata(fileName);
                }
                catch (IOException)
                { }
            }

            return Metadata.Empty;
        }

        public void DeleteData(DataId id)
        {
            var fileName = CreateNormalizedFileName(id);
            if (fileName != null)
            {
                try
                {
                    // Only the content file is deleted, the .info sidecar is left as it is, and a
                    // missing file is not an error.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
                catch (Exception e)
                {
                    throw new ApplicationException("Exception during save.", e);
                }
            }
        }

        public bool IsDataExists(DataId id)
        {
            var fileName = CreateNormalizedFileName(id);
            return fileName != null && File.Exists(fileName);
        }

        public IEnumerable<string> GetAllDataNames(DataId id)
        {
            var fileName = CreateNormalizedFileName(id);
            // GetAttributes throws when nothing exists at the path. A directory yields the names
            // of its direct files, skipping .info sidecars by an ordinal suffix match, while a
            // file yields just its own name.
            var attr = File.GetAttributes(fileName);
            if (attr.HasFlag(FileAttributes.Directory))
            {
                return Directory.GetFiles(fileName).Where(x => !x.EndsWith(MetadataExtension, StringComparison.Ordinal)).Select(x => Path.GetFileName(x));
            }
            else
            {
                return new[] { Path.GetFileName(fileName) };
            }
        }
    }
}
