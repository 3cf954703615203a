using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Shared holder of the project types the modules export under "ProjectTypeDescription" (type id
    /// and file extension), by which a project file given to open finds its item type. Written
    /// from its callers (419's solution start, 340) in the style of the editors'
    /// imports holders.
    /// </summary>
    public sealed class SolutionImports
    {
        private static readonly SolutionImports m_Current = new SolutionImports();

        public static SolutionImports Current
        { get { return m_Current; } }

        [ImportMany("ProjectTypeDescription")]
        public ProjectTypeDescription[] ProjectTypeDescriptions;

        private SolutionImports()
        {
            GlobalContext.Container.ComposeParts(this);
        }
    }
}
