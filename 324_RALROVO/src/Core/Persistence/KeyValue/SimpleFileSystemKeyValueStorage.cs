#region

using System;
using System.IO;
using System.Threading;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;

#endregion

namespace RALROVO.Core.Persistence.KeyValue
{
    /// <summary>
    /// SimpleFileSystemBackend stored key values in seperate files. The key is used directly to construct the file name
    /// The key consists of the directory name and the file name.
    /// A further backend could store all values in one file, directly using the <paramref name="key"/> and the <paramref name="domain"/> as the key. 
    /// </summary>
    public class SimpleFileSystemKeyValueStorage<T> : IKeyValueStorage<T> where T : IRalrovoSerializable
    {
        /// <summary>
        /// Represents an empty array which is used whenever a domain object is null
        /// </summary>
        private static readonly byte[] EmptyByteArray = new byte[0];

        /// <summary>
        /// The XmlNamespace for serializing our items
        /// </summary>
        public const string ValueStorageXmlNamespace = "http://storage.example/skvs";

        /// <summary>
        /// The root directory where all values are stored
        /// </summary>
        private string m_StorageRoot;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SimpleFileSystemKeyValueStorage`1"/> class.
        /// </summary>
        /// <param name="storageRoot">the root directory where all values are stored</param>
        public SimpleFileSystemKeyValueStorage (string storageRoot)
        {
            m_StorageRoot = storageRoot;
        }

        #region IKeyValueStorage<T> Members

        /// <summary>
        /// Any failure, including a missing file, is retried three times with 100 ms pauses, so a
        /// miss takes about 300 ms before false is returned.
        /// </summary>
        public bool GetItem (byte[] domain, byte[] key, out T value)
        {
            string fullName = GetFullName (domain, key);          
            int retry = 3;
            while (retry-- > 0)
            {
                try
                {
                    // FileShare.Read lets concurrent readers in but fails while SetItem holds the
                    // file exclusively.
                    using (var inputStream = new FileStream (fullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                       var xms = new RalrovoXmlSerializer(inputStream, null);
                       var storageContainer = xms.ReadRoot<StorageWrapper<T>>(ValueStorageXmlNamespace, "skvsDoc");
                       value = storageContainer.WrappedObject;
                       return true;
                    }
                }
                catch
                {
                    Thread.Sleep (100);
                }
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Overwrites any existing file. After three failed attempts the last error is passed on
        /// to the caller.
        /// </summary>
        public void SetItem (byte[] domain, byte[] key, T value)
        {
            string fullName = GetFullName (domain, key);          
            var item = new StorageWrapper<T>{WrappedObject = value};
            // try several times because some backends will sometimes deny access to files (seems to be a serialization problem)
            int retry = 3;
            while (retry-- > 0)
            {
                try
                {
                    // FileMode.Create truncates first, so a reader can find a partial file while a
                    // write is running; that counts as a failed read and is retried.
                    using (var outputStream = new FileStream (fullName, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        var xms = new RalrovoXmlSerializer(outputStream, null);
                        xms.WriteRoot(ValueStorageXmlNamespace, "skvsDoc", item);
                    }
                    return;
                }
                catch
                {
                    if (retry == 0)
                        throw;
                    Thread.Sleep (100);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the extracted path segments of the fileSystemStringKey.
        /// Only 4 path segments(directories) will be created. (The last 3 digits and the other 3 digits before)
        /// Note: This code requires the filesystemStringKey to be sufficiently large.
        /// </summary>
        /// <param name="fileSystemStringKey">The file system string key.</param>
        /// <returns></returns>
        private static string[] GetPathSegments (string fileSystemStringKey)
        {
            string[] res = new string[4];
            int end = fileSystemStringKey.Length;
            for (int i = 0; i < 4; ++i)
            {
                int start = end;
                int segStart = Math.Max (0, end - 3);
                // The last segment takes every character that is left so that no part of the key
                // is lost.
                if (i + 1 == 4) //absolutely required to grab all digits
                    segStart = 0;
                res[i] = fileSystemStringKey.Substring (segStart, start - segStart);
                end = segStart;
            }
            return res;
        }

        /// <summary>
        /// Constructs the full name of a file for accessing a valueBinary given in separated form
        /// </summary>
        /// <param name="domain">The domain for which the valueBinary is stored; may be null</param>
        /// <param name="key">The key under which the element is stored; may not be null</param>
        /// <returns>A fully qualified path to a file for accessing the valueBinary given in seperated form</returns>
        private string GetFullName (byte[] domain, byte[] key)
        {
            if (key == null)
                throw new ArgumentNullException ("key");
            if (domain == null)
                domain = EmptyByteArray;
            
            
            // Base64 keeps the path characters within a small fixed set; only '/' clashes with a
            // separator, while '+' and '=' are valid in file names.
            string domainString = Convert.ToBase64String (domain);
            string keyString = Convert.ToBase64String (key);
            // base64 may have any sort of characters, but we won't allow /
            domainString = domainString.Replace ('/', '_');
            keyString = keyString.Replace ('/', '_');

            // An empty or null domain stores items directly under the root.
            string fullName;
            // check if domain is empty string
            if (domainString.Length > 0)
                fullName = Path.Combine(m_StorageRoot, domainString);
            else
                fullName = m_StorageRoot;

            // Stops a doubled separator when the root ends in one.
            fullName = fullName.TrimEnd (Path.DirectorySeparatorChar);
            
            string[] pathSegments = GetPathSegments (keyString);

            for (int i = 0; i < pathSegments.Length; ++i)
            {
                if (pathSegments[i] == null)
                    break;
                // Segments go in reverse order, so the path runs root/domain/HIJ/EFG/BCD/A.data.
                // Empty segments add doubled separators, which Windows paths tolerate.
                fullName += Path.DirectorySeparatorChar + pathSegments[i];
            }
            fullName += ".data";
            string dirName = Path.GetDirectoryName (fullName);
            if (!Directory.Exists (dirName))
                Directory.CreateDirectory (dirName);
            return fullName;
        }
    }
}
