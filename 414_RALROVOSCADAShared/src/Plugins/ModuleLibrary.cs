using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.License;

namespace RALROVO.SCADA.Shared.Plugins
{
    /// <summary>
    /// Module library abstract class, part of default library handling module description services. 
    /// In case of extension for SCADA please use this class.
    /// </summary>
    public abstract class ModuleLibrary<T>
    {
        /// <summary>
        /// Internal storage for module description service objects.
        /// </summary>
        protected List<T> m_ModuleDescriptions;

        /// <summary>
        /// Protected licence object for validating module use.
        /// </summary>
        protected static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

        /// <summary>
        /// When derived class returns the Guid.
        /// </summary>
        public abstract Guid LibraryGuid { get; }

        /// <summary>
        /// Set by the constructor and writable afterwards, so it may differ from the value passed
        /// in.
        /// </summary>
        private string m_Name;

        /// <summary>
        /// Library name.
        /// </summary>
        public string Name { get => m_Name; set => m_Name = value; }

        /// <summary>
        /// Ctor of ModuleLibrary.
        /// </summary>
        public ModuleLibrary(string name)
        {
            // Derived classes fill this list; it starts empty, so AvailableModules returns an
            // empty array until they add entries.
            m_ModuleDescriptions = new List<T>();
            m_Name = name;
        }

        /// <summary>
        /// Get all available modules.
        /// </summary>
        public T[] AvailableModules { get => m_ModuleDescriptions.ToArray(); }

        /// <summary>
        /// Method LibraryLoaded, called when the library is loaded.
        /// </summary>
        /// <param name="serverEnvironment"></param>
        public virtual void LibraryLoaded(IServerEnvironment serverEnvironment)
        {
            // can be overriden
        }

        /// <summary>
        /// Method UnloadLibrary, called when the library is being unloaded.
        /// </summary>
        public virtual void UnloadLibrary()
        {
            // can be overriden
        }

        /// <summary>
        /// Method ProjectChange, called on changes in project triggered by the user.
        /// </summary>
        /// <param name="changeParams"></param>
        public virtual void ProjectChange(ProjectChangeParams changeParams)
        {
            // can be overriden
        }


        /// <summary>
        /// Method ProjectStarting, called when the project is starting.
        /// </summary>
        /// <param name="startingParams"></param>
        public virtual void ProjectStarting(ProjectStartingParams startingParams)
        {
            // can be overriden
        }

        /// <summary>
        /// Method WaitToCompleteStartingPhase.
        /// </summary>
        /// <param name="startingParams"></param>
        public virtual Task WaitToCompleteStartingPhase(ProjectStartingParams startingParams)
        {
            // The default phase completes at once, so a caller awaiting it does not block unless
            // an override does.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Method ProjectStopping, called when the project is stopping.
        /// </summary>
        /// <param name="stoppingParams"></param>
        public virtual void ProjectStopping(ProjectStoppingParams stoppingParams)
        {
            // can be overriden
        }

        /// <summary>
        /// Method WaitToCompleteStoppingPhaseAsync.
        /// </summary>
        /// <param name="stoppingParams"></param>
        public virtual Task WaitToCompleteStoppingPhaseAsync(ProjectStoppingParams stoppingParams)
        {
            // The default completes immediately; overrides can delay stopping until their own work
            // is done.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Check whether the module can begin its actualization (next computation cycle).
        /// </summary>
        /// <param name="project"></param>
        /// <param name="serverEnvironment"></param>
        public virtual bool ActualizationCycleBegin(Project project, IServerEnvironment serverEnvironment)
        {
            // The default always allows the cycle to start; an override returning false signals
            // that this module is not ready.
            return true;
        }

        /// <summary>
        /// Check if the module has finished its actualization (calculation cycle).
        /// </summary>
        /// <param name="project"></param>
        /// <param name="serverEnvironment"></param>
        public virtual bool ActualizationCycleEnd(Project project, IServerEnvironment serverEnvironment)
        {
            // The default always reports the cycle as finished.
            return true;
        }
    }
}
