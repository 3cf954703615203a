using System;

namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// Plain data holder for the compiled project a remote controller reports; every field is
    /// public and mutable, and no field is checked on assignment.
    /// </summary>
    public class RemoteProjectMetadata
    {
        public string Author;    // Author of the project.
        public string CompiledBy;    //Full user name of the user that built the project.
        public string AppVersion;    //Application version
        public string CompilationTimestamp;    //This is a string that represents the time in which the project was built.
        public string UniqueBuildId;    //unique string per compilation which identify compilation build.
        public string IdeVersion;    //Version of IDE that was used to compile and build the current application.
        public Guid ImageGuid;    // Unique ID for each application, generated randomly when an application is created.
        public uint ImageUniqueId;
        /// <summary>
        /// Unlike CompilationTimestamp, this is a DateTime rather than a string, so it can be
        /// compared directly.
        /// </summary>
        public DateTime RetryTimeStamp;    // Last iteration time of this metadata
    }
}
