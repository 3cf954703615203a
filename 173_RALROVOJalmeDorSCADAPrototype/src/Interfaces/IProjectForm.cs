/*
 * Contract for forms that save and close a project; closing returns a bool.
 */
namespace RALROVO.JalmeDor.SCADA.Prototype.Interfaces
{
    public interface IProjectForm
    {
        void SaveProject();
        bool CloseProject();
    }
}
