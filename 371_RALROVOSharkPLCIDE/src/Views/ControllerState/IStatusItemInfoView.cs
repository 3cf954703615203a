/*
 * Read-only name, description and details text for one status entry.
 */
namespace RALROVO.SharkPLC.IDE.Views.ControllerState
{
    public interface IStatusItemInfoView
    {
        string Name { get; }
        string Description { get; }
        string Details { get; }
    }
}
