using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using PropertyDefinitions = RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static partial class ControllerProperties
    {
        /// <summary>
        /// (written from its caller, 340's hardware-resources check): when set, a controller whose
        /// allocated points exceed the platform's total gets a warning instead of a failed deploy. Off by default.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        public static readonly PropertyDefinitionBase<bool> IgnorePoints
            = PropertyDefinitions.DefineSimple<bool>("Controller.IgnorePoints", false);
    }
}
