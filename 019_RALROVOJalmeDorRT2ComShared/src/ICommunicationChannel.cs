using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// Channels are IRalrovoSerializable, so every implementation must also provide ReadFrom,
    /// WriteTo, DefaultName and TypeId.
    /// </summary>
    public interface ICommunicationChannel : IRalrovoSerializable
    {
        object GetSpecificInfo(string key);

        /// <summary>
        /// Initialization which occurs prior to connecting with the channel.
        /// </summary>
        void Init();
        /// <summary>
        /// Destruction which happens at the end of the communication
        /// </summary>
        void Destroy();
    }
}
