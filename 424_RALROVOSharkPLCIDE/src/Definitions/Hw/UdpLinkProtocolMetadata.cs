/*
 * Supplies type-level metadata that puts the UDP link protocol's properties under a translated
 * "UDP Parameters" group in the property grid. The class itself never reads this field.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	internal static class UdpLinkProtocolMetadata
	{
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition propertymetadata14 =
            MetadataDefinition.Create(typeof(UdpLinkProtocol),
                MetadataProperties.PropertyGridGroupName, GT._("UDP Parameters"));
    }
}
