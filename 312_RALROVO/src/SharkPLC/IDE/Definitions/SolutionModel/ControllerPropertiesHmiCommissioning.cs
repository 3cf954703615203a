using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Carries the HMI commissioning session on controller items; it is selectable but defaults to
    /// null and declares no serialization flag.
    /// </summary>
    public class ControllerPropertiesHmiCommissioning
    {
        [ItemDefinition, Definition("controller")]
        public static readonly PropertyDefinitionBase<HmiCommissioningSession> HmiCommissioningSession =
            PropertyDefinitions.DefineSimple(@"Controller.HmiCommissioning.Session",
                // Selectable is saved and copied (417's choice); a session is not: the ordinary category alone
                (HmiCommissioningSession)null, flags: PropertyFlags.CategoryNormal);
    }
}
