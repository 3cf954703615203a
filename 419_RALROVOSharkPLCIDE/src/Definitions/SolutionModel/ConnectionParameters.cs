/*
 * Connection parameters are item parameters identified by a type id, defaulting to "Tcp". The
 * metadata below lists "Tcp", "Serial" and "Proxy" as the type ids offered for this type.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public sealed class ConnectionParameters : ItemParameters
	{
		#region constructors
		public ConnectionParameters ()
			: base ("Tcp")
		{
		}
		
		public ConnectionParameters (string typeid)
			: base (typeid) { }
		#endregion
	}

	static class ConnectionParametersMetadata
	{
		[ItemDefinition ()]
		[Definition (typeof (Type))]
		static readonly MetadataDefinition typeids = MetadataDefinition.Create (
			typeof (ConnectionParameters),
			MetadataProperties.AvailableTypeIds, new[] { "Tcp", "Serial", "Proxy" });
	}
}
