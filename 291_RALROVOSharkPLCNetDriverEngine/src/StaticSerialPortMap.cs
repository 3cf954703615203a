/*
 * Resolves serial port numbers to names from a fixed dictionary given at construction; client
 * nodes are ignored, since adding and resetting them do nothing.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Engine;

public class StaticSerialPortMap : ISerialPortMap
{
    private Dictionary<uint, string> m_PortMap;

    public StaticSerialPortMap(Dictionary<uint, string> portmap)
    {
        m_PortMap = portmap;
    }

    public void AddClientNode(SerialPortMapNode mapNode)
    {
    }

    public void ResetClientNodes()
    {
    }

    public bool TryGetSerialPortName(uint portNumber, out string portName)
    {
        return m_PortMap.TryGetValue(portNumber, out portName);
    }
}
