/*
 * Marks a property or field as a MEF export of SolutionValidatorTask whose Id and DependsOn values
 * become export metadata, so validators can list other validator ids in DependsOn.
 */
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
  [MetadataAttribute]
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
  public class SolutionValidatorExportAttribute : ExportAttribute
  {
    public string Id { get; private set; }
    public string[] DependsOn { get; private set; }

    public SolutionValidatorExportAttribute(string id, params string[] dependsOn)
      : base(typeof(SolutionValidatorTask))
    {
      Id = id;
      DependsOn = dependsOn;
    }
  }
}
