/*
 * Declares three controller properties, a .NET server host name, its TCP port and an address-view
 * session object, and in a separate internal class the property-grid metadata for the first two.
 * Host name and port get starting values from initializers ("localhost" and 12350) and carry the
 * persistent, controller-independent and public flags, whereas the session carries only
 * AttrIgnored. The metadata definitions read the property fields directly, and that access runs
 * ControllerPropertiesHwBase's static initialization first, so the definitions exist before
 * metadata is attached.
 */
using System.ComponentModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class ControllerPropertiesHwBase
    {
        [DefinitionAttribute("controller")]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<string>
            NetServerHostname
                = PropertyDefinitions.DefineSimple<string>
                (
                    "Controller.NetServerHostname",
                    null,
                    initializer: x => "localhost",
                    flags: PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess
                );

        /// <summary>
        /// The ushort type bounds the port to 0..65535, and the initial 12350 fits that range.
        /// </summary>
        [DefinitionAttribute("controller")]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<ushort> NetServerPort
            = PropertyDefinitions.DefineSimple<ushort>
            (
                "Controller.NetServerPort",
                0,
                initializer: x => 12350,
                flags: PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess
            );

        [DefinitionAttribute("controller")]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<AddressViewSession> AddressViewSession
            = PropertyDefinitions.DefineSimple<AddressViewSession>
            (
                "Controller.AddressView.Session",
                null,
                flags: PropertyFlags.AttrIgnored
            );
    }

    /// <summary>
    /// Attaches UI metadata to the two network properties: a display name and hint translated
    /// through GT._, hidden from the property grid, with orders 200 and 210 so the port sorts after
    /// the host name.
    /// </summary>
    internal static class ControllerPropertiesHwBaseMetadata
    {
        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        private static readonly MetadataDefinition m_NetServerHostnameMetadata = MetadataDefinition.Create
            (
                ControllerPropertiesHwBase.NetServerHostname,
                MetadataProperties.DisplayName, GT._(".NET Server hostname"),
                MetadataProperties.Hint, GT._("Hostname of used .NET driver server host"),
                MetadataProperties.HideInPropertyGrid, true,
                MetadataProperties.PropertyGridOrder, 200
            );

        [DefinitionAttribute(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        private static readonly MetadataDefinition m_NetServerPortMetadata = MetadataDefinition.Create(
            ControllerPropertiesHwBase.NetServerPort,
            MetadataProperties.DisplayName, GT._(".NET Server port"),
            MetadataProperties.Hint, GT._("TCP Port of used .NET driver server host"),
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.PropertyGridOrder, 210
        );
    }
}
