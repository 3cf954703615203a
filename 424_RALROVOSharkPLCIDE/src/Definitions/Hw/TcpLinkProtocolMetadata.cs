/*
 * Supplies type-level metadata that puts the TCP link protocol's properties under a translated
 * "TCP Parameters" group in the property grid. The class reads none of it itself.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	internal static class TcpLinkProtocolMetadata
	{
		[ItemDefinition]
		[Definition(typeof(Type))]
		private static readonly MetadataDefinition propertymetadata7 =
			MetadataDefinition.Create(typeof(TcpLinkProtocol),
				MetadataProperties.PropertyGridGroupName, GT._("TCP Parameters"));
	}
}
