/*
 * Commissioning value node contract: a communication value node with change notification, an
 * owning store, status flags, and segment lookup by an instance-model chain.
 */
using System;
using System.ComponentModel;

using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    /// <summary>
    /// CONTRACT: Must be disposed! Binds to and manipulates IHmiUserDataset.
    /// </summary>
    public interface ICommissioningValueNode : ICommunicationValueNode, INotifyPropertyChanged
    {
        /// <summary>
        /// The createIfNotPresent flag chooses between plain lookup and lookup with creation.
        /// </summary>
        ICommissioningValueSegment ResolveSegment(ReadOnlySpan<InstanceModel> modelChain, bool createIfNotPresent);
        ICommissioningValueStore Owner { get; }
        StatusFlags Status { get; set; }

        bool IsState(StatusFlags flags);
    }
}
