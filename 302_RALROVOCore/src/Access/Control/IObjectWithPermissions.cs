namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Represents an object which has a path identification.
    /// </summary>
    public interface IObjectWithPermissions
    {
        /// <summary>
        /// Returns path of the object. Path of objects e.g:
        /// "test/" - is path of directory "test" in root directory;
        /// "test/MyDocument.doc" - is path of file "MyDocument.doc" in directory "test" in root directory.
        /// </summary>
        string Path { get; }
    }
}
