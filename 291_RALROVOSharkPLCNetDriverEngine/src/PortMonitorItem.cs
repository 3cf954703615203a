/*
 * Holds a monitored port definition together with its data bytes and a separate byte array field.
 */
using System;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Engine;

/// <summary>
/// Declares an item that is monitored by NetDriver.
/// </summary>
internal struct PortMonitorItem
{
    public PortMonitorDefinitionItem Definition;

    public ReadOnlyMemory<byte> Data;

    internal byte[] Data_ArrayPoolElement;
}
