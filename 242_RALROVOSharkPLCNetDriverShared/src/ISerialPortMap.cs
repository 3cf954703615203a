/*
 * Maps serial port numbers to port names, built from client map nodes that can be cleared.
 */
namespace RALROVO.SharkPLC.NetDriver.Shared
{ 
    public interface ISerialPortMap
    {
        bool TryGetSerialPortName(uint portNumber, out string portName);

        void AddClientNode(SerialPortMapNode mapNode);

        void ResetClientNodes();
    }
}
