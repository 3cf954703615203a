/*
 * Registers the schemas module description with the plugin host and clears that module's
 * per-project cache whenever project or module data change. It clears the cache once more while
 * the project stops, reporting the result on a "Cache" diagnostic sub-plugin.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;

namespace RALROVO.SCADA.Modules.Schemas
{
	public class SchemasLibrary : ModuleLibrary<SystemModuleDescription>
	{
		internal static readonly Guid m_LibraryGuid = new Guid("345CA056-31B2-43E3-915C-74269AA1CA83");

		/// <summary>The version-check item types of a schema page (its serialization id) and of a schema image.</summary>
		internal const string m_SchemaGuid = "590AFEEE-5ACD-403A-AB93-C8BD63699EB0";
		internal const string m_SchemaImageGuid = "5B7C1E93-2F64-4D0A-8E51-0C6A9D3F2B47";

		public SchemasLibrary() : base("Schemas library")
		{
			m_ModuleDescriptions.Add(new SchemasModuleDescription());
		}

		public override Guid LibraryGuid => m_LibraryGuid;

		public override void ProjectChange(ProjectChangeParams changeParams)
		{
			// Other change types leave the cached data in place.
			if (changeParams.ChangeType == ProjectChangeType.ChangeProjectData || changeParams.ChangeType == ProjectChangeType.ChangeModuleData)
				SchemasModule.InvalidateCache(changeParams.Project.Id);
		}

		public override void ProjectStopping(ProjectStoppingParams stoppingParams)
		{
			// Only the phase before modules stop does any work; every other phase returns at once.
			if (stoppingParams.Phase != ProjectStoppingPhase.BeforeModuleStopping)
				return;

			DiagPlugin pd = (DiagPlugin) stoppingParams.ParentDiag;
			if (pd.IsStopping())
			{
				DiagPlugin cachePlugin = pd.SubPlugins["Cache"];
				try
				{
					// The cache sub-plugin becomes the parent diagnostic before invalidation and
					// stays so afterwards.
					stoppingParams.ParentDiag = cachePlugin;
					SchemasModule.InvalidateCache(stoppingParams.Project.Id);
					cachePlugin.SetStatus(DiagStatus.Terminated);
				}
				catch (Exception ex)
				{
					// The exception is recorded rather than rethrown, so stopping goes on.
					cachePlugin.SetStatus(DiagStatus.Failure, ex);
				}
			}
		}
	}
}
