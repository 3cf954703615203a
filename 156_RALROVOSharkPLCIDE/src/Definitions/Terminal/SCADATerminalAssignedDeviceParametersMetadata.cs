/*
 * Attaches property-grid metadata to the SCADA terminal assigned-device parameters. The type gets
 * a translated group name, and DpIdHelper, GenerateRtcDataPoint and RtcUserFriendlyName get
 * translated display names. Each entry is a private static field that is never read within the
 * class; its ItemDefinition and Definition attributes mark it. SscpReadGroupUpdatePeriod and
 * PlcHistoryProfile get no entry here.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    public class SCADATerminalAssignedDeviceParametersMetadata
    {
        /// <summary>
        /// Metadata of the <see cref="SCADATerminalAssignedDeviceParameters"/> type.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_SCADATerminalAssignedDeviceParametersTypeMetadata =
            MetadataDefinition.Create(
                typeof(SCADATerminalAssignedDeviceParameters),
                MetadataProperties.PropertyGridGroupName, GT._("SCADA Terminal Assigned Device Parameters")
                );

        /// <summary>
        /// DpIdHelper is hidden from the property grid, and its display name states that it is
        /// visible in debug only.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DpIdHelper =
            MetadataDefinition.Create(
                SCADATerminalAssignedDeviceParameters.DpIdHelper,
                MetadataProperties.DisplayName, GT._("DpIdHelper-visible in debug only"),
                MetadataProperties.HideInPropertyGrid, true
                );

        /// <summary>
        /// These two entries set only a display name and no grid order, unlike the terminal
        /// parameters' metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_GenerateRtcDataPoint =
            MetadataDefinition.Create(
                SCADATerminalAssignedDeviceParameters.GenerateRtcDataPoint,
                MetadataProperties.DisplayName, GT._("Generate RTC Data Point")
                );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_RtcUserFriendlyName =
            MetadataDefinition.Create(
                SCADATerminalAssignedDeviceParameters.RtcUserFriendlyName,
                MetadataProperties.DisplayName, GT._("RTC User Friendly Name")
                );
    }
}
