/*
 * Holds the settings for automatic variable generation: whether it is enabled, which project
 * receives the variables, and the retain and attribute options.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    /// <summary>
    /// Settings for the automatic variable generation.
    /// </summary>
    public class SetAutogenInfo
    {
        public bool AutogenEnabled { get; set; }
        public ItemReference TargetProject { get; set; }
        public bool Retain { get; set; }
        public bool IncludeAttributes { get; set; }
    }
}
