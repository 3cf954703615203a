/*
 * Keeps the DpId values of SCADA devices under a terminal nonzero and distinct from each other
 * whenever a terminal-assigned device is added. A static subscription to the solution's item-added
 * event does this work on the UI thread. It starts from the first terminal among the new item's
 * parents. It then walks every terminal-assigned device below that terminal and gives a fresh
 * random DpId to any that is zero or already used by an earlier device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Terminal;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    internal static class SolutionModelRules
    {
        #region Fields

        /// <summary>
        /// Holds the subscription handle for as long as the class lives; the filter passed last
        /// means only added terminal-assigned device items reach the handler.
        /// </summary>
        [EventSubscription]
        private static readonly IDisposable m_TerminalAssignedDeviceAdded =
            SolutionEvents.ItemAddedEvent.Subscribe(
                x =>
                {
                    var terminal = x.Parents().OfType<Item>().WhereIsItem("terminal").FirstOrDefault();
                    // An item with no terminal among its parents is left alone.
                    if (terminal != null)
                    {
                        // Devices whose parameters are not of the SCADA type are dropped here and
                        // never get a DpId.
                        var assignedDeviceDpIds =
                            terminal.Descendants().OfType<Item>().WhereIsItem("terminalAssignedDevice").Select(
                                terminalAssignedDevice =>
                                TerminalAssignedDeviceProperties.TerminalAssignedDeviceParameters.Get(terminalAssignedDevice))
                                    .OfType<SCADATerminalAssignedDeviceParameters>().ToArray();

                        var random = new Random();
                        // Values are recorded in enumeration order, so the first holder keeps its
                        // value. For example, DpIds 5, 5, 0 keep 5 for the first device and draw
                        // new values for the other two.
                        var existingValues = new HashSet<ushort>();
                        foreach (var assignedDeviceDpId in assignedDeviceDpIds)
                        {
                            var dpIdValue = SCADATerminalAssignedDeviceParameters.DpIdHelper.Get(assignedDeviceDpId);
                            if (dpIdValue == 0 || existingValues.Contains(dpIdValue))
                            {
                                do
                                {
                                    // The upper bound of Next is exclusive, so draws fall in 1 to
                                    // 65534.
                                    dpIdValue = (ushort)random.Next(1, ushort.MaxValue);
                                }
                                while (dpIdValue == 0 || existingValues.Contains(dpIdValue)); // Check if the value is unique
                                SCADATerminalAssignedDeviceParameters.DpIdHelper.Set(assignedDeviceDpId, dpIdValue);
                            }

                            // Both kept and newly drawn values are recorded, so later devices
                            // cannot reuse them.
                            existingValues.Add(dpIdValue);
                        }
                    }
                }, ThreadOption.UIThread, x => x.IsItem("terminalAssignedDevice"));

        #endregion // Fields
    }
}
