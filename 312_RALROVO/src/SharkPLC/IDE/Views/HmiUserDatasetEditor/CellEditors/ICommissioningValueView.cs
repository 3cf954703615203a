/*
 * View contract that refreshes its commissioning context from a target item and a deploy platform.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors
{
    public interface ICommissioningValueView
    {
        void UpdateCommissioningContext(Item target, DeployPlatform platform);
    }
}
