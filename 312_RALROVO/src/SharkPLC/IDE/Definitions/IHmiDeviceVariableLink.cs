/*
 * A chain link to a device variable, exposing both the Item and the ItemReference that point to
 * it.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IHmiDeviceVariableLink : IHmiChainLink
    {
        Item Item { get; }

        ItemReference ItemReference { get; }
    }
}
