/*
 * Lets a view react to debug mode changes, given the new mode and the controller items.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Events;

namespace RALROVO.SharkPLC.IDE.Views.Utility
{
    public interface IDebugModeSensitiveView
    {
        void OnDebugModeChanged(DebugMode mode, Item[] controllers);
    }
}
