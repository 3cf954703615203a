/*
 * Discovers plugin library types in a folder's DLLs, creates one instance of each and passes
 * project lifecycle calls to all of them. Loader<T> scans the folder and returns each exported
 * type that derives from or implements T. LibraryClient<T> creates those types as ModuleLibrary<T>
 * instances, calls LibraryLoaded on each and exposes them in discovery order. PluginSet<T> owns a
 * client and forwards change, start, stop, actualization and unload calls to every library in
 * turn. During those calls the shared parameter object's ParentDiag is pointed at each library's
 * own diagnostics entry, looked up by library name, and a failure in one library is recorded
 * without stopping the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace RALROVO.SCADA.Shared.Plugins
{
    /// <summary>
    /// Client for ModuleLibrary loading and storing.
    /// </summary>
    public class LibraryClient<T> : IEnumerable<ModuleLibrary<T>>
    {
        #region -- private data --

        private string m_LibraryPath;

        /// <summary>
        /// Libraries are kept in the order Loader returned their types: files in the order the
        /// directory listing gives them, then the exported types within each file. PluginSet walks
        /// this order for every lifecycle call.
        /// </summary>
        private List<ModuleLibrary<T>> m_Libraries;

        #endregion //-- private data --

        #region -- ctor --

        /// <summary>
        /// Every library is loaded here, at construction. Each found type is created with
        /// libraryCtorParams, so its public constructor must accept exactly those arguments. An
        /// exception from a constructor or from LibraryLoaded leaves this constructor at once, and
        /// later types are never created.
        /// </summary>
        public LibraryClient(IServerEnvironment serverEnvironment, string libraryPath, params object[] libraryCtorParams)
        {
            m_LibraryPath = libraryPath;
            List<PluginAssemblyInfo> pluginInfos = Loader<ModuleLibrary<T>>.LoadImplementingTypes(libraryPath, @"*.dll");
            m_Libraries = new List<ModuleLibrary<T>>();
            foreach (PluginAssemblyInfo pai in pluginInfos)
            {
                ModuleLibrary<T> lib;
                // The cast holds because Loader<ModuleLibrary<T>> only returns classes that derive
                // from ModuleLibrary<T>.
                m_Libraries.Add(lib = (ModuleLibrary<T>)Activator.CreateInstance(pai.ImplementingType, libraryCtorParams));
                // LibraryLoaded runs right after each instance is added and before the next type
                // is created, so a library receives the server environment before any lifecycle
                // call reaches it.
                lib.LibraryLoaded(serverEnvironment);
            }
        }

        #endregion //-- ctor --

        #region -- interface IEnumerable<ModuleLibrary<T>> --

        /// <summary>
        /// Both enumerators hand out the private list directly. Only the constructor adds to it, so
        /// enumeration during lifecycle calls always sees the same set.
        /// </summary>
        IEnumerator<ModuleLibrary<T>> IEnumerable<ModuleLibrary<T>>.GetEnumerator()
        {
            return m_Libraries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Libraries.GetEnumerator();
        }

        #endregion //-- interface IEnumerable<ModuleLibrary<T>> --
    }

    /// <summary>
    /// Loader of implementing types of default assembly.
    /// </summary>
    public static class Loader<T>
    {
        #region -- public methods --

        /// <summary>
        /// Load implementing types.
        /// </summary>
        public static List<PluginAssemblyInfo> LoadImplementingTypes(string path, string searchPattern)
        {
            // The result is never null. It is empty when the folder does not exist, when no file
            // matches searchPattern, or when no exported type qualifies.
            List<PluginAssemblyInfo> pluginAssemblyInfos = new List<PluginAssemblyInfo>();
            // A file that fails to load is traced and skipped; the search goes on with the next
            // file.
            try
            {
                // implementing types in DefaultAssembly
                if (Directory.Exists(path))
                {
                    string[] assemblyNames = Directory.GetFiles(path, searchPattern);
                    // Each matching file is loaded by the full assembly name read from its
                    // metadata, not from its path. Every public exported type in it is then tested
                    // against T.
                    foreach (string file in assemblyNames)
                    {
                        try
                        {
                        // get Assembly from file name
                        Assembly assembly = Assembly.Load(AssemblyName.GetAssemblyName(file).FullName);
                        // every exported type
                        Type[] exportedTypes = assembly.GetExportedTypes();
                        // A class T matches only strict descendants, through InheritsFrom. An
                        // interface T matches types whose interfaces include exactly T. For any
                        // other T, such as a struct, nothing matches. A generic T must match as a
                        // closed type: for T = ModuleLibrary<Foo>, a class deriving from
                        // ModuleLibrary<Bar> is not found.
                        Type checkedType = typeof(T);
                        foreach (Type t in exportedTypes)
                        {
                            bool isImplementingType = false;
                            if (checkedType.IsClass)
                            {
                                isImplementingType = InheritsFrom(checkedType, t);
                            }
                            else if (checkedType.IsInterface)
                            {
                                // With this filter, FindInterfaces returns only the interfaces of
                                // t that equal checkedType. A non-empty array therefore means t
                                // implements T.
                                Type[] findTypes = t.FindInterfaces
                                    (
                                        delegate(Type tp, Object filterCriteria)
                                        { return (tp == checkedType); },
                                        null
                                    );
                                isImplementingType = (findTypes != null && findTypes.Length != 0);
                            }
                            // Each matching type gets its own record, so one file can contribute
                            // several libraries.
                            if (isImplementingType)
                            {
                                PluginAssemblyInfo pai = new PluginAssemblyInfo();
                                pai.ImplementingAssembly = assembly;
                                pai.ImplementingType = t;
                                pluginAssemblyInfos.Add(pai);
                            }
                        }
                        }
                        catch (Exception exc)
                        {
                            ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Plugin assembly loading problem. File:{0}, exc:{1}", file, exc.ToString());
                        }
                    }
                }
            }
            catch
            {
                // pokud nastane chyba behem hledani dostupnych pluginu, tak ji ignorujeme
            }

            return pluginAssemblyInfos;
        }

        #endregion //-- public methods --

        #region -- private methods --

        /// <summary>
        /// Walks t's base-type chain upward and reports whether ancestor appears in it. Because t
        /// itself is never compared, a type does not count as inheriting from itself. Example: for
        /// C : B and B : ModuleLibrary&lt;X&gt;, the loop visits B, then ModuleLibrary&lt;X&gt;,
        /// and returns true. A chain that reaches object without meeting ancestor returns false.
        /// Non-class types return false at once.
        /// </summary>
        private static bool InheritsFrom(Type ancestor, Type t)
        {
            if (!t.IsClass)
                return false;
            Type objectType = typeof(object);
            do
            {
                t = t.BaseType;
                if (t == ancestor)
                    return true;
            }
            while (t != objectType);

            return false;
        }

        #endregion //-- private methods --
    }

    /// <summary>
    /// Short abstraction of IPlugin implementation.
    /// </summary>
    /// <typeparam name="T">Type of description.</typeparam>
    public abstract class ModuleDescription<T>
    {
        private string m_Name;

        /// <summary>
        /// Create new instance of plugin.
        /// </summary>
        /// <param name="creationParameters">Create parameters.</param>
        /// <returns>Instance of plugin.</returns>
        public abstract T CreateInstance(params object[] creationParameters);

        /// <summary>
        /// ctor
        /// </summary>
        public ModuleDescription(string name)
        {
            m_Name = name;
        }

        /// <summary>
        /// Name.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
    }

    /// <summary>
    /// Base abstraction for plugin library implementation
    /// </summary>
    /// <typeparam name="T">Type of implementing plugins</typeparam>
    public abstract class ModuleLibrary<T>
    {
        #region -- protected data --

        /// <summary>
        /// Filled by derived libraries; the base only creates the empty list. Each read of
        /// AvailableModules copies it into a new array, so callers cannot change the list through
        /// that array.
        /// </summary>
        protected List<T> m_ModuleDescriptions;

        #endregion //-- protected data --

        #region -- private data --

        private string m_Name;

        #endregion //-- private data --

        /// <summary>
        /// Name of the library.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// ctor
        /// </summary>
        public ModuleLibrary(string name)
        {
            m_ModuleDescriptions = new List<T>();
            m_Name = name;
        }

        /// <summary>
        /// Returns all available plugins in library.
        /// </summary>
        public T[] AvailableModules => m_ModuleDescriptions.ToArray();

        /// <summary>
        /// Identifies the library in PluginSet's trace lines and system events. The diagnostics
        /// entry is looked up by Name, not by this id.
        /// </summary>
        public abstract Guid LibraryGuid { get; }

        /// <summary>
        /// LibraryClient calls this once, right after construction. Like the other virtual hooks
        /// below, the default does nothing, and the two Wait methods return an already completed
        /// task, so a library overrides only the stages it needs.
        /// </summary>
        public virtual void LibraryLoaded(IServerEnvironment serverEnvironment)
        {
        }

        public virtual void UnloadLibrary()
        {
        }

        public virtual void ProjectChange(Data.ProjectChangeParams changeParams)
        {
        }

        public virtual void ProjectStarting(Data.ProjectStartingParams startingParams)
        {
        }

        public virtual System.Threading.Tasks.Task WaitToCompleteStartingPhase(Data.ProjectStartingParams startingParams)
        {
            return System.Threading.Tasks.Task.FromResult(true);
        }

        public virtual void ProjectStopping(Data.ProjectStoppingParams stoppingParams)
        {
        }

        public virtual System.Threading.Tasks.Task WaitToCompleteStoppingPhaseAsync(Data.ProjectStoppingParams stoppingParams)
        {
            return System.Threading.Tasks.Task.FromResult(true);
        }

        /// <summary>
        /// PluginSet forwards ActualizationCycleBegin and ActualizationCycleEnd here and does not
        /// use the returned flag.
        /// </summary>
        public virtual bool ActualizationCycleBegin(Data.Project project, IServerEnvironment serverEnvironment)
        {
            return true;
        }

        public virtual bool ActualizationCycleEnd(Data.Project project, IServerEnvironment serverEnvironment)
        {
            return true;
        }
    }

    /// <summary>
    /// Information about plugin assembly.
    /// </summary>
    public class PluginAssemblyInfo
    {
        /// <summary>
        /// The assembly the type was found in. LibraryClient reads only ImplementingType.
        /// </summary>
        public Assembly ImplementingAssembly;

        /// <summary>
        /// Implementing type.
        /// </summary>
        public Type ImplementingType;
    }


    /// <summary>
    /// Set of plugin libraries.
    /// </summary>
    public abstract class PluginSet<T>
    {
        #region -- protected data --

        /// <summary>
        /// Set in the constructor and never replaced. Every lifecycle method walks it in discovery
        /// order.
        /// </summary>
        protected LibraryClient<T> m_Plugins;

        #endregion //-- protected data --

        #region -- ctor --

        /// <summary>
        /// No constructor arguments are passed on, so each library type needs a public
        /// parameterless constructor.
        /// </summary>
        public PluginSet(IServerEnvironment serverEnvironment, string pluginsPath)
        {
            try
            {
                // If loading fails, the failure is traced and rethrown, so no set is built
                // without its plugins.
                m_Plugins = new LibraryClient<T>(serverEnvironment, pluginsPath);
            }
            catch (Exception exc)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Library loading problem. PluginsPath:{0}, exc:{1}", pluginsPath, exc.ToString());
                throw;
            }
        }

        #endregion //-- ctor --

        /// <summary>
        /// List of all available libraries.
        /// </summary>
        public List<ModuleLibrary<T>> AvailableLibraries
        {
            // Builds a new list on every read, so callers may change it without affecting the set.
            // The library objects themselves are shared.
            get
            {
                List<ModuleLibrary<T>> ret = new List<ModuleLibrary<T>>();
                foreach (ModuleLibrary<T> item in m_Plugins)
                {
                    ret.Add(item);
                }
                return ret;
            }
        }

        /// <summary>
        /// Each library gets the change with ParentDiag pointed at its own DiagPlugin, found by
        /// library Name in the collection that ParentDiag held on entry. That collection is
        /// captured before the loop because the loop overwrites ParentDiag and never restores it.
        /// After the call, changeParams.ParentDiag therefore refers to the last library's entry. A
        /// throwing library is reported only as a project system event, with no trace line, and the
        /// next library still runs.
        /// </summary>
        public void ProjectChange(Data.ProjectChangeParams changeParams)
        {
            Diagnostics.DiagPlugins pluginsDiag = (Diagnostics.DiagPlugins)changeParams.ParentDiag;
            foreach (ModuleLibrary<T> library in m_Plugins)
            {
                Diagnostics.DiagPlugin libDiag = pluginsDiag[library.Name];
                try
                {
                    changeParams.ParentDiag = libDiag;
                    library.ProjectChange(changeParams);
                }
                catch (Exception exc)
                {
                    changeParams.ServerEnvironment.EventSystemRegister.AddNewEvent(changeParams.Project.Id, () => Events.EventRecord.NewSystem("SYSTEM_ERR", "Project change problem. ChangeType:\"{0}\", lib:\"{1}\", exc:\"{2}\"", changeParams.ChangeType, library.LibraryGuid, exc.ToString()));
                }
            }
        }

        /// <summary>
        /// All libraries.
        /// </summary>
        public void ProjectStarting(Data.ProjectStartingParams startingParams)
        {
            // Only libraries whose diagnostics report IsStarting are called; the rest are skipped
            // for this phase. The stopwatch wraps just the library call, and Stopwatch_Stop is
            // skipped when that call throws. A failure sets StartFailed with the exception, writes
            // a trace line and raises a project system event, then the loop moves on. ParentDiag
            // is overwritten per library here as in ProjectChange.
            Diagnostics.DiagPlugins pluginsDiag = (Diagnostics.DiagPlugins)startingParams.ParentDiag;
            foreach (ModuleLibrary<T> library in m_Plugins)
            {
                Diagnostics.DiagPlugin libDiag = pluginsDiag[library.Name];
                if (libDiag.IsStarting())
                {
                    try
                    {
                        startingParams.ParentDiag = libDiag;
                        libDiag.Stopwatch_Start();
                        library.ProjectStarting(startingParams);
                        libDiag.Stopwatch_Stop();
                    }
                    catch (Exception exc)
                    {
                        libDiag.SetStatus(Diagnostics.DiagStatus.StartFailed, exc);
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Project start problem. Project:{0}[{1}], phase:{2}, lib:{3}, exc:{4}", startingParams.Project.Id, startingParams.Project.Name, startingParams.Phase, library.LibraryGuid, exc.ToString());
                        startingParams.ServerEnvironment.EventSystemRegister.AddNewEvent(startingParams.Project.Id, () => Events.EventRecord.NewSystem("SYSTEM_ERR", "Project start problem. Phase:\"{0}\", Library Id:\"{1}\", Library Name:\"{2}\"", startingParams.Phase, library.LibraryGuid, library.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Awaits the libraries one after another, not concurrently, so the total wait is the sum
        /// of each library's wait. After a library completes, its diagnostics phase follows the
        /// project phase: BeforeDataPointsInitialization gives Prepared, DataPointsInitialized
        /// gives Inited, DataPointsStarted gives Started and EvaluationStarted gives Eval.
        /// EvaluationStarted is also the only phase that sets the status to Started.
        /// </summary>
        public async System.Threading.Tasks.Task WaitToCompleteStartingPhase(Data.ProjectStartingParams startingParams)
        {
            Diagnostics.DiagPlugins pluginsDiag = (Diagnostics.DiagPlugins)startingParams.ParentDiag;
            foreach (ModuleLibrary<T> library in m_Plugins)
            {
                Diagnostics.DiagPlugin libDiag = pluginsDiag[library.Name];
                if (libDiag.IsStarting())
                {
                    try
                    {
                        startingParams.ParentDiag = libDiag;
                        libDiag.Stopwatch_Start();
                        await library.WaitToCompleteStartingPhase(startingParams);
                        switch (startingParams.Phase)
                        {
                            case Data.ProjectStartingPhase.BeforeDataPointsInitialization:
                                libDiag.Phase = Diagnostics.DiagPluginPhase.Prepared;
                                break;
                            case Data.ProjectStartingPhase.DataPointsInitialized:
                                libDiag.Phase = Diagnostics.DiagPluginPhase.Inited;
                                break;
                            case Data.ProjectStartingPhase.DataPointsStarted:
                                libDiag.Phase = Diagnostics.DiagPluginPhase.Started;
                                break;
                            case Data.ProjectStartingPhase.EvaluationStarted:
                                libDiag.Phase = Diagnostics.DiagPluginPhase.Eval;
                                break;
                            default:
                                // An unlisted phase throws inside the try. It therefore ends as a
                                // StartFailed status and an error event for that library, and does
                                // not leave the method.
                                throw new Exception("Unknown starting project phase: " + startingParams.Phase.ToString());
                        }
                        if (startingParams.Phase == Data.ProjectStartingPhase.EvaluationStarted)
                        {
                            libDiag.SetStatus(Diagnostics.DiagStatus.Started);
                        }
                    }
                    catch (Exception exc)
                    {
                        libDiag.SetStatus(Diagnostics.DiagStatus.StartFailed, exc);
                        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Project start, phase completion problem. Project:{0}[{1}], phase:{2}, lib:{3}, exc:{4}", startingParams.Project.Id, startingParams.Project.Name, startingParams.Phase, library.LibraryGuid, exc.ToString());
                        startingParams.ServerEnvironment.EventSystemRegister.AddNewEvent(startingParams.Project.Id, () => Events.EventRecord.NewSystem("SYSTEM_ERR", "Project start, phase completion problem. Phase:\"{0}\", Library Id:\"{1}\", Library Name:\"{2}\"", startingParams.Phase, library.LibraryGuid, library.Name));
                    }
                }
            }
        }

        /// <summary>
        /// All libraries.
        /// </summary>
        public void ProjectStopping(Data.ProjectStoppingParams stoppingParams)
        {
            // Unlike the starting path, every library is called whatever its diagnostics status. A
            // failure sets StopFailed, traces and raises a system event, and the loop continues.
            Diagnostics.DiagPlugins pluginsDiag = (Diagnostics.DiagPlugins)stoppingParams.ParentDiag;
            foreach (ModuleLibrary<T> library in m_Plugins)
            {
                Diagnostics.DiagPlugin libDiag = pluginsDiag[library.Name];
                try
                {
                    stoppingParams.ParentDiag = libDiag;
                    libDiag.Stopwatch_Start();
                    library.ProjectStopping(stoppingParams);
                    libDiag.Stopwatch_Stop();
                }
                catch (Exception exc)
                {
                    libDiag.SetStatus(Diagnostics.DiagStatus.StopFailed, exc);
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Project stop problem. Project:{0}[{1}], phase:{2}, lib:{3}, exc:{4}", stoppingParams.Project.Id, stoppingParams.Project.Name, stoppingParams.Phase, library.LibraryGuid, exc.ToString());
                    stoppingParams.ServerEnvironment.EventSystemRegister.AddNewEvent(stoppingParams.Project.Id, () => Events.EventRecord.NewSystem("SYSTEM_ERR", "Project stop problem. Phase:\"{0}\", Library Id:\"{1}\", Library Name:\"{2}\"", stoppingParams.Phase, library.LibraryGuid, library.Name));
                }
            }
        }

        public async System.Threading.Tasks.Task WaitToCompleteStoppingPhase(Data.ProjectStoppingParams stoppingParams)
        {
            Diagnostics.DiagPlugins pluginsDiag = (Diagnostics.DiagPlugins)stoppingParams.ParentDiag;
            foreach (ModuleLibrary<T> library in m_Plugins)
            {
                Diagnostics.DiagPlugin libDiag = pluginsDiag[library.Name];
                // IsStopping is read before the library runs, so the later checks use the status
                // as it was on entry, even if the library changes it.
                bool isStopping = libDiag.IsStopping();
                try
                {
                    stoppingParams.ParentDiag = libDiag;
                    if (isStopping)
                        libDiag.Stopwatch_Start();
                    await library.WaitToCompleteStoppingPhaseAsync(stoppingParams);
                    // The phase is also tracked for a library whose entry is failed.
                    // BeforeStoppingEvaluation gives Eval, EvaluationStopped gives Started and
                    // DataPointsFinished gives None. Only a library that was stopping gets the
                    // Stopped status, at DataPointsFinished. Example: a failed library at
                    // EvaluationStopped moves to phase Started, and its status is not changed
                    // here.
                    if (isStopping || libDiag.IsFailed())
                    {
                        switch (stoppingParams.Phase)
                        {
                            case Data.ProjectStoppingPhase.BeforeStoppingEvaluation:
                                libDiag.Phase = Diagnostics.DiagPluginPhase.Eval;
                                break;
                            case Data.ProjectStoppingPhase.EvaluationStopped:
                                libDiag.Phase = Diagnostics.DiagPluginPhase.Started;
                                break;
                            case Data.ProjectStoppingPhase.DataPointsFinished:
                                libDiag.Phase = Diagnostics.DiagPluginPhase.None;
                                break;
                            default:
                                throw new Exception("Unknown stopping project phase: " + stoppingParams.ToString());
                        }
                        if (isStopping && stoppingParams.Phase == Data.ProjectStoppingPhase.DataPointsFinished)
                        {
                            libDiag.SetStatus(Diagnostics.DiagStatus.Stopped);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // On failure, a library that was not stopping keeps its status, but the error
                    // is still traced and raised as an event.
                    if (isStopping)
                        libDiag.SetStatus(Diagnostics.DiagStatus.StopFailed, exc);
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Project stop, phase completion problem. Project:{0}[{1}], phase:{2}, lib:{3}, exc:{4}", stoppingParams.Project.Id, stoppingParams.Project.Name, stoppingParams.Phase, library.LibraryGuid, exc.ToString());
                    stoppingParams.ServerEnvironment.EventSystemRegister.AddNewEvent(stoppingParams.Project.Id, () => Events.EventRecord.NewSystem("SYSTEM_ERR", "Project stop, phase completion problem. Phase:\"{0}\", Library Id:\"{1}\", Library Name:\"{2}\"", stoppingParams.Phase, library.LibraryGuid, library.Name));
                }
            }
        }

        /// <summary>
        /// All libraries.
        /// </summary>
        public void ActualizationCycleBegin(Data.Project project, IServerEnvironment serverEnvironment)
        {
            // Each library runs inside its own try, so an exception is traced by project name and
            // the rest still take part in the cycle. The flag each library returns is not used.
            foreach (ModuleLibrary<T> library in m_Plugins)
            {
                try
                {
                    library.ActualizationCycleBegin(project, serverEnvironment);
                }
                catch (Exception exc)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Project {0} actualization cycle begin exception: {1}", project.Name, exc);
                }
            }
        }

        /// <summary>
        /// All libraries.
        /// </summary>
        public void ActualizationCycleEnd(Data.Project project, IServerEnvironment serverEnvironment)
        {
            // Same pattern as ActualizationCycleBegin, for the end of the cycle.
            foreach (ModuleLibrary<T> library in m_Plugins)
            {
                try
                {
                    library.ActualizationCycleEnd(project, serverEnvironment);
                }
                catch (Exception exc)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Project {0} actualization cycle end exception: {1}", project.Name, exc);
                }
            }
        }

        /// <summary>
        /// Calls UnloadLibrary on every library, tracing any exception by library id and continuing
        /// with the next. The libraries stay in the client afterwards.
        /// </summary>
        public void UnloadPlugins()
        {
            foreach (ModuleLibrary<T> library in m_Plugins)
            {
                try
                {
                    library.UnloadLibrary();
                }
                catch (Exception exc)
                {
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Unload library problem. Library: {0} exc: {1}", library.LibraryGuid, exc.ToString());
                }
            }
        }
    }
}
