namespace RALROVO.Db.Server.Infrastructure.FileBackend
{
    /// <summary>
    /// The kinds of header field a data file carries (HeaderFields writes the kind as one byte, then
    /// its value). The nine kinds came to be named differently by each file type over time; the
    /// aliases below are those names, each the same field by its place in the header.
    /// </summary>
    public enum RcwDbFileHeaderField : byte
    {
        /// <summary>1: the file's id (16 bytes).</summary>
        Guid = 1,
        /// <summary>2: when the file was made (ticks, UTC).</summary>
        Timestamp = 2,
        /// <summary>3: bytes of content.</summary>
        ContentLength = 3,
        /// <summary>4: bytes allocated on disk.</summary>
        PreallocatedDiskSpace = 4,
        /// <summary>5: content bytes of the permanent file an index describes.</summary>
        PermanentFileContentLength = 5,
        /// <summary>6: allocated bytes of the permanent file an index describes.</summary>
        PermanentFilePreallocatedSpace = 6,
        /// <summary>7: values stored.</summary>
        ValuesTotal = 7,
        /// <summary>8: values before compression.</summary>
        ValuesUncompressed = 8,
        /// <summary>9: SHA-1 over the content (20 bytes; null reserves the place).</summary>
        Sha1Checksum = 9,

        Id = Guid, FileId = Guid, FileGuid = Guid, InstanceId = Guid, ConstraintHash = Guid,
        CreationTimestamp = Timestamp, CreationTime = Timestamp, CreatedDateUtc = Timestamp,
        ModificationDateTime = Timestamp, DatabaseTimestamp = Timestamp,
        UsedBytes = ContentLength, UsedSpace = ContentLength,
        PreallocatedSpace = PreallocatedDiskSpace, AllocatedBytes = PreallocatedDiskSpace, AllocatedSpace = PreallocatedDiskSpace,
        UsedDiskBytes = PermanentFileContentLength, UsedDiskSpace = PermanentFileContentLength,
        AllocatedDiskBytes = PermanentFilePreallocatedSpace, AllocatedDiskSpace = PermanentFilePreallocatedSpace,
        AssemblyVersion = Sha1Checksum, UserWrittenComment = Sha1Checksum, PermanentFileState = Sha1Checksum, VariableName = Sha1Checksum,
    }
}
