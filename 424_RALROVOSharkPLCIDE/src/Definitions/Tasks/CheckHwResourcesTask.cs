/*
 * Works out how many hardware allocation points the server and client communication drivers use,
 * and charges them to the controller's SystemResources under "hwAllocationPointsCount". Each
 * method reads a point count and an endpoint cost from the hardware capabilities, keyed by
 * protocol and link protocol. The two methods differ only in the "server" or "client" segment of
 * that key. When an endpoint cost exists, the base point count is charged once per driver type and
 * the endpoint cost on every call, so callers must pass the same usageCount dictionary across all
 * calls.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Nt;
    using RALROVO.Drivers.SscpClient;
    using RALROVO.SharkPLC.Compiler;
    using RALROVO.SharkPLC.ExecutableImage;
    using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
    using RALROVO.SharkPLC.IDE.Definitions.Modbus;
    using System;
    using System.Collections.Generic;


    using SolutionDef = RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    /// <summary>
    /// Verifica la disponibilità delle risorse hardware, sulla base delle risorse disponibili per l'hardware controller attuale del progetto.
    /// </summary>
    public class CheckHwResourcesTask


    {
        public const string CheckHwResourcesTaskId = "RALROVO.SharkPLC.IDE.Definitions.Tasks.CheckHwResourcesTask";


        /// <summary>
        /// Charges the points for one use of a server driver type to hwRes, and updates usageCount
        /// so the base count is not charged twice for that type.
        /// </summary>
        private static void AddServerDriverPointAllocation(SolutionDef.ControllerHwResources hwRes, Type serverDriverType, string protocolKey, string linkProtocolKey, SolutionDef.ControllerHwCapabilities hwCaps, Dictionary<Type, int> usageCount)
        {
            // A capability key that is not present gives 0 points.
            int pointCount = hwCaps.TryGetValue<int>(SH.Format("capabilities.communication.server.protocols.protocol.id={0}.points.point.id={1}.value", protocolKey, linkProtocolKey), 0);

            // -1 means the capability has no endpoint cost.
            int endpoint = hwCaps.TryGetValue<int>(SH.Format("capabilities.communication.server.protocols.protocol.id={0}.points.point.id={1}.endpoint", protocolKey, linkProtocolKey), -1);

            // With no endpoint cost, every call adds the full point count, so three uses at 10
            // points add 30.
            if (endpoint == -1)
            {
                hwRes.AddResourceUsage(SolutionDef.HwResourceType.SystemResources, "hwAllocationPointsCount", pointCount);
            }
            else
            {
                int previousPointCount;
                // The first use of this driver type adds the base points once and starts its
                // counter at 1.
                if (usageCount.TryGetValue(serverDriverType, out previousPointCount) == false)
                {
                    hwRes.AddResourceUsage(SolutionDef.HwResourceType.SystemResources, "hwAllocationPointsCount", pointCount);
                    usageCount.Add(serverDriverType, 1);
                }
                else
                    usageCount[serverDriverType] = previousPointCount + 1;

                // Every use adds the endpoint cost. For example, with 10 points and an endpoint
                // cost of 2, three uses add 10+2+2+2 = 16, and the counter ends at 3.
                hwRes.AddResourceUsage(SolutionDef.HwResourceType.SystemResources, "hwAllocationPointsCount", endpoint);
            }

        }

        /// <summary>
        /// Client-side version of AddServerDriverPointAllocation. Its steps and its once-per-type
        /// charging are the same, but it reads the capability keys under "client".
        /// </summary>
        private static void AddClientDriverPointAllocation(SolutionDef.ControllerHwResources hwRes, Type clientDriverType, string protocolKey, string linkProtocolKey, SolutionDef.ControllerHwCapabilities hwCaps, Dictionary<Type, int> usageCount)
        {
            int pointCount = hwCaps.TryGetValue<int>(SH.Format("capabilities.communication.client.protocols.protocol.id={0}.points.point.id={1}.value", protocolKey, linkProtocolKey), 0);

            int endpoint = hwCaps.TryGetValue<int>(SH.Format("capabilities.communication.client.protocols.protocol.id={0}.points.point.id={1}.endpoint", protocolKey, linkProtocolKey), -1);

            if (endpoint == -1)
            {
                hwRes.AddResourceUsage(SolutionDef.HwResourceType.SystemResources, "hwAllocationPointsCount", pointCount);
            }
            else
            {
                int previousPointCount;
                if (usageCount.TryGetValue(clientDriverType, out previousPointCount) == false)
                {
                    hwRes.AddResourceUsage(SolutionDef.HwResourceType.SystemResources, "hwAllocationPointsCount", pointCount);
                    usageCount.Add(clientDriverType, 1);
                }
                else
                    usageCount[clientDriverType] = previousPointCount + 1;

                hwRes.AddResourceUsage(SolutionDef.HwResourceType.SystemResources, "hwAllocationPointsCount", endpoint);
            }
        }

    }
}
