/*
 * Factory contract that creates a commissioning value store for a target item reference and deploy
 * platform, and a commissioning driver.
 */
using RALROVO.Drivers.SscpClient;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    public interface ICommissioningContextProvider
    {
        ICommissioningValueStore CreateStore(ItemReference targetReference, DeployPlatform platform);
        ICommissioningDriver CreateDriver();
    }
}
