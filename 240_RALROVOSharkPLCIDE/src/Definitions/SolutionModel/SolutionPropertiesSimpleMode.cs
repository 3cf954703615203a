/*
 * Defines the solution property that records whether the solution is in simple mode.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Persistence;

    using static RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitions;

    /// <summary>
    /// The flag is stored under the key "Solution.SimpleModel.IsInSimpleMode", defaults to false,
    /// and is flagged as persistent and internal-category.
    /// </summary>
    public static class SolutionPropertiesSimpleMode
    {
        /// <summary>
        /// Property telling whether the solution is in simple mode.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        public static readonly PropertyDefinitionBase<bool> IsInSimpleMode = DefineSimple<bool>("Solution.SimpleModel.IsInSimpleMode", false, flags:
          PropertyFlags.PersistentProperty | PropertyFlags.CategoryInternal | PropertyFlags.Empty);
    }
}
