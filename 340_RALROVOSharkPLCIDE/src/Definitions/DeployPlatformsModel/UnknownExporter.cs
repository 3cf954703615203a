using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel {
  /// <summary>
  ///   <see cref="IDeployPlatformExporter"/> to use as a stub in case the requested exporter is missing.
  /// </summary>
  /// <seealso cref="IDeployPlatformExporter"/>
  public class UnknownExporter: IDeployPlatformExporter {
    /// <summary>
    /// The key is kept only so the error can name the exporter that was requested.
    /// </summary>
    public UnknownExporter(string key) { m_Key = key; }

    public void Export(DeployPlatformRegistration platformRegistration, Item targetDevice, TaskBundleParameters parentBundleParameters) {
      // Exporting reports an error against the target device instead of throwing, so the deploy
      // run continues and the problem shows up in the task output.
      DeployTask.EmitError(targetDevice, null, GT._("Unknown exporter '{0}'"), m_Key);
    }
    private string m_Key;
  }
}
