#region Using directives
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Events
{
    /// <summary>
    /// Hardware (de/)composition events
    /// </summary>
    public static class HwEvents
    {
        /// <summary>
        /// Event raised when new HW capabilities are detected. Available since 2020.0.
        /// <para>
        /// Passes an item for which the capabilities changed.
        /// </para>
        /// </summary>
        public static readonly EventDefinition<Item> HWCapabilitiesChanged = new EventDefinition<Item>();
    }
}
