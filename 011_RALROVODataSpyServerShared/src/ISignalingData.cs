/*
 * Signaling payloads expose the SignalingFunction request they belong to.
 */
namespace RALROVO.DataSpy.Server.Shared
{
    public interface ISignalingData
    {
        SignalingFunction RequestId { get; }
    }

}
