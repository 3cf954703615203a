using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel {
  /// <summary>
  ///   Lets you tag a <see cref="IDeployPlatformExporter"/> in shared code by decorating it using this
  ///   attribute.
  /// </summary>
  /// <remarks>
  ///   The tag holds the key of the Deploy Platform that the decorated exporter belongs to and the decorated
  ///   <see cref="IDeployPlatformExporter"/> instance is marked with the default contract for the particular
  ///   kind of exporters.
  /// </remarks>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]

  [MetadataAttribute]
  public class DeployPlatformExporterAttribute: ExportAttribute {
    /// <summary>
    /// Every exporter is exported under one shared contract. PlatformKey and PartKey become MEF
    /// metadata for choosing among them.
    /// </summary>
    public DeployPlatformExporterAttribute(string platformKey, string exporterKey) : base(DeployPlatformExporterContract, typeof(IDeployPlatformExporter)) {
      PlatformKey = platformKey;
      PartKey = exporterKey;
    }

    /// <summary>
    ///   Gets the Deploy Platform key that the decorated <see cref="IDeployPlatformExporter"/> belongs to.
    /// </summary>
    public string PlatformKey { get; private set; }

    /// <summary>
    ///   Gets the key of the decorated exporter.
    /// </summary>
    public string PartKey { get; private set; }

    /// <summary>
    /// Importers must use this exact string; changing it hides all tagged exporters.
    /// </summary>
    internal const string DeployPlatformExporterContract = "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DeployPlatformExporterDefaultContract";
  }
}
