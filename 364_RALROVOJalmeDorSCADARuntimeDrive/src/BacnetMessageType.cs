/*
 * Network-layer message types numbered 0 to 9 in declaration order. They are the msgType argument
 * of IBacnetNetworkLayer.SendNetworkLayerMsg.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Bacnet Message Type
    /// </summary>
    public enum BacnetMessageType
    {
        WhoIsRouterToNetwork = 0,
        IAmRouterToNetwork = 1,
        ICouldBeRouterToNetwork = 2,
        RejectMessageToNetwork = 3,
        RouterBusyToNetwork = 4,
        RouterAvailableToNetwork = 5,
        InitializeRoutingTable = 6,
        InitializeRoutingTableAck = 7,
        EstablishConnectionToNetwork = 8,
        DisconnectConnectionToNetwork = 9
    }
}
