/*
 * Contract for an object holding a read-write project folder path.
 */
namespace WpfSetup.Model
{
    public interface IProjectPathConfiguration
    {
        string ProjectFolderPath
        {
            get;
            set;
        }
    }
}
