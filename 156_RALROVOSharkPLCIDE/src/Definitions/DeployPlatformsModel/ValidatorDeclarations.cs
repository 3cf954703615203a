/*
 * Registers one DefaultScadaValidator instance for the SCADA platform key through an attribute on
 * a static field, using the same key as the SCADA exporter registration.
 */
#nullable enable
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System.ComponentModel.Composition;
using DataPointTableValidationHelpers = RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DataPointTableValidationHelpers;
using DeployPlatformsScada = RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DeployPlatformsScada;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
 internal class ValidatorDeclarations
 {
  [DeployPlatformValidator(DeployPlatformsScada.ScadaPlatformKey, "scada")]
  public static readonly IDeployPlatformValidator ScadaValidator = new DefaultScadaValidator();
 }
}
