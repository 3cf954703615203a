/*
 * Immutable pairing of a project type identifier with the file extension used for projects of that
 * type.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class ProjectTypeDescription
    {
        public string TypeId { get; private set; }

        public string FileExtension { get; private set; }

        private ProjectTypeDescription() { }

        public ProjectTypeDescription(string typeId, string fileExtension)
        {
            TypeId = typeId;
            FileExtension = fileExtension;
        }
    }
}
