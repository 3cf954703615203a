using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.Core.Persistence.Storage
{
    /// <summary>
    /// Provides implementation of common tasks for persistent store.
    /// </summary>
    public interface IPersistentStore
    {
        /// <summary>
        /// Forces the data to be saved to the persistent store.
        /// </summary>
        /// <param name="id">Unique identification of the data. There is possibility to save if without identification, then it will be created by the server.</param>
        /// <param name="metadataClientPart">Client's part of metadata to be saved. Along with this item, also server part is created and returned in the result of this method.</param>
        /// <param name="content">Actual data content which will be saved. It can be stream in any version, buffer with data in memory or even a file.</param>
        /// <param name="saveMetadata">Determines whether operation will change operation (e.g. modified) metadata part. If false the saving operation will not change these metadata.</param>
        /// <returns>True if any of the data that were to be saved (data itself or metadata) were stored to storage. False if store already contained identical data.</returns>
        /// <exception cref="InvalidOperationException">Thrown when is improper to data save. (Application requests saving into not supporting store, is missing argument, etc.)</exception>
        /// <exception cref="ObjectAlreadyExistsException">Thrown when a given unique identification target already exist in this persistent store.</exception>
        /// <exception cref="SerializationException">Thrown when the metadata (or its client or server part) cannot be serialized.</exception>
        bool SaveData(DataId id, MetadataClientPart metadataClientPart, Content content, bool saveMetadata);

        /// <summary>
        /// Retrieves the data from the persistent store.
        /// </summary>
        /// <param name="id">Unique identification of the data to be loaded.</param>
        /// <returns>Returns loaded data's content from store.</returns>
        /// <exception cref="ObjectDoesNotExistException">Thrown when the given unique identification target does not exist in this store.</exception>
        Content RetrieveData(DataId id);

        /// <summary>
        /// Copies the data from the persistent store into destination stream.
        /// </summary>
        /// <param name="id">Unique identification of the data to be loaded.</param>
        /// <param name="outputStream">Output stream to copy into.</param>
        void CopyData(DataId id, System.IO.Stream outputStream);

        /// <summary>
        /// Retrieves data metadata stored separately from the main data.
        /// </summary>
        /// <param name="id">Unique identification of the data to be loaded.</param>
        /// <exception cref="ObjectDoesNotExistException">Thrown when the given unique identification target does not exist in this store.</exception>
        /// <exception cref="SerializationException">Thrown when store is not able to read or deserialize metadata of loaded data.</exception>
        Metadata RetrieveMetadata(DataId id);

        /// <summary>
        /// Forces the data to be deleted from the persistent store.
        /// </summary>
        /// <param name="id">Unique identification of the data.</param>
        /// <exception cref="InvalidOperationException">Thrown when is improper to delete the data. (Application requests deleting from not supporting store, is missing argument, unable to delete, etc.)</exception>
        /// <exception cref="ObjectDoesNotExistException">Thrown when a given object does not exist in this store.</exception>
        void DeleteData(DataId id);

        /// <summary>
        /// Determines if the data exists in the persistent store.
        /// </summary>
        /// <param name="id">Unique identification of the data.</param>
        bool IsDataExists(DataId id);

        /// <summary>
        /// Returns all data's names resided on the specified parent unique identification.
        /// </summary>
        /// <param name="id">Parent unique identification of the data.</param>
        IEnumerable<String> GetAllDataNames(DataId id);

        /// <summary>
        /// Returns DateTime representation of LastModifiedTime. By default, it uses <see cref="DateTime.UtcNow"/>.
        /// Objects that are identified in such fashion, that they are not simple objects (e.g. versioned objects require more query to database because they are stored
        /// separately), have this property overridden to return actual value.
        /// </summary>
        /// <param name="id">Unique identification of the data.</param>
        /// <returns></returns>
        DateTime GetLastModifiedTime(DataId id);
    }
}
