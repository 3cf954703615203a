using System.IO;
using System.Threading.Tasks;

namespace RALROVO.AlvoTix.DataAccess.RemoteAccess
{
    /// <summary>
    /// Int32 that starts every telegram. DataRequest writes its type as the literal 1.
    /// </summary>
    public enum MessageType
    {
        Req_Login = 0,
        Req_RequestData = 1,
        Req_ListData = 2,
        Req_SetValues = 3,
        Req_ProgramRun = 4,
        Req_ProgramStop = 5,
        Req_RunMode = 6,
        Req_GetBasicDeviceStatistics = 7,
        Req_RTCCommand = 8,
        Req_GetLicenseInfo = 9,
        Req_GetProjectProperties = 10,
        Req_GetDescriptionsByNames = 11,
        Req_FileManagerCommand = 12,
        Req_SetEverythingToAutomat = 13,
        Req_SetHwPriorityUpdate = 14,
        Req_Simplified_Login = 15,

        Res_Login = 100,
        Res_ByteArray = 101,
        Res_Data = 102,
        Res_ListData = 103,
        Res_Int32 = 104,
        Res_DateTime = 105,
        Res_String = 106,
        Res_RunStartErrors = 107,
        Res_ProjectProperties = 108,
        Res_LicenseInfo = 109,
        Res_BasicDeviceStatistics = 110,
        Res_FileManagerCommand = 111,
        Res_SubscribedData = 112,
    }

    /// <summary>
    /// What the client does after a request has been sent.
    /// </summary>
    public enum ActionAfterSend
    {
        ReceiveResponseAndReturn,
        ReceiveResponseAndCallMeOnceMore,
    }

    /// <summary>
    /// A telegram. Send writes the Int32 message type and the body; Read reads the body only.
    /// </summary>
    public interface IMessageObject
    {
        MessageType MessageType { get; }
        /// <summary>The response received before this one for the same request (split requests).</summary>
        IMessageObject LastReceivedMessage { set; }
        void Read(BinaryReader reader);
        Task ReadNonBlock(Core.Networking.Tcp.Server.IDataCommunicator dataCommunicator, AlvoTixProxy.Engine.MemoryStreamWithDifferentReadAndWritePosition stream);
        void Send(BinaryWriter writer, EvaluationEngine.FBD.Platforms.IPlatform platform, ref ActionAfterSend action_after_send);
    }

    /// <summary>
    /// A request the socket server reads and answers.
    /// </summary>
    public interface IServerMessageObject : IMessageObject
    {
        IMessageObject GenerateResponse();
    }
}
