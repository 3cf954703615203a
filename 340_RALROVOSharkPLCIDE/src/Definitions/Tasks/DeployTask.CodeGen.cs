/*
 * Builds the C++ source that applies user transformations to bound data points during deployment.
 * GenerateTransforms keeps only the bindings that have a transformation and at least one forward
 * or reverse user mapping, and turns each into a record of template arguments. From those records
 * it derives temporaries, function-block instances, array type declarations and grouped
 * declarations, feeds them to the transformation template and returns the rendered text. A prior
 * error makes it return null before anything is rendered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Platform;
using RALROVO.Core.Platform.Nt;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Antlr4.StringTemplate;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Logging;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Controllers;
using RALROVO.SharkPLC.IDE.Definitions.StringTemplates;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
  /// <summary>
  /// Tasks to be executed when deploying a project to a controller.
  /// </summary>
  public static partial class DeployTask
  {
    /// <summary>
    /// Generate C++ file with forward and backward transformation functions.
    /// </summary>
    [global::RALROVO.ApplicationModel.Definitions.CompositionAttributes.TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateTransform", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckMapping", 44)]
    public static string GenerateTransforms(DeployTaskParameters param)
    {
      EmitTrace(param.Controller, GT._("Generating transforms...."));
      // The trace above is emitted even when the task bails out here.
      if (param.ContainsError)
      {
        return null;
      }

      // Where is lazy, so this filter is re-run by each of the three queries built on it below.
      IEnumerable<KeyValuePair<Item, DeployTaskParameters.DataPointBinding>> transformedDataPoints = param.Bindings.Where(binding => binding.Value.Transformation != null && (binding.Value.FwdUserMappedVariableFqNames.Length > 0 || binding.Value.RevUserMappedVariableFqNames.Length > 0));
      var transformedDataPointInfo = transformedDataPoints.Select(binding =>
      {
        // A forward user mapping selects the second transformation type and a reverse-only mapping
        // selects the first; without transformation types the effective type is used unchanged.
        DeployTaskParameters.DataPointBinding v = binding.Value;
        // The transformation is actually applied here, it's not just type information. But any user mapping applies this one.
        Type outgoingType = v.TransformationTypes != null
          ? (v.FwdUserMappedVariableFqNames.Length > 0 ? v.TransformationTypes.Item2 : v.TransformationTypes.Item1)
          : v.EffectiveType;
        LibraryElement transformation = v.Transformation == null ? null : v.Transformation.Transformation.Element;
        // Defaults with empty values are dropped; for example, two defaults with one empty value
        // leave a single argument.
        ArgumentDefinition[] defaults = transformation == null ? null : v.Transformation.DefaultArguments.Where(arg => !string.IsNullOrEmpty(arg.Value)).ToArray();
        // An empty argument list becomes null, so the template treats it as having no initializer.
        defaults = defaults != null && defaults.Length != 0 ? defaults : null;
        // A Variable transformation is referenced by its escaped name, while a function block gets
        // a per-variable instance such as "$x.transformation$" for hardware variable x; tmp is
        // keyed by type name, so data points with the same outgoing type share one temporary.
        return new
        {
          // The transformation type, or null if no transformations
          t = transformation,
          tinit = defaults,
          tinstanceName = (transformation is Variable)
            ? ((IIdentifier)(transformation.FullNameIdentifier.CanonicalForm)).EscapedValue
            : (transformation is FunctionBlockType ? "$" + v.HwVariableUnescaped + ".transformation$" : null),
          tmp = "$tmp_" + outgoingType.FullNameIdentifier.OptEscapedValue + "$",
          outtype = outgoingType,
          conv = v.Conversion,
          invconv = v.RevConversion,
          swvar = v.MappedWithConversion,
          revswvar = v.RevMappedWithConversion,
          mapconv = Tuple.Create(v.HwVariable, v.Conversion),
          revmapconv = Tuple.Create(v.HwVariable, v.RevConversion),
          mappedconvargs = Enumerable.Repeat(new { hvar = String.Empty, hvalue = String.Empty }, 0)
        };
      }).ToArray();

      // Progress is reported through the current task instance.
      TaskInstance.Current.CompletionStatus = 33.0;

      // Distinct compares anonymous-type members by value, so data points sharing an outgoing type
      // yield one temporary declaration.
      var transformations = transformedDataPointInfo.Select(dp => new
      {
        name = dp.tmp,
        type = ((IIdentifier)dp.outtype.FullNameIdentifier.CanonicalForm).EscapedValue,
        outtype = (LibraryElement)dp.outtype,
        init = (object)null,
      })
        .Distinct();
      // Only function-block transformations need a declared instance and initialization; Variable
      // transformations are used directly.
      var transformationInstances = transformedDataPointInfo.Where(dp => dp.t is FunctionBlockType).Select(dp => new
      {
        name = dp.tinstanceName,
        type = ((IIdentifier)dp.t.FullNameIdentifier.CanonicalForm).EscapedValue,
        outtype = dp.t,
        init = (object)dp.tinit
      });
      // Array types are collected for separate type declarations and are not deduplicated.
      var transatypes = transformedDataPoints.Where(item => item.Value.EffectiveType is ArrayType).Select(item => item.Value.EffectiveType).ToArray();

      // Hardware variables, temporaries and instances are grouped by type and init, so two INT
      // hardware variables plus an INT temporary become one declaration with three names; array
      // inits compare by reference.
      var declarations = transformedDataPoints.Select(item => new
      {
        name = item.Value.HwVariable,
        type = ((IIdentifier)item.Value.EffectiveType.FullNameIdentifier.CanonicalForm).EscapedValue,
        outtype = (LibraryElement)item.Value.EffectiveType,
        init = (object)null
      })
        .Concat(transformations)
        .Concat(transformationInstances)
        .GroupBy(x => new
        {
          x.type,
          x.init
        }, (t, names) => new
        {
          decls = names.Select(x => x.name).ToArray(),
          t.type,
          t.init
        })
        .ToArray();

      Template template = DeployTemplates.TransformationTemplate;
      template.Add("name", "transform");
      template.Add("namespace", "HW_hidden");
      template.Add("typedecls", transatypes);
      // An empty declaration list is passed as null so the template can omit the section.
      template.Add("decls", declarations.Length > 0 ? declarations : null);
      template.Add("inits", transformationInstances);
      template.Add("forwarditems", transformedDataPointInfo.Where(item => item.swvar.Any()).ToArray());
      template.Add("backwarditems", transformedDataPointInfo.Where(item => item.revswvar.Any()).ToArray());
      // Rendering with the invariant culture keeps formatted values independent of the machine
      // locale.
      string result = template.Render(CultureInfo.InvariantCulture);
      TaskInstance.Current.CompletionStatus = 100.0;
      return result;
    }
  }
}
