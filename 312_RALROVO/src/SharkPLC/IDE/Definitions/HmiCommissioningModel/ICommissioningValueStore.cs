/*
 * Commissioning store contract bound to a target item reference, a deploy platform and a channel
 * id, giving value segments and root value nodes per instance model.
 */
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    public interface ICommissioningValueStore
    {
        ItemReference Target { get; }
        DeployPlatform Platform { get; }
        uint ChannelId { get; }

        ICommissioningValueSegment GetCreateValueSegment(InstanceModel model);
        bool TryGetRootValueNode(InstanceModel model, out ICommissioningValueNode root);
        /// <summary>
        /// Create variant of the root lookup above, following the GetCreate naming of the segment
        /// method.
        /// </summary>
        bool TryGetCreateRootValueNode(InstanceModel model, out ICommissioningValueNode root);
        void Clear();
    }
}
