/*
 * Stands in for a validator that could not be found under its key: every attach and validation
 * request reports an Unknown validator error with that key against the target device through
 * DeployTask, and does nothing else.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Notifications;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel {
  /// <summary>
  ///   <see cref="IDeployPlatformValidator"/> to use as a stub in case the requested validator is missing.
  /// </summary>
  /// <seealso cref="IDeployPlatformValidator"/>
  public class UnknownValidator: IDeployPlatformValidator {
    public UnknownValidator(string key) { m_Key = key; }

    string[] IDeployPlatformValidator.WhitelistedValidatorCategories => null;
    string[] IDeployPlatformValidator.BlacklistedValidatorCategories => null;

    IDisposable IDeployPlatformValidator.AttachToEditor(IDeployPlatformSensitiveEditor editor, Item targetDevice, DeployPlatform platform, ObservableDictionary<string, ValidationResult> validationDictionary) {
      DeployTask.EmitError(targetDevice, null, GT._("Unknown validator '{0}'"), m_Key);
      // No attachment exists, so null is returned; the editor registrations then hold null as
      // their validator attachment, and each later reattach repeats the error.
      return null;
    }

    void IDeployPlatformValidator.ValidateDataModel(IDeployPlatformSensitiveEditor editor, DeployPlatformRegistration platform, Item targetDevice) {
      DeployTask.EmitError(targetDevice, null, GT._("Unknown validator '{0}'"), m_Key);
    }
    private string m_Key;
  }
}
