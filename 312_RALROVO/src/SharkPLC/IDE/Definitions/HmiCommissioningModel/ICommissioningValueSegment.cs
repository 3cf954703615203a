using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
    /// <summary>
    /// A segment of a commissioning value node (<see cref="ICommissioningValueNode"/>): the value
    /// of one dataset instance as the HMI commissioning views read and write it.
    /// </summary>
    public interface ICommissioningValueSegment : ICommunicationValueSegment
    {
    }
}
