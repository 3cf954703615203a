/*
 * Contract for reporting one validation result, optionally tied to sub-items, a source position, a
 * property and trace setters.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public interface IValidationResultEmitter
    {
        /// <summary>
        /// Line and column default to -1 when no position applies.
        /// </summary>
        void EmitValidationResult(
            ValidationResult validationResult,
            Item[] subItems = null,
            int line = -1,
            int column = -1,
            PropertyDefinitionBase property = null,
            params FactoryPrototypeSetter[] traceProps);
    }
}
