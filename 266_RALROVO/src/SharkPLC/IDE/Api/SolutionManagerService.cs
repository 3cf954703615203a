using System;

namespace RALROVO.SharkPLC.IDE.Api
{
    public abstract class SolutionManagerService
    {
        /// <summary>
        /// Set once in the constructor and never null after construction.
        /// </summary>
        protected SolutionManager m_ParentManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionManagerService"/> class.
        /// </summary>
        /// <param name="parentManager">The parent manager.</param>
        internal SolutionManagerService(SolutionManager parentManager)
        {
            // Fails at construction so that derived services never hold a null manager.
            if (parentManager == null)
            {
                throw new ArgumentNullException("parentManager");
            }

            m_ParentManager = parentManager;
        }
    }
}
