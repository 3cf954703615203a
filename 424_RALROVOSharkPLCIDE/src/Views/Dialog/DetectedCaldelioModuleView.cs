/*
 * View model for a detected Caldelio module that passes the module's address and firmware version
 * string straight through. Import and prototype selection come from
 * DriverCommandDetectedItemBaseView, whose constructor fills the compatible prototypes.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Caldelio;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectedCaldelioModuleView : DriverCommandDetectedItemBaseView<CaldelioModule>
    {
        public byte Address
        {
            get { return WrappedItem.Address; }
        }

        public string FwVersionString
        {
            get { return WrappedItem.FwVersionString; }
        }

        public DetectedCaldelioModuleView(CaldelioModule module)
            : base(module)
        {
        }
    }
}
