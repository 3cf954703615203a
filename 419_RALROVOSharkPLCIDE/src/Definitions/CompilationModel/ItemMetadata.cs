namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.Infrastructure.HelperStructures;

	/// <summary>
	/// Defines the document item metadata containers.
	/// </summary>
	static class ItemMetadata
	{
		/// <summary>
		/// Gets single standalone parts metadata container.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		static readonly MetadataDefinition m_DeployStandalonePartsMetadata = MetadataDefinition.Create("deploy", MetadataProperties.StandaloneParts,
			new StandalonePartMetadata[]
			{
				StandalonePartMetadata.Create<RetainPersistenceFlags>(
					"layout",
					CompilationProperties.RetainPersistenceFlags,
					true
				)
			}
		);

		/// <summary>
		/// Gets single standalone parts metadata container.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		static readonly MetadataDefinition m_ControllerStandalonePartsMetadata = MetadataDefinition.Create("controller", MetadataProperties.StandaloneParts,
			new StandalonePartMetadata[]
			{
				StandalonePartMetadata.Create<IdMap>(
					"idmap",
					CompilationProperties.PersistentVariableIdMapProperty,
					true
				),
				StandalonePartMetadata.Create<BinaryDocument>(
					"bin",
					CompilationProperties.CompiledVmImageProperty,
					true
				),
				StandalonePartMetadata.Create<SharkExecutableImageDocument>(
					"exs",
					CompilationProperties.SharkExecutableImageProperty,
					true
				)
			}
		);

		/// <summary>
		/// Gets project standalone parts metadata container.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		static readonly MetadataDefinition m_ProjectStandalonePartsMetadata = MetadataDefinition.Create("project", MetadataProperties.StandaloneParts,
			new StandalonePartMetadata[]
			{
				StandalonePartMetadata.Create<BinaryDocument>(
					"bin",
					CompilationProperties.CompiledVmImageProperty,
					true
				)
			}
		);
	}
}
