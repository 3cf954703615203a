using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;

namespace RALROVO.SharkPLC.IDE.Views.Watching
{
    /// <summary>
    /// Written from its caller (the ribbon's "Debug scope" part, shown in remote debug): the debug scope
    /// of the active code document, the controller and instance its values are watched in. Its WPF view never
    /// came (WPF does not run here).
    /// </summary>
    public class RibbonMenuView : ViewModelBase
    {
        public DebugScope Scope => GlobalContext.LookupManager.GlobalLookup["ActiveDocument"].OfType<ICodeUnitDocument>().FirstOrDefault()?.GetDebugScope();
    }
}
