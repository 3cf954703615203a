/*
 * Describes the CAN server communication protocol. Key is the shared instance that parameter
 * classes return. Kind and Name are fixed strings, and the CAN link protocol is the only supported
 * co-protocol.
 */
using System.Collections.Generic;
using System;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CanServerModel;

/// <summary>
/// CAN Server communication protocol.
/// </summary>
public class CanServerProtocol : Protocol
{
    public static readonly Protocol Key = new CanServerProtocol();

    /// <summary>
    /// The array is built once for each instance, and SupportedCoProtocols hands back this same
    /// array.
    /// </summary>
    private Protocol[] m_SupportedCoProtocols = [CanLinkProtocol.Key];

    public override string Kind => "servercommunication";

    public override string Name => "CANServer";

    public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;
}
