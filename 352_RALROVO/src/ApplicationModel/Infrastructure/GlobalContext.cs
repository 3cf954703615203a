using System;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.Events;
using System.Threading;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Global context used for exposing important point of interest inside the application infrastructure.
	/// </summary>
	public static class GlobalContext
	{
		/// <summary>
		/// Composition container that is used by user interface.
		/// </summary>
		private static CompositionContainer m_Container;
		/// <summary>
		/// User interface synchronization context.
		/// </summary>
		private static SynchronizationContext m_UIContext;
		/// <summary>
		/// Main window menu manager.
		/// </summary>
		private static Lazy<MenuManager> m_MainMenu = new Lazy<MenuManager>();
		/// <summary>
		/// Menu managers are built with their parameterless constructors, not taken from the
		/// container.
		/// </summary>
		private static Lazy<MenuManager> m_ContextMenu = new Lazy<MenuManager>();
		private static Lazy<MenuManager> m_RibbonMenu = new Lazy<MenuManager>();
		/// <summary>
		/// GetExportedValue throws when there are zero exports or more than one. The other managers
		/// use FirstOrDefault and get null when there is none.
		/// </summary>
		private static Lazy<LookupManager> m_LookupManager = new Lazy<LookupManager>(() => Container.GetExportedValue<LookupManager>());
		/// <summary>
		/// Each factory reads Container on first access, so Container must be set first. A factory
		/// that throws caches that exception, and every later access fails the same way.
		/// </summary>
		private static Lazy<IRegionManager> m_RegionManager = new Lazy<IRegionManager>(() => Container.GetExportedValues<IRegionManager>().FirstOrDefault());
        private static Lazy<ModuleLoader> m_ModuleLoader = new Lazy<ModuleLoader>(() => Container.GetExportedValues<ModuleLoader>().FirstOrDefault());
        private static Lazy<IEventAggregator> m_EventAggregator = new Lazy<IEventAggregator>(() => Container.GetExportedValues<IEventAggregator>().FirstOrDefault());
		private static Lazy<CommandManager> m_CommandManager = new Lazy<CommandManager>(() => Container.GetExportedValues<CommandManager>().FirstOrDefault());
		private static Lazy<ModeManager> m_ModeManager = new Lazy<ModeManager>(() => Container.GetExportedValues<ModeManager>().FirstOrDefault());
		private static Lazy<TaskManager> m_TaskManager = new Lazy<TaskManager>(() => Container.GetExportedValues<TaskManager>().FirstOrDefault());

		/// <summary>
		/// Gets global composition container that is associated with user interface.
		/// </summary>
		public static CompositionContainer Container
		{ get { return m_Container; } set { if (m_Container != null) throw new InvalidOperationException("global context's container property can be set only once"); else m_Container = value; } }

		/// <summary>
		/// Gets user interface synchronization context that is associated with user interface.
		/// </summary>
		public static SynchronizationContext UIContext
		{ get { return m_UIContext; } set { if (m_UIContext != null) throw new InvalidOperationException("global context's ui synchronization context can be set only once"); else m_UIContext = value; } }

		/// <summary>
		/// Gets main window menu manager.
		/// </summary>
		public static MenuManager MainMenu
		{ get { return m_MainMenu.Value; } }

		/// <summary>
		/// Gets main window context menu manager.
		/// </summary>
		public static MenuManager ContextMenu
		{ get { return m_ContextMenu.Value; } }

		/// <summary>
		/// Gets main window ribbon menu manager.
		/// </summary>
		public static MenuManager RibbonMenu
		{ get { return m_RibbonMenu.Value; } }

		/// <summary>
		/// Gets user interface event aggregator.
		/// </summary>
		public static IEventAggregator EventAggregator
		{ get { return m_EventAggregator.Value; } }

		/// <summary>
		/// Gets global contract-lookup manager.
		/// </summary>
		public static LookupManager LookupManager
		{ get { return m_LookupManager.Value; } }

		/// <summary>
		/// Gets user interface region manager.
		/// </summary>
		public static IRegionManager RegionManager
		{ get { return m_RegionManager.Value; } }

		/// <summary>
		/// Gets global task manager.
		/// </summary>
		public static TaskManager TaskManager 
		{ get { return m_TaskManager.Value; } }

		/// <summary>
		/// Gets global command manager.
		/// </summary>
		public static CommandManager CommandManager
		{ get { return m_CommandManager.Value; } }

		/// <summary>
		/// Gets global mode manager.
		/// </summary>
		public static ModeManager ModeManager
		{ get { return m_ModeManager.Value; } }

		/// <summary>
		/// Gets module loader which is associated to global user interface container.
		/// </summary>
		public static ModuleLoader ModuleLoader
		{ get { return m_ModuleLoader.Value; } }
	}
}
