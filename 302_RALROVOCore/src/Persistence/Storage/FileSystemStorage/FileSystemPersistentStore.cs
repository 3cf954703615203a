/*
 * Stores each data item as a file under a base folder, building the file path from the DataId's
 * path segments and refusing any path that resolves outside that folder. Content goes in the file
 * itself, and metadata goes in a sibling file with the .info extension as a
 * DataContract-serialized Metadata. Every public operation first maps the id through
 * CreateNormalizedFileName and then reads, writes, copies, deletes or lists at that path. Saving
 * writes the content before the metadata, and errors during a save or a delete are rethrown
 * wrapped in ApplicationException.
 */
using RALROVO.Core.Extensions;
using System;
using System.Linq;

namespace RALROVO.Core.Persistence.Storage.FileSystemStorage
{
    /// <summary>
    /// All implementations of the IPersistentStore instances are treated by the kernel as file system.
    /// Every resource has its path, the name.
    /// </summary>
    public class FileSystemPersistentStore : IPersistentStore
    {
        /// <summary>
        /// File extension of the metadata files
        /// </summary>
        private const string MetadataExtension = ".info";
        /// <summary>
        /// Always ends with exactly one directory separator, because the constructor trims all
        /// trailing separators and adds one back; CreateNormalizedFileName appends segments
        /// directly after it.
        /// </summary>
        private string m_BasePath;

        public FileSystemPersistentStore(string basePath)
        {
            m_BasePath = basePath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        }

        private string EncodePathSegment(string pathSegment)
        {
            return pathSegment; // no encoding for now
        }

        private string DecodePathSegment(string pathSegment)
        {
            return pathSegment; // no encoding for now
        }

        /// <summary>
        /// Joins the segments after the base path with the directory separator; with '/' as the
        /// separator, base "/data/" and Path ["a", "b"] give "/data/a/b". A null or empty Path
        /// yields the base folder itself. Segments go in unchanged, so a segment holding a
        /// separator adds folder levels. It never returns null: an empty segment, or a result
        /// outside the base, throws ArgumentException.
        /// </summary>
        private string CreateNormalizedFileName(DataId id)
        {
            System.Text.StringBuilder fileNameBuilder = new System.Text.StringBuilder(m_BasePath);

            string[] paths = id.Path;
            if (paths == null)
            {
                paths = new string[0];
            }
            for (int i = 0; i < paths.Length; i++)
            {
                if (paths[i] == string.Empty)
                {
                    throw new System.ArgumentException("DataId.Path is incorrect.");
                }
                fileNameBuilder.Append(EncodePathSegment(paths[i]));
                if (i < paths.Length - 1)
                {
                    fileNameBuilder.Append(System.IO.Path.DirectorySeparatorChar);
                }
            }

            string fileName = fileNameBuilder.ToString();
            if (!IsInsideBasePath(fileName))
            {
                throw new System.ArgumentException("DataId.Path is incorrect.");
            }

            return fileName;
        }

        /// <summary>
        /// Compares full paths ordinally. The second test accepts a name that resolves to the base
        /// folder without its trailing separator: "/data/." resolves to "/data", which plus '/'
        /// equals "/data/". Path [".."] resolves to "/" and fails both tests.
        /// </summary>
        private bool IsInsideBasePath(string fileName)
        {
            // The base is normalized the same way and given a trailing separator, so that "/data"
            // does not also match a sibling such as "/database".
            string fullBase = System.IO.Path.GetFullPath(m_BasePath);
            if (!fullBase.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                fullBase += System.IO.Path.DirectorySeparatorChar;
            }
            string fullName = System.IO.Path.GetFullPath(fileName);
            return fullName.StartsWith(fullBase, StringComparison.Ordinal)
                || string.Equals(fullName + System.IO.Path.DirectorySeparatorChar, fullBase, StringComparison.Ordinal);
        }

        /// <summary>
        /// See: IPersistentStore.SaveData
        /// </summary>
        public bool SaveData(
            DataId id,
            MetadataClientPart metadataClientPart,
            Content content,
            bool saveMetadata)
        {
            string fileSystemPath = CreateNormalizedFileName(id);
            if (fileSystemPath != null)
            {
                try
                {
                    // Content is written before metadata, so a failure in SaveMetadata leaves the
                    // new content in place while the call throws.
                    SaveContent(content, fileSystemPath);
                    if (saveMetadata)
                    {
                        SaveMetadata(id, metadataClientPart, fileSystemPath);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    // exception is thrown by the kernel
                    throw new ApplicationException("Exception during save.", e);
                }
            }

            return false;
        }

        /// <summary>
        /// Reads any existing metadata from the .info file and replaces its client part. It then
        /// updates the server part: the id becomes the DataId joined with '/', the revision goes up
        /// by one and the modified time is set to now in UTC.
        /// </summary>
        private static void SaveMetadata(
            DataId id,
            MetadataClientPart metadataClientPart,
            string fileSystemPath)
        {
            using (System.IO.FileStream fileStream = new System.IO.FileStream(
                fileSystemPath + MetadataExtension, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
            {
                var metaSerializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Metadata));
                Metadata metadata;
                try
                {
                    metadata = (Metadata)metaSerializer.ReadObject(fileStream);
                }
                catch
                {
                    // A newly created empty file or unreadable content starts from a fresh
                    // Metadata, so the revision becomes one more than a fresh Metadata's value.
                    metadata = new Metadata();
                }
                metadata.ClientPart = metadataClientPart;
                metadata.ServerPart.Id = id.ToPath('/');
                metadata.ServerPart.Revision = metadata.ServerPart.Revision + 1;
                metadata.ServerPart.Modified = DateTime.UtcNow;
                // Rewinding and truncating before the write stops a shorter new document from
                // leaving bytes of the old one at the end.
                fileStream.Position = 0;
                fileStream.SetLength(0);
                metaSerializer.WriteObject(fileStream, metadata);
            }
        }

        private static void SaveContent(Content content, string fileSystemPath)
        {
            // If the folder cannot be created, an IOException is thrown, which SaveData reports
            // as a failed save.
            if (CheckPath(fileSystemPath))
            {
                // FileMode.Create replaces any existing file, so a save overwrites the previous
                // content completely.
                using (System.IO.FileStream fileStream = new System.IO.FileStream(fileSystemPath, System.IO.FileMode.Create))
                {
                    fileStream.Write(content.Data, 0, content.Data.Length);
                }
            }
            else
            {
                throw new System.IO.IOException("The folder for the data cannot be created.");
            }
        }

        /// <summary>
        /// Returns true when the folder exists or CreateDirectory succeeds, which also creates
        /// missing parent folders; any exception from creating it becomes false.
        /// </summary>
        private static bool CheckPath(string fileSystemPath)
        {
            var dirName = System.IO.Path.GetDirectoryName(fileSystemPath);
            if (System.IO.Directory.Exists(dirName))
            {
                return true;
            }
            else
            {
                try
                {
                    System.IO.Directory.CreateDirectory(dirName);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// With FileShare.None, opening fails with an IOException while another handle has the file
        /// open, and other openers are kept out during the read; a missing file also throws.
        /// </summary>
        private Content RetrieveContent(string fileSystemPath)
        {
            // read the data and create the content
            using (System.IO.FileStream fileStream = new System.IO.FileStream(
                fileSystemPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
            {
                // The whole file is read into a single array sized from the stream length.
                byte[] data = new byte[fileStream.Length];
                fileStream.Read(data, 0, data.Length);

                return new Content(data);
            }
        }

        private void CopyData(string fileSystemPath, System.IO.Stream outputStream)
        {
            // read the data and copy it to the output stream
            using (System.IO.FileStream fileStream = new System.IO.FileStream(
                fileSystemPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
            {
                fileStream.CopyTo(outputStream);
            }
        }

        /// <summary>
        /// Any failure, including a missing .info file, returns Metadata.Empty instead of throwing.
        /// </summary>
        private Metadata RetrieveMetadata(string fileSystemPath)
        {
            // read the metadata file
            try
            {
                using (System.IO.FileStream fileStream = new System.IO.FileStream(
                    fileSystemPath + MetadataExtension, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                {
                    var metaSerializer = new System.Runtime.Serialization.DataContractSerializer(typeof(Metadata));

                    return (Metadata)metaSerializer.ReadObject(fileStream);
                }
            }
            catch
            {
            }

            return Metadata.Empty;
        }

        public Content RetrieveData(DataId id)
        {
            // A missing file surfaces as the exception thrown when RetrieveContent opens it.
            string fileSystemPath = CreateNormalizedFileName(id);
            if (fileSystemPath != null)
            {
                return RetrieveContent(fileSystemPath);
            }
            throw new System.IO.IOException("Data is not present.");
        }

        public void CopyData(DataId id, System.IO.Stream outputStream)
        {
            string fileSystemPath = CreateNormalizedFileName(id);
            if (fileSystemPath != null)
            {
                CopyData(fileSystemPath, outputStream);
                return;
            }
            throw new System.IO.IOException("Data is not present.");
        }

        public DateTime GetLastModifiedTime(DataId id)
        {
            string fileSystemPath = CreateNormalizedFileName(id);
            if (fileSystemPath != null)
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileSystemPath);
                if (fileInfo.Exists)
                {
                    // Returns the UTC last write time passed through TruncateMilliseconds; a
                    // missing file leads to the IOException below.
                    return fileInfo.LastWriteTimeUtc.TruncateMilliseconds();
                }
            }
            throw new System.IO.IOException("Data is not present.");
        }

        public Metadata RetrieveMetadata(DataId id)
        {
            // An invalid id still throws ArgumentException here, because only IOException is
            // caught.
            string fileSystemPath = CreateNormalizedFileName(id);
            if (fileSystemPath != null)
            {
                try
                {
                    return this.RetrieveMetadata(fileSystemPath);
                }
                catch (System.IO.IOException)
                {
                }
            }
            return Metadata.Empty;
        }

        /// <summary>
        /// Only the data file is deleted; its .info metadata file stays, and a missing file is not
        /// an error.
        /// </summary>
        public void DeleteData(DataId id)
        {
            string fileSystemPath = CreateNormalizedFileName(id);
            if (fileSystemPath != null)
            {
                try
                {
                    if (System.IO.File.Exists(fileSystemPath))
                    {
                        // delete the file
                        System.IO.File.Delete(fileSystemPath);
                    }
                }
                catch (Exception e)
                {
                    // exception is thrown by the kernel
                    throw new ApplicationException("Exception during save.", e);
                }
            }
        }

        /// <summary>
        /// A folder path returns false because File.Exists is true only for files; an invalid id
        /// throws instead of returning false.
        /// </summary>
        public bool IsDataExists(DataId id)
        {
            string fileSystemPath = CreateNormalizedFileName(id);
            return (fileSystemPath != null) && System.IO.File.Exists(fileSystemPath);
        }

        /// <summary>
        /// For a folder, this lists the names of the data files directly inside it without recursing,
        /// skipping the metadata files;
        /// for a file, it returns just that name. GetAttributes throws when the path does not
        /// exist.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetAllDataNames(DataId id)
        {
            var path = CreateNormalizedFileName(id);

            var attr = System.IO.File.GetAttributes(path);

            if (attr.HasFlag(System.IO.FileAttributes.Directory))
            {
                // GetFiles returns full paths, which are filtered and reduced to bare names; a
                // null or empty DataId path lists the base folder.
                return System.IO.Directory.GetFiles(path)
                    .Where(x => !x.EndsWith(MetadataExtension, StringComparison.Ordinal))
                    .Select(x => System.IO.Path.GetFileName(x));
            }
            else
            {
                return new string[] { System.IO.Path.GetFileName(path) };
            }
        }
    }
}
