using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Collections.Generic;
using System.Linq;
using ds = RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitions;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	/// <summary>
	/// Aggregates the properties related to the compilation and memory layout management.
	/// </summary>
	public static class CompilationProperties
	{
		#region ModuleReferencesProperty
		/// <summary>
		/// THE document types (codeunits or projects) may list modules (libraries) previously included in the project.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.PROJECT)]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly PropertyDefinitionBase<ModuleReference[]> ModuleReferencesProperty =
		new SimplePropertyDefinition<ModuleReference[]>(nameof(CompilationProperties) + ".references",
					   new ModuleReference[0], flags: PropertyFlags.TransactedAccessMask | PropertyFlags.IsSerializable);

		/// <summary>
		/// Libraries take this property from their Dependencies list instead of a stored value, so
		/// setting it on a library item has no lasting effect; the array is rebuilt on every read.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Library))]
		private static readonly PropertyDefinitionBase m_ModuleReferencesProperty =
		PropertyDefinitions.OverrideGet(ModuleReferencesProperty, (x) => ((Library)x).Dependencies.ToArray());
		#endregion

		#region ModuleNameProperty

		/// <summary>
		/// A type that can aggregate modules, like a <see cref="ProjectItem"/> or a <see cref="ControllerItem"/>
		/// usually has a <see cref="ModuleNameProperty"/>.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.PROJECT)]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly GetPropertyDefinition<string> ModuleNameProperty =
		new GetPropertyDefinition<string>(nameof(CompilationProperties) + ".ModuleName",
									 ((x) => ItemProperties.NameProperty.Get(x)),
									 PropertyFlags.TransactedAccessMask | PropertyFlags.IsSerializable);

		/// <summary>
		/// A library reports its own ModuleName rather than its item name, which is what the
		/// default getter for projects and controllers returns.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Library))]
		private static readonly PropertyDefinitionBase<string> m_ModuleNameProperty =
		PropertyDefinitions.Override(CompilationProperties.ModuleNameProperty, ((x) => ((Library)x).ModuleName));


		/// <summary>
		/// A codeunit has no module name of its own and borrows the one of its nearest enclosing
		/// project; GetSafe is used so a codeunit outside any project yields the default instead of
		/// failing.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.CODEUNIT)]
		private static readonly PropertyDefinitionBase<string> m_ModuleNameProperty2 =
		PropertyDefinitions.Override(CompilationProperties.ModuleNameProperty, ((x) =>
							 ((Item)x).ParentsFirstOrDefault(FragmentDefinitions.PROJECT).GetSafe(ModuleNameProperty)));

		#endregion

		#region CompilationDirectoryProperty
		/// <summary>
		/// A type that can aggregate modules, like a <see cref="ProjectItem"/> or a <see cref="ControllerItem"/>
		/// can specify a directory where the build results should be stored.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.PROJECT)]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly GetPropertyDefinition<System.IO.DirectoryInfo> CompilationDirectoryProperty =
		new GetPropertyDefinition<System.IO.DirectoryInfo>(nameof(CompilationProperties) + ".CompilationDirectory",
									 ((x) =>
									 {
										 // The build folder follows the nearest definition stream
										 // directory, so moving the project file moves the output
										 // with it.
										 String parentDirectory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(x);
										 // An item with no stream directory, for example one never
										 // saved, has no build folder and gets null; callers must
										 // check for it. For a directory "C:\p" the result is
										 // "C:\p\bin".
										 return parentDirectory != null ? new System.IO.DirectoryInfo(System.IO.Path.Combine(parentDirectory, "bin")) : null;
									 }),
									 PropertyFlags.TransactedAccessMask | PropertyFlags.IsSerializable);
		#endregion

		#region CompilationResultProperty
		/// <summary>
		/// Stores the result of the latest compilation run.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.PROJECT)]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly SimplePropertyDefinition<CompilationResults>
		CompilationResultProperty =
		new SimplePropertyDefinition<CompilationResults>(nameof(CompilationProperties) + ".CompilationResult",
									 null, flags: PropertyFlags.TransactedAccessMask);
		#endregion


		#region TypeManagerProperty
		/// <summary>
		/// Compilation unit types (<see cref="FragmentDefinitions.CODEUNIT"/>), which include
		/// the <see cref="OrganizationUnitItem"/>, have a <see cref="TypeManagerProperty"/> property.
		/// </summary>
#pragma warning disable CA1062 // Validate arguments of public methods
#pragma warning disable CA1062 // Validate arguments of public methods
		[ItemDefinition]
		[Definition(FragmentDefinitions.PROJECT)]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly SimplePropertyDefinition<TypeManagerView> TypeManagerProperty =
		new SimplePropertyDefinition<TypeManagerView>(nameof(CompilationProperties) + ".TypeManagerProperty",
											   null, target => new TypeManagerView((Item)target),
											   flags: PropertyFlags.TransactedAccessMask);
#pragma warning restore CA1062 // Validate arguments of public methods
#pragma warning restore CA1062 // Validate arguments of public methods

		/// <summary>
		/// Codeunits share the type manager of their enclosing project instead of creating their
		/// own view, so all units of one project resolve types against the same instance.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.CODEUNIT)]
		private static readonly PropertyDefinitionBase<TypeManagerView> m_TypeManagerProperty =
		PropertyDefinitions.OverrideGet(CompilationProperties.TypeManagerProperty,
								  (target) => ((Item)target).ParentsFirstOrDefault(FragmentDefinitions.PROJECT).GetSafe(CompilationProperties.TypeManagerProperty));

		/// <summary>
		/// Libraries always report no type manager; the null producer keeps a view from being built
		/// for them.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Library))]
		private static readonly PropertyDefinitionBase m_TypeManagerProperty2 =
			PropertyDefinitions.Override<TypeManagerView>(CompilationProperties.TypeManagerProperty, null, (target => null));
		#endregion

		#region ModuleProperty

		/// <summary>
		/// Projects and controllers expose the compiled library modules they use in the <see cref="ModuleProperty"/> property.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.PROJECT)]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly SimplePropertyDefinition<IEnumerable<RALROVO.SharkPLC.Compiler.STLib.Library>> ModuleProperty =
		new SimplePropertyDefinition<IEnumerable<RALROVO.SharkPLC.Compiler.STLib.Library>>(nameof(CompilationProperties) + ".Module",
		   new RALROVO.SharkPLC.Compiler.STLib.Library[0], flags: PropertyFlags.TransactedAccessMask);

		/// <summary>
		/// Libraries store the codeunits they contain locally in the <see cref="ModuleProperty"/>
		/// property, which overrides the default property implementation.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Library))]
		private static readonly PropertyDefinitionBase m_ModuleProperty =
		   PropertyDefinitions.OverrideGet(CompilationProperties.ModuleProperty,
									 (x) => ((Library)x).ModuleParts);
		#endregion

		#region ContainsErrorsProperty
		/// <summary>
		/// Identifies whether the last compilation contained errors. Note the compilation result also contains the compiler
		/// infrastructure errors which might not be linked the item which causes the error (e.g. exceptions thrown by the compile itself).
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.PROJECT)]
		[Definition(FragmentDefinitions.CONTROLLER)]
		[Definition(FragmentDefinitions.CODEUNIT)]
		public static readonly SimplePropertyDefinition<bool> ContainsErrorsProperty =
		new SimplePropertyDefinition<bool>(nameof(CompilationProperties) + ".ContainsErrors", false,
									  flags: PropertyFlags.TransactedAccessMask);
		#endregion

		#region CompilationUnitProperty
		/// <summary>
		/// Codeunits are parsed into a compilation unit object, whose properties are queried throughout the IDE.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.CODEUNIT)]
		public static readonly SimplePropertyDefinition<CompilationUnit> CompilationUnitProperty =
		new SimplePropertyDefinition<CompilationUnit>(nameof(CompilationProperties) + "." + nameof(CompilationUnit),
										   null, flags: PropertyFlags.TransactedAccessMask);
		#endregion

		#region CompiledVmImageProperty
		/// <summary>
		/// Exposes the contents of the code generation results.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.PROJECT)]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly SimplePropertyDefinition<RALROVO.ApplicationModel.Infrastructure.HelperStructures.BinaryDocument>
		CompiledVmImageProperty = new SimplePropertyDefinition<RALROVO.ApplicationModel.Infrastructure.HelperStructures.BinaryDocument>
		   (nameof(CompilationProperties) + ".CompiledVmImage", initializer: (x) =>
			 RALROVO.ApplicationModel.Infrastructure.HelperStructures.BinaryDocument.CreateEmpty(),
			 flags: PropertyFlags.TransactedAccessMask);
		#endregion

		#region SharkExecutableImageProperty
		/// <summary>
		/// Provides access to the executable image document of a controller.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly SimplePropertyDefinition<SharkExecutableImageDocument>
		SharkExecutableImageProperty =
		new SimplePropertyDefinition<SharkExecutableImageDocument>(nameof(CompilationProperties) + ".SharkExecutableImage",
											initializer: x => SharkExecutableImageDocument.Create(null)
									   ,
									   flags: PropertyFlags.TransactedAccessMask);
		#endregion

		#region PersistentVariableIdMapProperty
		/// <summary>
		/// Provides access to the variable <-> VM. id mapping collection which must be kept persistent across compile time - only used
		/// if the online change with memory retain is enabled.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly PropertyDefinitionBase<IdMap> PersistentVariableIdMapProperty =
		new SimplePropertyDefinition<IdMap>(nameof(CompilationProperties) + ".PersistentVariableIdMap",
								 initializer: x => new IdMap(),
								 flags: PropertyFlags.TransactedAccessMask | PropertyFlags.ChangeMarkerMask);
		#endregion

		#region VolatileCommUidFixtureProperty
		/// <summary>
		/// Provides a mechanism for clients to pass in a pre-computed UID map which will be used when compiling, this means
		/// that for project compiles the IdMap compiler element will use the UID from the map instead of reassigning new UIDs.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly PropertyDefinitionBase<IdFixture> VolatileCommUidFixtureProperty =
		new SimplePropertyDefinition<IdFixture>(nameof(CompilationProperties) + "." + nameof(VolatileCommUidFixtureProperty),
									initializer: x => null,
									flags: PropertyFlags.TransactedAccessMask);
		#endregion

		#region PersistentMemoryLayoutProperty
		/// <summary>
		/// Provides access to the variable <-> memory producer associations - only used
		/// if the online change with memory retain is enabled.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly PropertyDefinitionBase<MemoryLayout> PersistentMemoryLayoutProperty =
		new SimplePropertyDefinition<MemoryLayout>(nameof(CompilationProperties) + "." + nameof(MemoryLayout),
										initializer: x => new MemoryLayout(),
										flags: PropertyFlags.TransactedAccessMask | PropertyFlags.ChangeMarkerMask);
		#endregion

		#region RetainPersistenceFlags
		/// <summary>
		/// Retain persistence flags live on deploy items, not on controllers, and the change marker
		/// flag makes edits to them count as document changes.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.DEPLOY)]
		public static readonly PropertyDefinitionBase<RetainPersistenceFlags> RetainPersistenceFlags =
		   new SimplePropertyDefinition<RetainPersistenceFlags>(nameof(CompilationProperties) + ".RetainPersistanceFlags",
																	  initializer: x => new RetainPersistenceFlags(),
																	  flags: PropertyFlags.TransactedAccessMask | PropertyFlags.ChangeMarkerMask);
		#endregion

		#region MemoryLayoutChangeCauseColdRestart
		/// <summary>
		/// Provides information whether the current compilation caused a cold restart inside a persistent image area. The information shall cause
		/// deployment services to ask the user to invalidate persistent copies.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly PropertyDefinitionBase<RetainPersistanceAction> MemoryLayoutChangeCauseColdRestart =
		   new AggregablePropertyDefinition<RetainPersistanceAction>(nameof(CompilationProperties) + ".MemoryLayoutChangeCausedColdRestartEnum",
																	  RetainPersistanceAction.Unknown,
																	  flags: PropertyFlags.TransactedAccessMask | PropertyFlags.IsSerializable);
		#endregion

		/// <summary>
		/// Stores the map object which retains section and section map entry information across online changes.
		/// </summary>
		#region Section Map
		[ItemDefinition]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly PropertyDefinitionBase<Dictionary<SectionMapKey, ProgramPartSection>> SectionMapProperty =
																						  new SimplePropertyDefinition<Dictionary<SectionMapKey, ProgramPartSection>>(nameof(CompilationProperties) + ".SectionMap",
																						  initializer: x => new Dictionary<SectionMapKey, ProgramPartSection>(),
																						  flags: PropertyFlags.TransactedAccessMask);
		#endregion

		#region ParsedVmImageProperty
		/// <summary>
		/// Parsed image starts as null, so readers must cope with a project or controller that has
		/// not been compiled yet.
		/// </summary>
		[ItemDefinition]
		[Definition(FragmentDefinitions.PROJECT)]
		[Definition(FragmentDefinitions.CONTROLLER)]
		public static readonly PropertyDefinitionBase<Image> ParsedVmImageProperty =
		   new SimplePropertyDefinition<Image>(nameof(CompilationProperties) + ".ParsedVmImage", initializer: x => null,
		   flags: PropertyFlags.TransactedAccessMask);
		#endregion
	}

	/// <summary>
	/// Hides compile bookkeeping properties from the property grid; the values stay readable in
	/// code.
	/// </summary>
	internal static class CompilationPropertiesMetadata
	{
		/// <summary>
		/// The build folder is derived from the file location, so offering it in the grid would
		/// suggest it can be edited there.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_CompilationDirectoryPropertyMetadata =
		MetadataDefinition.Create(CompilationProperties.CompilationDirectoryProperty,
			MetadataProperties.HideInPropertyGrid, true);

		/// <summary>
		/// References are hidden from the grid and kept only in code and in storage.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ModuleReferencesPropertyMetadata =
		MetadataDefinition.Create(CompilationProperties.ModuleReferencesProperty,
			MetadataProperties.HideInPropertyGrid, true);

		/// <summary>
		/// The cold restart cause is hidden from the grid; only code reads it.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_MemoryLayoutChangeCauseColdRestartMetadata =
		   MetadataDefinition.Create(CompilationProperties.MemoryLayoutChangeCauseColdRestart,
			MetadataProperties.HideInPropertyGrid, true);


		/// <summary>
		/// Module name is derived from other properties, so it is hidden from the grid as well.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_ModuleNamePropertyMetadata =
		   MetadataDefinition.Create(CompilationProperties.ModuleNameProperty,
			MetadataProperties.HideInPropertyGrid, true);

	}
}
