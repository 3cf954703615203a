using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel {
  /// <summary>
  ///   Lets you tag a <see cref="IDeployPlatformValidator"/> in shared code by decorating it using this
  ///   attribute.
  /// </summary>
  /// <remarks>
  ///   The tag holds the key of the Deploy Platform that the decorated validator belongs to and the decorated
  ///   <see cref="IDeployPlatformValidator"/> instance is marked with the default contract for the particular
  ///   kind of validators.
  /// </remarks>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
  [MetadataAttribute]
    public class DeployPlatformValidatorAttribute: ExportAttribute {
    /// <summary>
    /// All validators share one contract. The second argument is stored as the validator's PartKey
    /// despite its name.
    /// </summary>
    public DeployPlatformValidatorAttribute(string platformKey, string exporterKey) : base(DeployPlatformValidatorContract, typeof(IDeployPlatformValidator)) {
      PlatformKey = platformKey;
      PartKey = exporterKey;
    }

    /// <summary>
    ///   Gets the Deploy Platform key that the decorated <see cref="IDeployPlatformValidator"/> belongs to.
    /// </summary>
    public string PlatformKey { get; private set; }

    /// <summary>
    ///   Gets the key of the decorated validator.
    /// </summary>
    public string PartKey { get; private set; }

    /// <summary>
    /// Importers must use this exact string; changing it hides all tagged validators.
    /// </summary>
    internal const string DeployPlatformValidatorContract = "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DeployPlatformValidatorDefaultContract";
  }
}
