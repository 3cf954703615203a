/*
 * Generates Structured Text for FBD graphs as build steps registered through the Task attribute. A
 * check pass warns about variables that get more than one write and about calls to library
 * elements with Broken or Unsupported status. The generation passes then handle each graph that
 * changed, has no earlier compilation unit or needs another pass. Each such graph is validated,
 * its nodes are ordered by data flow and its generic port types are inferred. Declarations and
 * statements are then rendered through a string template into a new compilation unit, whose code
 * is written to a ".generated.st" file. The rendered code is scanned for "//" markers followed by
 * node ids, so each output line can be mapped back to a node. A first pass that meets unresolved
 * references leaves out statements and temporaries and flags the unit for a second pass, which
 * reports those references as errors.
 */
extern alias ST4;
using ST4::Antlr4.StringTemplate;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.StringTemplates;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using IdentifierExtensions = RALROVO.Core.Extensions.IdentifierExtensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
  /// <summary>
  /// Holds no state of its own: everything lives in the task parameters, in properties stored on
  /// graphs, nodes and ports, or in locals shared through the closures inside _PreGenerate.
  /// </summary>
  internal static class FbdCodeGeneratorTask
  {
    /// <summary>
    /// The global-variable check runs serially over all FBD units at once, because one global can
    /// be written from several graphs. The per-unit checks run in parallel afterwards. One warning
    /// is emitted per conflicting port, so a global wired from three inputs produces three
    /// warnings.
    /// </summary>
    [Task("RALROVO.SharkPLC.IDE.Definitions.PreCompileCheck1stPass", "RALROVO.SharkPLC.IDE.Definitions.BuildTask")]
    static void PreCompileCheck1stPass(BuildTaskParameters param, System.Collections.Generic.IEnumerable<CompilationUnitDescription> compilationUnitDescriptions)
    {
      // Materialised because the array is enumerated twice, once for the global check and once to
      // build the per-unit tuples.
      var fbds = compilationUnitDescriptions.Where(x => x.document is FbdGraph).ToArray();

      // Parallel.ForEach passes a single argument to its body, so the shared parameters are
      // bundled with each unit in a tuple.
      var paramsCompilationUnitTuples = fbds.Select(cu => Tuple.Create(param, cu));

      // A connected input port on a non-call global-variable node is a write to that global. Ports
      // from every graph are grouped by variable, and any group with more than one port is a
      // conflict. For example, two graphs that each wire into the same global give a group of two
      // and therefore two warnings.
      foreach (var conflictedGlobalVariable in fbds.SelectMany(cu => ((FbdGraph)cu.document).Ports.ToArray())
                                                   .Where(p => p.Node.GetIsGlobal() && p.IsInputPort && !p.Node.IsCall && p.GetConnectedOrNull() != null)
                                                   .GroupBy(p => p.Variable).Where(g => g.Count() > 1).ToArray())
      {
        foreach (var affectedVariable in conflictedGlobalVariable)
        {
          // Every member of a group has the same key, so the display name is the same in each
          // iteration.
          var writeCurrent = conflictedGlobalVariable.Key.GetFullDisplayName();

          // No compilation unit is passed, because ports in one group can come from different
          // graphs. GenerateTraceEntry then takes the sub-item from the node's own CodeUnit.
          CommonTaskHelpers.EmitWarning(GenerateTraceEntry(param,
                                                           null,
                                                           affectedVariable.Node,
                                                           GT._("there are multiple connections (writes) to global variable {0}"),
                                                           writeCurrent));
        }
      }

      // Starts only after the global conflict loop has finished. _PreCheck then runs once per FBD
      // unit, possibly concurrently.
      Parallel.ForEach(paramsCompilationUnitTuples, _PreCheck);
    }

    /// <summary>
    /// The first generation pass always runs with pass id 1, which records unresolved references
    /// instead of reporting them.
    /// </summary>
    [Task("RALROVO.SharkPLC.IDE.Definitions.PreCompileGenerate1stPass", "RALROVO.SharkPLC.IDE.Definitions.PreCompileCheck1stPass", "RALROVO.SharkPLC.IDE.Definitions.BuildTask")]
    static void PreCompileGenerate1stPass(BuildTaskParameters param, System.Collections.Generic.IEnumerable<CompilationUnitDescription> compilationUnitDescriptions)
    {
      PreGenerate(param, compilationUnitDescriptions, 1);
    }

    /// <summary>
    /// The second pass only runs when the EvalPregenerateResults argument asks for it. With pass id
    /// 2, unresolved calls, types, globals and inputs become errors.
    /// </summary>
    [Task("RALROVO.SharkPLC.IDE.Definitions.PreCompileGenerate2ndPass", "RALROVO.SharkPLC.IDE.Definitions.PreCompileCheck2ndPass", "RALROVO.SharkPLC.IDE.Definitions.BuildTask", "EvalPreGenerate")]
    static void PreCompileGenerate2ndPass(BuildTaskParameters param, System.Collections.Generic.IEnumerable<CompilationUnitDescription> compilationUnitDescriptions,
                                          EvalPregenerateResults evalreg)
    {
      if (evalreg.Need2ndPass)
      {
        PreGenerate(param, compilationUnitDescriptions, 2);
      }
    }

    /// <summary>
    /// Regenerates every FBD unit that needs it and reuses the previous compilation unit for the
    /// rest. Validation failures and exceptions both leave BuildVersion at -1 and mark the running
    /// task as failed; other units are still processed.
    /// </summary>
    private static void PreGenerate(BuildTaskParameters param, System.Collections.Generic.IEnumerable<CompilationUnitDescription> compilationUnitDescriptions, int passId)
    {
      // The generated ".st" files go to the project's compilation directory.
      var compilationDir = param.Project.Get(CompilationProperties.CompilationDirectoryProperty);

      // The parameter is reassigned to the FBD-only subset, materialised so that the loop does not
      // re-run the filter.
      compilationUnitDescriptions = compilationUnitDescriptions.Where(x => x.document is FbdGraph).ToArray();

      foreach (CompilationUnitDescription cu in compilationUnitDescriptions)
      {
        var fbd = (FbdGraph)cu.document;

        // A unit is regenerated when its graph changed since the last build, when there is no
        // earlier compilation unit to reuse, or when the first pass flagged it through
        // Need2ndPass.
        if (fbd.HasChangeSinceLastBuild || cu.originalCompunit == null || cu.Need2ndPass)
        {
          // The version is recorded before generation and is replaced with -1 below if generation
          // reports errors or throws.
          fbd.BuildVersion = fbd.Version;

          try
          {
            // A false result means errors were already emitted. _PreGenerate still assigns
            // cu.compunit in that case, so the file below is written anyway.
            if (!_PreGenerate(param, cu, passId))
            {
              fbd.BuildVersion = -1;
              TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
            }

            // The file name is the unit name, an underscore, the unit's Id and ".generated.st"; a
            // unit "Mixer" with Id 42 gives "Mixer_42.generated.st".
            compilationDir.GetFileInfo(cu.codeunit.GetName() + "_" + cu.codeunit.Get(ItemProperties.IdProperty).ToString() + ".generated.st")
                                 .WriteTextSafe(cu.compunit.Code);
          }
          catch (Exception e)
          {
            // The format places the unit name first ({1}), then a newline ({0}), then the full
            // exception text ({2}), all under the "FBD code generation" category.
            CommonTaskHelpers.EmitError(new CommonTraceEntryContent
            {
              Category = GT._("FBD code generation"),
              Message = SH.Format(GT._("failed to generate ST for {1}:{0}{2}"), Environment.NewLine, cu.codeunit.GetName(), e.ToString()),
              Item = param.Project,
              SubItems = new[] { cu.codeunit }
            });

            fbd.BuildVersion = -1;
            TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
          }
        }
        else
        {
          // For an unchanged unit the earlier compilation unit is reused as is, and no file is
          // written.
          cu.compunit = cu.originalCompunit;
        }
      }
    }

    /// <summary>
    /// Per-unit warnings. First it flags non-global variables that receive more than one write
    /// within this graph. Then, if the FBD itself is a library element in Release, Test or Obsolete
    /// status, it flags called nodes whose library status is Broken or Unsupported.
    /// </summary>
    private static void _PreCheck(Tuple<BuildTaskParameters, CompilationUnitDescription> paramsCompilationUnitTuple)
    {
      var param = paramsCompilationUnitTuple.Item1;
      var compilationUnitDescription = paramsCompilationUnitTuple.Item2;

      var graph = ((FbdGraph)compilationUnitDescription.document);

      // Uses the same grouping as the global check, but only over this graph's non-global nodes.
      // Writes to the same local in different graphs are never compared here.
      foreach (var conflictedGlobalVariable in graph.Ports.Where(p => !p.Node.GetIsGlobal() && p.IsInputPort && !p.Node.IsCall && p.GetConnectedOrNull() != null)
                                                    .GroupBy(p => p.Variable).Where(g => g.Count() > 1).ToArray())
      {
        foreach (var affectedVariable in conflictedGlobalVariable)
        {
          var writeCurrent = conflictedGlobalVariable.Key.GetFullDisplayName();
          CommonTaskHelpers.EmitWarning(GenerateTraceEntry(param,
                                                           compilationUnitDescription,
                                                           affectedVariable.Node,
                                                           GT._("there are multiple connections (writes) to local/output variable {0}"),
                                                           writeCurrent));
        }
      }

      // The FBD's own library status is looked up through a reference built from its full
      // identifier and an empty second argument.
      var fbdName = graph.GetCodeUnitFullNameAsIdentifier();
      var status = LibraryElementReference.Create(fbdName as ICompoundIdentifier, string.Empty).GetStatus();

      // With no status at all, the called-node check is skipped.
      if (status != null)
      {
        // There is no default branch. FBDs in any other status skip the called-node check.
        switch (status.Value)
        {
          case LibraryElementStatus.Release:
          case LibraryElementStatus.Test:
          case LibraryElementStatus.Obsolete:
            // Materialised before emitting warnings. Each matching node gets one warning, and its
            // wording depends on whether its call is Broken or Unsupported.
            foreach (var unsupportedType in graph.Nodes.Where(n => n.Call != null && (n.Call.GetStatus() == LibraryElementStatus.Broken ||
                                                                                      n.Call.GetStatus() == LibraryElementStatus.Unsupported)).ToArray())
            {
              CommonTaskHelpers.EmitWarning(GenerateTraceEntry(param, compilationUnitDescription, unsupportedType,
                                                               unsupportedType.Call.GetStatus() == LibraryElementStatus.Broken
                                                                ? GT._("node '{0}' has Broken status and should not be used")
                                                                : GT._("node '{0}' has Unsupported status and should not be used"),
                                                               unsupportedType.GetFullDisplayName()));
            }
            break;
        }
      }
    }

    /// <summary>
    /// Validates one graph and renders its ST code into compilationUnitDescription.compunit. It
    /// returns false if any error was emitted, but the code is rendered and stored either way. The
    /// steps run in a fixed order: local helpers are set up, nodes are ordered by dependency and
    /// checked, and statements are built. Generic types are then inferred, declarations are
    /// collected, and the template is rendered. Last, output lines are mapped back to nodes.
    /// Temporaries are declared lazily while statements are built, so the declaration list has to
    /// be assembled after that step.
    /// </summary>
    private static bool _PreGenerate(BuildTaskParameters buildParameters, CompilationUnitDescription compilationUnitDescription, int passId)
    {
      bool retval = true;

      // Cleared at the start and set again at the end from isCANodeDependable, so an exception in
      // between leaves the unit unflagged.
      compilationUnitDescription.Need2ndPass = false;

      var graph = (FbdGraph)compilationUnitDescription.document;
      // Shared store of temporaries, keyed by three shapes of key. A bare FbdPort keys a
      // structured-constant temp. A Tuple of port and node keys a call-result temp. A Tuple of
      // port, node and attribute name keys an attribute temp such as "lastval".
      // GetTemporaryVariables and GetLastVals look temps up using the same key shapes.
      var constantDecls = new Dictionary<object, FieldDefinition>();

      // Concrete type chosen for each pair of node and generic type. It is filled by the inference
      // loop below and read when the types of the temp declarations are rendered.
      var typeInferenceInfo = new Dictionary<Tuple<FbdNode, GenericType>, Type>();

      // Becomes true in the first pass when any unresolved reference is seen. The template then
      // receives no statements and no temps, and the unit is flagged for a second pass.
      bool isCANodeDependable = false;

      // The counter is stored on the graph, so it survives across generations. A counter of 7
      // returns "7" and stores 8, which keeps new "tmparg_" names unique within the graph.
      Func<string> getNewGeneratedIdent = () =>
                                          {
                                            var id = graph.Get(FbdModelProperties.GeneratorIdCounter);
                                            graph.Set(FbdModelProperties.GeneratorIdCounter, id + 1);

                                            return id.ToString();
                                          };

      // Only ports that have a setting and a structured variable type get a temp. Scalar constants
      // are emitted inline as argconst instead. The temp is named "tmp____" plus a new GUID and is
      // initialised with the port's default value; repeated calls for the same port return the
      // cached definition.
      Func<FbdPort, FieldDefinition> declareConstantTemp = port =>
                                                           {
                                                             if (port == null || (port.Setting == null) || port.GetVariableType() == null ||
                                                                 !port.GetVariableType().IsStructured())
                                                             {
                                                               return null;
                                                             }

                                                             FieldDefinition initDef;

                                                             if (constantDecls.TryGetValue(port, out initDef))
                                                             {
                                                               return initDef;
                                                             }

                                                             initDef = new FieldDefinition(IdentifierExtensions.AsIdentifier("tmp____" + Guid.NewGuid().ToString(), false),
                                                                                           LibraryElementReference.Create(port.GetVariableType()),
                                                                                           LocalDefinitionKind.Local,
                                                                                           port.GetPortDefaultValueRefactored(false));

                                                             constantDecls.Add(port, initDef);
                                                             return initDef;
                                                           };

      // Declares a temp that holds a call's output when it feeds another node. This applies to
      // function nodes and to non-FB call nodes that declare local or IO variables. Any other
      // source, or a port without a type, gives null, and the caller then reads the source node
      // directly.
      Func<FbdPort, FbdNode, FieldDefinition> declaresArgTemp = (argport, argnode) =>
                                                                {
                                                                  if (argport == null)
                                                                  {
                                                                    return null;
                                                                  }

                                                                  // On non-built-in nodes, each dynamic output element
                                                                  // is redirected to the node's dynamic output array
                                                                  // port, so all elements share one temp.
                                                                  if (argport.GetIsDynamicOutput() && !argnode.GetIsBuiltInFunction())
                                                                  {
                                                                    argport = argnode.GetDynamicOutputArrayPort();
                                                                  }

                                                                  var tempKey = Tuple.Create(argport, argnode);

                                                                  FieldDefinition initDef;
                                                                  if (constantDecls.TryGetValue(tempKey, out initDef))
                                                                  {
                                                                    return initDef;
                                                                  }


                                                                  // Function blocks are excluded here because the
                                                                  // consumer reads their outputs from the instance
                                                                  // itself.
                                                                  if ((argnode.IsFunction || (!argnode.IsFunctionBlock && argnode.IsCall && argnode.GetDeclaresLocalOrIo())) &&
                                                                      argport.GetVariableType() != null)
                                                                  {
                                                                    // A name already stored on the port is reused.
                                                                    // Otherwise a new "tmparg_N" name is generated from
                                                                    // the graph counter.
                                                                    initDef = new FieldDefinition(FbdModel.FbdModelProperties.AssociatedTempVar.Get(argport) != null
                                                                                                   ? IdentifierExtensions.AsIdentifier(FbdModel.FbdModelProperties.AssociatedTempVar.Get(argport), false)
                                                                                                   : IdentifierExtensions.AsIdentifier("tmparg_" + getNewGeneratedIdent(), false),
                                                                                                  LibraryElementReference.Create(argport.GetVariableType()), LocalDefinitionKind.Local,
                                                                                                  null);
                                                                    constantDecls.Add(tempKey, initDef);

                                                                    // Stores the name back on the port, so the next
                                                                    // generation reuses the same identifier instead of
                                                                    // taking a new counter value.
                                                                    FbdModel.FbdModelProperties.AssociatedTempVar.Set(argport, initDef.Name);

                                                                    return initDef;
                                                                  }

                                                                  return null;
                                                                };

      // Declares one temp for each combination of port, node and attribute; here it is used with
      // "lastval" to hold the previous value for write-on-change arguments. The type comes from
      // the port, or from the node when the port has none. If neither has a type, the result is
      // null. No name is stored on the port, so every generation takes fresh counter values.
      Func<FbdPort, FbdNode, string, FieldDefinition> declareAttributeArgTemp = (argport, argnode, attribute) =>
                                                                                {
                                                                                  if (argport == null)
                                                                                  {
                                                                                    return null;
                                                                                  }

                                                                                  var attTempKey = Tuple.Create(argport, argnode, attribute);

                                                                                  FieldDefinition attDef;
                                                                                  if (constantDecls.TryGetValue(attTempKey, out attDef))
                                                                                  {
                                                                                    return attDef;
                                                                                  }

                                                                                  var type = argport.GetVariableType() ?? argnode.GetVariableType();

                                                                                  if (type != null)
                                                                                  {
                                                                                    attDef = new FieldDefinition(IdentifierExtensions.AsIdentifier("tmparg_" + getNewGeneratedIdent(), false),
                                                                                                                 LibraryElementReference.Create(type), LocalDefinitionKind.Local, null);
                                                                                    constantDecls.Add(attTempKey, attDef);

                                                                                    return attDef;
                                                                                  }

                                                                                  return null;
                                                                                };

      // Returns the type of a constant written as text. When ParseConstant gives a non-null first
      // item, the text counts as unusable and null is returned. A null result is what makes the
      // range check below report an error.
      Func<string, Type> getConstantType = constant =>
                                           {
                                             var unit = RALROVO.SharkPLC.Compiler.Compiler.ParseConstant(constant);

                                             if (unit.Item1 != null)
                                             {
                                               return null;
                                             }

                                             // The two flags returned by the validation call are
                                             // not used here.
                                             bool tmp1, tmp2;

                                             return BackendHelpers.ConstantGetTypeAndValidate(unit.Item2, CodeModel.Service.TypeManager.Current.AllModulesTable, out tmp1, out tmp2);
                                           };

      // Collects the ports that have a default value as variable/value pairs, or returns null when
      // there are none. The result is passed to the template as attinit and is also part of the
      // distinct key used in sectionCreator.
      Func<FbdNode, object> getInitVal = node =>
                                         {
                                           var initVals = node.Ports.Select(p => new
                                                                                 {
                                                                                   variable = p.Variable,
                                                                                   value = p.GetPortDefaultValueRefactored(true)
                                                                                 })
                                                              .Where(x => x.value != null)
                                                              .ToArray();

                                           return initVals.Length != 0 ? initVals : null;
                                         };

      // Used for temp declarations, which always need a concrete type. A generic type with no
      // inferred entry falls back to the first representant of that generic.
      Func<FbdPort, Type> getInferredType = port =>
                                            {
                                              var type = port.GetVariableType();

                                              GenericType genericType = type as GenericType;

                                              if (genericType != null)
                                              {
                                                if (!typeInferenceInfo.TryGetValue(Tuple.Create(port.Node, genericType), out type))
                                                {
                                                  type = BackendHelpers.GetGenericRepresentants(genericType)[0];
                                                }
                                              }

                                              return type;
                                            };

      // Same lookup, but it returns null for a generic type that has not been inferred yet. The
      // inference loop relies on this to tell an unknown type apart from a default one.
      Func<FbdPort, Type> getInferredNotStrictType = port =>
                                                     {
                                                       var type = port.GetVariableType();

                                                       GenericType genericType = type as GenericType;

                                                       if (genericType != null)
                                                       {
                                                         if (!typeInferenceInfo.TryGetValue(Tuple.Create(port.Node, genericType), out type))
                                                         {
                                                           type = null;
                                                         }
                                                       }

                                                       return type;
                                                     };

      // An edge runs from each source node to the node whose input it feeds.
      var dependencyGraph = new DependencyGraph<FbdNode>();

      var outputLessNodes = new List<FbdNode>();

      foreach (var node in graph.Nodes)
      {
        // A node stays "simple" unless at least one AddEdge call for its inputs returned true.
        // Simple nodes become the starting points handed to GetOrdering.
        bool simpleNode = true;

        foreach (var previousPort in node.Ports.Where(p => p.IsInputPort)
                                         .Select(p => p.GetConnectedOrNull()))
        {
          if (previousPort != null)
          {
            if (dependencyGraph.AddEdge(previousPort.Node, node))
            {
              simpleNode = false;
            }
          }
        }

        if (simpleNode)
        {
          outputLessNodes.Add(node);
        }
      }

      // Each node's position in the dependency ordering becomes its computation order. The order
      // is stored on the node, sorts the statements and seeds the type inference queue. The queue
      // indexes the dictionary for every node in the graph.
      var ordering = dependencyGraph.GetOrdering(outputLessNodes.ToArray()).Select((n, i) => new
                                                                                             {
                                                                                               n,
                                                                                               i
                                                                                             })
                                    .ToDictionary(k => k.n, k => k.i);

      foreach (var pair in ordering)
      {
        pair.Key.Set(FbdModelProperties.ComputationOrder, pair.Value);
      }

      // These four queries are lazy, so every Any() or foreach re-evaluates them against the
      // current graph.
      var unresolvedCalls = graph.Nodes.Where(n => n.IsCall && n.GetIsInstance() && !n.Call.IsResolved);

      // Covers connected outputs of call nodes whose type cannot be resolved.
      var unresolvedTypeOutputPorts = graph.Ports.Where(p => p.IsOutputPort && p.Node.IsCall && p.GetConnectedOrNull() != null)
                                           .Where(p => p.GetVariableType() == null);

      // Covers global-variable nodes whose variable reference does not resolve.
      var disconnectedGlobalVariables = graph.Nodes.Where(n => n.GetIsGlobal() && !n.VariableRef.IsResolved);

      // Covers connected, non-dynamic inputs of instance calls whose own call resolved but whose
      // parameter variable did not. Contains re-runs the unresolvedCalls query for every node.
      var unresolvedInputPorts = graph.Nodes.Where(n => n.IsCall && n.GetIsInstance() && !unresolvedCalls.Contains(n))
                                      .SelectMany(n => n.Ports)
                                      .Where(p => p.IsInputPort && !p.GetIsDynamicInput() && !p.Variable.IsResolved && p.GetConnectedOrNull() != null);

      // Unresolved references are errors only in the second pass. In the first pass they only
      // postpone statement generation, because other units may still define the missing elements.
      if (passId == 2)
      {
        foreach (var disconnectedInstanceFilter in unresolvedCalls)
        {
          // Always leaves retval false. The loop continues so that every problem is reported, not
          // just the first one.
          retval &= false;
          CommonTaskHelpers.EmitError(GenerateTraceEntry(buildParameters, compilationUnitDescription, disconnectedInstanceFilter,
                                                         GT._("node '{0}' refers to unresolved call '{1}'. Try to recompile."), disconnectedInstanceFilter.GetDisplayName(),
                                                         disconnectedInstanceFilter.Call.GetFullNameWithModuleIdent().Value));
        }

        foreach (var filterNode in unresolvedTypeOutputPorts)
        {
          retval &= false;
          CommonTaskHelpers.EmitError(GenerateTraceEntry(buildParameters, compilationUnitDescription, filterNode.Node,
                                                         GT._("Output port '{0}' refers to unresolved type"), filterNode.GetDisplayName()));
        }

        foreach (var filterNode in disconnectedGlobalVariables)
        {
          retval &= false;
          CommonTaskHelpers.EmitError(GenerateTraceEntry(buildParameters, compilationUnitDescription, filterNode,
                                                         GT._("node '{0}' refers to unresolved global variable. Try to recompile."), filterNode.GetDisplayName()));
        }

        foreach (var filterNode in unresolvedInputPorts)
        {
          retval &= false;
          CommonTaskHelpers.EmitError(GenerateTraceEntry(buildParameters, compilationUnitDescription, filterNode.Node,
                                                         GT._("Input port '{0}' refers to unresolved variable."), filterNode.GetDisplayName()));
        }
      }
      else
      {
        // Any unresolved reference in the first pass makes this unit depend on a later pass.
        isCANodeDependable = unresolvedCalls.Any() || unresolvedTypeOutputPorts.Any() || disconnectedGlobalVariables.Any() ||
                             unresolvedInputPorts.Any();
      }

      // Checked in both passes. Every visible input of a call node must be connected, unless it is
      // a public input/output port that gets its own declaration instead.
      foreach (var filterNode in graph.Ports.Where(p => p.IsInputPort && p.Node.IsCall && p.GetIsVisible() && p.GetConnectedOrNull() == null &&
                                                        !p.GetIsPublicInputOutput()))
      {
        retval &= false;
        CommonTaskHelpers.EmitError(GenerateTraceEntry(buildParameters, compilationUnitDescription, filterNode.Node,
                                                       GT._("there is not connected input '{0}' on node '{1}'. All visible inputs have to be connected"),
                                                       filterNode.Variable.GetDisplayName(), filterNode.Node.NameIdentifier.Value));
      }

      // Covers non-structured inputs with a default whose constant text gives no type. Structured
      // defaults are skipped here because they become temps initialised by the template.
      foreach (var writeOnChangeArg in graph.Ports.Where(p => p.IsInputPort && p.Setting != null && p.Setting.DefaultValue != null &&
                                                              !p.GetVariableType().IsStructured() &&
                                                              getConstantType(p.GetPortDefaultValueRefactored(false)) == null))
      {
        retval &= false;

        CommonTaskHelpers.EmitError(GenerateTraceEntry(buildParameters, compilationUnitDescription, writeOnChangeArg.Node,
                                                       GT._("the constant '{2}' specified for the input '{0}' on node '{1}' doesn't fit its range."),
                                                       writeOnChangeArg.Variable.GetDisplayName(),
                                                       writeOnChangeArg.Node.NameIdentifier.Value, writeOnChangeArg.Setting.DefaultValue));
      }

      // Write-on-change is rejected on the inputs of function and method nodes, and on the outputs
      // of every other node.
      var invalidCombinationOfFlagsInputs = graph.Nodes.Where(n => (n.IsFunction || n.IsMethod) && n.Ports.Any(p => p.Get(FbdModelProperties.WriteOnChange)))
                                                 .SelectMany(n => n.Ports.Where(p => p.Get(FbdModelProperties.WriteOnChange)));
      var invalidCombinationOfFlagsOutputs = graph.Nodes.Where(n => !n.IsFunction && !n.IsMethod)
                                                  .SelectMany(n => n.Ports.Where(p => p.IsOutputPort && p.Get(FbdModelProperties.WriteOnChange)));
      foreach (var port in invalidCombinationOfFlagsInputs)
      {
        retval &= false;

        CommonTaskHelpers.EmitError(GenerateTraceEntry(buildParameters, compilationUnitDescription, port.Node,
                                                       GT._("invalid combination of flags used for the parameter '{0}' on node '{1}'. It is not allowed to set the 'write on change' flag for the inputs of functions or methods"), port.Variable.GetDisplayName(), port.Node.NameIdentifier.Value));
      }

      foreach (var port in invalidCombinationOfFlagsOutputs)
      {
        retval &= false;

        CommonTaskHelpers.EmitError(GenerateTraceEntry(buildParameters, compilationUnitDescription, port.Node,
                                                       GT._("invalid combination of flags used for the ouput '{0}' on node '{1}'. It is not allowed to set the 'write on change' flag for outputs"), port.Variable.GetDisplayName(), port.Node.NameIdentifier.Value));
      }

      // The graph's parent code unit decides the kind. An FBD function needs a retval node,
      // because the template's return type is taken from that node.
      if (ItemPropertyExtensions.Get<CodeUnitKind>(graph.Parent, CodeUnitProperties.CodeUnitKindProperty) == CodeUnitKind.Function)
      {
        if (graph.Nodes.FirstOrDefault(n => n.GetIsRetVal()) == null)
        {
          retval &= false;
          CommonTaskHelpers.EmitError(GenerateTraceEntry(buildParameters, compilationUnitDescription, null,
                                                         GT._("there is not declared any retval output for function '{0}'. FBD functions have to have retval explicitly declared"),
                                                         compilationUnitDescription.codeunit.GetName()));
        }
      }

      // Builds element-wise assignments for dynamic inputs. Any temps it declares go into
      // constantDecls through the shared closures.
      var dynamicInputAssignments = CreateAssignments(graph, declareConstantTemp, declaresArgTemp);

      // Left-side ports become inputs; every other orientation becomes an output.
      Func<PortOrientation, LocalDefinitionKind> transformOrientationToDefinitionKind =
        orientation => orientation == PortOrientation.Left ? LocalDefinitionKind.Input : LocalDefinitionKind.Output;

      // Builds a declaration for a public port from its variable: public name, type, kind by
      // orientation, default value, modifiers and persistency. It casts the element to Variable,
      // so callers must pass only ports whose element is a Variable.
      Func<FbdPort, FieldDefinition> publicPortFieldDefCreator = p => new FieldDefinition(p.CreatePublicPortName(),
                                                                                          (((Variable)p.Variable.Element).Type).GetRef(),
                                                                                          transformOrientationToDefinitionKind(p.Orientation),
                                                                                          p.GetPortDefaultValueRefactored(true),
                                                                                          ((Variable)p.Variable.Element).VarModifiers,
                                                                                          ((Variable)p.Variable.Element).VarPersistency);

      // Created empty and passed to CreateStatements, where GetLastVals holds on to it lazily. It
      // is filled only below, and the template enumerates lastvals when rendering, so those
      // lookups see the completed list.
      var assignments = new List<StatementStructure>();

      var statements = CreateStatements(graph, constantDecls, assignments, declareConstantTemp, declaresArgTemp, declareAttributeArgTemp, publicPortFieldDefCreator);

      // public out-ports assignments
      var publicOutputPorts = CreatePublicOutputPortsStatements(graph, publicPortFieldDefCreator);

      // Nodes that are not in the ordering, such as the synthetic nodes for public output ports,
      // are placed after every ordered node. With a maximum order of 5, the first such group gets
      // 6 and the next gets 7.
      var startOrdering_PublicOutputPorts = ordering.Count == 0 ? 0 : ordering.Max(x => x.Value);

      // Statements are grouped by node so that a node's call, its public output copies and its
      // dynamic input assignments stay together. Within a group they follow the concatenation
      // order, and the groups follow computation order.
      assignments.AddRange(statements.Concat(publicOutputPorts).Concat(dynamicInputAssignments).GroupBy(st => st.node)
                                                             .OrderBy(st => ordering.ContainsKey(st.Key) ? ordering[st.Key] : ++startOrdering_PublicOutputPorts)
                                                             .SelectMany(gst => gst));

      // Worklist for generic type inference, seeded in computation order so that sources are
      // usually handled before the nodes they feed.
      var inferenceQueue = new Queue<FbdNode>(graph.Nodes.OrderBy(n => ordering[n]));

      while (inferenceQueue.Count > 0)
      {
        var node = inferenceQueue.Dequeue();

        foreach (var port in node.Ports.Where(p => p.IsInputPort))
        {
          var genericType = port.GetVariableType() as GenericType;

          // Only generic inputs take part. Concrete inputs never change the inferred type.
          if (genericType != null)
          {
            var connectedPort = port.GetConnectedOrNull();
            // The connected source's type is used only if it is already known. Otherwise it is
            // null, and the port's default constant is tried next.
            var connectedType = getInferredNotStrictType(connectedPort);
            var currentType = getInferredNotStrictType(port);
            var commonType = currentType;

            if (connectedType != null)
            {
              // Narrows the source type to the nearest member of this port's generic type.
              connectedType = BackendHelpers.GetGenericNearest(connectedType, genericType);
            }
            else if (port.GetHasDefaultValue())
            {
              connectedType = BackendHelpers.GetGenericNearest(getConstantType(port.Setting.DefaultValue), genericType);
            }

            // The first concrete type found fixes the node's instance of the generic. If an
            // ANY_NUM input is fed by an INT output, INT is recorded for that node and generic.
            if (currentType == null && connectedType != null)
            {
              commonType = currentType = connectedType;
              typeInferenceInfo[Tuple.Create(node, genericType)] = currentType;
            }

            // With no connection and no usable default, the first representant of the generic is
            // used.
            if (currentType == null)
            {
              commonType = currentType = BackendHelpers.GetGenericRepresentants(genericType)[0];
              typeInferenceInfo[Tuple.Create(node, genericType)] = currentType;
            }

            // A different source type is merged with the current one through GetCommonType.
            if (connectedType != currentType && connectedType != null)
            {
              commonType = BackendHelpers.GetCommonType(connectedType, currentType);
            }

            // When the merged type changes the node's type, it is recorded. The node is queued
            // again, and so is every distinct node fed by its outputs, so the change propagates
            // downstream. The loop then breaks to reprocess the node with the new type.
            if (commonType != currentType && commonType != null)
            {
              typeInferenceInfo[Tuple.Create(node, genericType)] = commonType;
              inferenceQueue.Enqueue(node);

              foreach (var outputPort in node.Ports.Where(p => p.IsOutputPort))
              {
                foreach (var connectedNode in outputPort.GetConnected().Select(p => p.Node).Distinct().ToArray())
                {
                  if (!inferenceQueue.Contains(connectedNode))
                  {
                    inferenceQueue.Enqueue(connectedNode);
                  }
                }
              }

              break;
            }
          }
        }
      }

      // Lazy. It covers nodes that declare a local or IO variable, skipping EN/ENO and the retval
      // node, each paired with its port defaults.
      var localDeclarations = graph.Nodes.Where(n => n.GetDeclaresLocalOrIo() && !n.GetIsEnEno() && !n.GetIsRetVal())
                                   .Select(n => new Tuple<FbdNode, object>(n, getInitVal(n)));

      // Wraps a public port in a synthetic node that carries only the field definition, so it fits
      // the same section builder as real nodes.
      Func<FbdPort, Tuple<FbdNode, object>> createDeclarationsNode = p => new Tuple<FbdNode, object>(new FbdNode { FieldDef = publicPortFieldDefCreator(p) }, null);

      // Builds one template section object. Its shape must match tempDeclarations below, because
      // the template treats every section the same way.
      var sectionCreator = new Func<LocalDefinitionKind, Variable.Persistency, System.Collections.Generic.IEnumerable<Tuple<FbdNode, object>>, bool, object>(
                                                                                                                                                           (kind, persistency, nodes,
                                                                                                                                                            isAbstractNodeForPublicPorts) =>
                                                                                                                                                           {
                                                                                                                                                             // Two entries count as duplicates when their fields
                                                                                                                                                             // compare equal under FieldComparer and their init
                                                                                                                                                             // values are equal.
                                                                                                                                                             var distinctNodes = nodes.Distinct(
                                                                                                                                                               EqualityComparerFactory
                                                                                                                                                                 .Create(nodes, (x, y) => FieldComparer.Current.Equals(x.Item1.FieldDef, y.Item1.FieldDef) && object.Equals(x.Item2, y.Item2), x => FieldComparer.Current.GetHashCode(x.Item1.FieldDef) ^ (x.Item2 ?? string.Empty).GetHashCode()));
                                                                                                                                                             // Retain sections carry no node. Public ports get a
                                                                                                                                                             // fixed id instead of a node id. When attinit is
                                                                                                                                                             // present, an initial value wrapped in parentheses
                                                                                                                                                             // is unwrapped before it is refactored; for example
                                                                                                                                                             // "(1,2)" becomes "1,2".
                                                                                                                                                             return new
                                                                                                                                                                    {
                                                                                                                                                                      kind,
                                                                                                                                                                      isInputs = kind == LocalDefinitionKind.Input,
                                                                                                                                                                      isOutputs = kind == LocalDefinitionKind.Output,
                                                                                                                                                                      hasKeepAttribute = false,
                                                                                                                                                                      hasPersistentAttribute =
                                                                                                                                                                        persistency == Variable.Persistency.Retain,
                                                                                                                                                                      declarations = distinctNodes.Select(
                                                                                                                                                                                                                decl => new
                                                                                                                                                                                                                        {
                                                                                                                                                                                                                          node = persistency != Variable.Persistency.Retain
                                                                                                                                                                                                                                  ? decl.Item1
                                                                                                                                                                                                                                  : null,
                                                                                                                                                                                                                          // needed to differentiate attribute variables
                                                                                                                                                                                                                          id = isAbstractNodeForPublicPorts ? "Public port from inner block" : decl.Item1.GetId().ToString(),
                                                                                                                                                                                                                          field = decl.Item1.FieldDef,
                                                                                                                                                                                                                          type = decl.Item1.FieldDef.Type.ToCDString(),
                                                                                                                                                                                                                          value =
                                                                                                                                                                                                                            RefactorTask.RefactorInitialValue(decl.Item1.FieldDef.Type.Element as Type,
                                                                                                                                                                                                                                                              decl.Item1.FieldDef.InitialValue != null && decl.Item2 != null && decl.Item1.FieldDef.InitialValue[0] == '('?decl.Item1.FieldDef.InitialValue.Substring(1,decl.Item1.FieldDef.InitialValue.Length-2):decl.Item1.FieldDef.InitialValue),
                                                                                                                                                                                                                          attinit = decl.Item2
                                                                                                                                                                                                                        })
                                                                                                                                                                    };
                                                                                                                                                           });

      // Sections are added in a fixed order: non-retain locals by kind, retain locals by kind,
      // non-retain public ports, retain public ports, and the temps last.
      var declarationsLst = new List<object>();

      foreach (var kindGroup in localDeclarations.Where(x => x.Item1.FieldDef.Persistency != Variable.Persistency.Retain).GroupBy(x => x.Item1.FieldDef.Kind))
      {
        declarationsLst.Add(sectionCreator(kindGroup.Key, Variable.Persistency.Auto, kindGroup, false));
      }

      foreach (var kindGroup in localDeclarations.Where(x => x.Item1.FieldDef.Persistency == Variable.Persistency.Retain).GroupBy(x => x.Item1.FieldDef.Kind))
      {
        declarationsLst.Add(sectionCreator(kindGroup.Key, Variable.Persistency.Retain, kindGroup, false));
      }

      // Covers unconnected, visible, non-dynamic ports of call nodes that are marked public and
      // backed by a Variable element. These are exposed as declarations of the generated unit.
      var publicPorts = graph.Ports.Where(p => p.Node.IsCall && p.GetIsVisible() && !p.GetIsDynamicInput() && !p.GetIsDynamicOutput() &&
                                               p.GetConnectedOrNull() == null && p.GetIsPublicInputOutput() && p.Variable != null && p.Variable.Element != null &&
                                               p.Variable.Element is Variable);

      // Adds one section for each orientation group, mapping the orientation to input or output.
      Action<System.Collections.Generic.IEnumerable<IGrouping<PortOrientation, FbdPort>>, Variable.Persistency> sectionPublicCreator = (groupedPortsByPortOrientation, persistency) =>
                                                                                                                                              {
                                                                                                                                                foreach (var portOrientation in groupedPortsByPortOrientation)
                                                                                                                                                {
                                                                                                                                                  var declarationNodesOfTheSameGroup = portOrientation.Select(createDeclarationsNode);
                                                                                                                                                  declarationsLst.Add(sectionCreator(transformOrientationToDefinitionKind(portOrientation.Key), persistency, declarationNodesOfTheSameGroup, true));
                                                                                                                                                }
                                                                                                                                              };

      var outputs = publicPorts.Where(p => ((Variable)p.Variable.Element).VarPersistency != Variable.Persistency.Retain)
                               .GroupBy(p => p.Orientation);

      sectionPublicCreator(outputs, Variable.Persistency.Auto);

      var persistedOutputs = publicPorts.Where(p => ((Variable)p.Variable.Element).VarPersistency == Variable.Persistency.Retain)
                                        .GroupBy(p => p.Orientation);

      sectionPublicCreator(persistedOutputs, Variable.Persistency.Retain);

      var declarations = declarationsLst.AsEnumerable();

      // Temps are always local and carry the keep attribute. For tuple-keyed temps the inferred
      // type of the key's port is used, so generic results get the type chosen above. Port-keyed
      // constant temps keep their declared type.
      var tempDeclarations = new
                             {
                               kind = LocalDefinitionKind.Local,
                               isInputs = false,
                               isOutputs = false,
                               hasKeepAttribute = true,
                               hasPersistentAttribute = false,
                               declarations = constantDecls.Select(p => new
                                                                        {
                                                                          node = (FbdNode)null,
                                                                          id = Guid.Empty,
                                                                          field = (object)p.Value,
                                                                          type = (p.Key is Tuple<FbdPort, FbdNode>) ? getInferredType(((Tuple<FbdPort, FbdNode>)p.Key).Item1).ToCDString() : ((p.Key is Tuple<FbdPort, FbdNode, string>) ? getInferredType(((Tuple<FbdPort, FbdNode, string>)p.Key).Item1).ToCDString() : p.Value.Type.ToCDString()),
                                                                          value = p.Value.InitialValue,
                                                                          attinit = (object)null
                                                                        })
                             };

      // Only added when there are temps. ToArray evaluates the lazy projection now, after
      // inference has finished.
      if (constantDecls.Count > 0)
      {
        var variablesAndAttributes = tempDeclarations.declarations.ToArray().AsEnumerable();

        if (!isCANodeDependable)
        {
          // Rebuilt with the same anonymous type so that the section now holds the materialised
          // list. It is only added when statements will be emitted, since the temps are used only
          // by those statements.
          tempDeclarations = new
                             {
                               kind = LocalDefinitionKind.Local,
                               isInputs = false,
                               isOutputs = false,
                               hasKeepAttribute = true,
                               hasPersistentAttribute = false,
                               declarations = variablesAndAttributes
                             };

          declarations = declarations.Concat(new[] { tempDeclarations });
        }
      }

      // Stays null for any other code unit kind, which also makes "isfun" false.
      string pouKind = null;

      var codeUnitKind = compilationUnitDescription.codeunit.Get<CodeUnitKind>(CodeUnitProperties.CodeUnitKindProperty);

      switch (codeUnitKind)
      {
        case CodeUnitKind.Function:
          pouKind = "function";
          break;
        case CodeUnitKind.FunctionBlock:
          pouKind = "function_block";
          break;
        case CodeUnitKind.Program:
          pouKind = "program";
          break;
      }

      // An empty namespace array is passed to the template as null.
      var ns = compilationUnitDescription.codeunit.Get(CodeUnitProperties.DeclarationReference).GetNamespaceSimplifiedArray();

      string name = compilationUnitDescription.codeunit.GetName().AsIdentifier(true).OptEscapedValue;

      ST4::Antlr4.StringTemplate.Template template_fbdMain = FbdTemplates.TransformationTemplate;

      template_fbdMain.Add("isfun", pouKind == "function");
      template_fbdMain.Add("poukind", pouKind);
      template_fbdMain.Add("name", name);
      template_fbdMain.Add("namespace", ns.Length > 0 ? ns : null);
      template_fbdMain.Add("declarations", declarations);
      // Takes the type of the first retval node.
      template_fbdMain.Add("rettype", graph.Nodes.FirstOrDefault(n => n.GetIsRetVal()).GetVariableType().ToCDString());
      // With unresolved references in the first pass, the body is left out and only declarations
      // are rendered.
      if (!isCANodeDependable)
      {
        template_fbdMain.Add("statements", assignments.ToArray());
      }

      // Set even when validation failed, so PreGenerate always has code to write to the generated
      // file.
      compilationUnitDescription.compunit = new CompilationUnit(compilationUnitDescription.codeunitname,
                                                                template_fbdMain.Render(),
                                                                DefferedExtensions.AsWeakKey(compilationUnitDescription.codeunit));

      // Node ids in their string form, matched against the markers that the template writes after
      // "//". Ids must be unique for ToDictionary.
      var commentsToNodes = graph.Nodes.ToDictionary(n => n.GetId().ToString());

      // SortedList.Add throws on a repeated key, so at most one node marker may appear on a line.
      var codeExtent2NodeMap = new SortedList<int, FbdNode>(graph.Nodes.Count());

      // Lines are counted from 1. The loop stops one character early so that Code[i + 1] stays in
      // range.
      var currentLine = 1;

      for (int i = 0; i < compilationUnitDescription.compunit.Code.Length - 1; i++)
      {
        if (compilationUnitDescription.compunit.Code[i] == '\n')
        {
          currentLine++;
        }
        else if (compilationUnitDescription.compunit.Code[i] == '/' && compilationUnitDescription.compunit.Code[i + 1] == '/')
        {
          // Skips "//" and reads the next 36 characters, the length of a GUID in standard
          // hyphenated form, as a candidate node id.
          i += 2;

          const int guid_strlen = 36;

          string guidAsString = compilationUnitDescription.compunit.Code.Substring(i, guid_strlen);

          FbdNode node = null;

          // Comments that do not match a node are ignored.
          if (commentsToNodes.TryGetValue(guidAsString, out node))
          {
            codeExtent2NodeMap.Add(currentLine, node);
          }

          // Moves past the id; the loop's own increment supplies the last step.
          i += guid_strlen - 1;
        }
      }

      // Stored as two parallel arrays sorted by line number, with weak keys to the nodes.
      FbdModelProperties.CodeExtent2NodeMap.Set(graph, new Tuple<int[], WeakReferenceKey<FbdNode>[]>(codeExtent2NodeMap.Keys.ToArray(), codeExtent2NodeMap.Values.Select(v => DefferedExtensions.AsWeakKey(v)).ToArray()));

      compilationUnitDescription.Need2ndPass = isCANodeDependable;

      return retval;
    }


    /// <summary>
    /// Lazy. It yields the call-result temps declared for a node's ports, taking either only retval
    /// ports or only the other ports.
    /// </summary>
    private static IEnumerable<TemporaryVariableStructure> GetTemporaryVariables(FbdNode node, Dictionary<object, FieldDefinition> constantDecls, bool retVals)
    {
      foreach (var p in node.Ports)
      {
        if (p.GetIsRetVal() != retVals)
        {
          continue;
        }

        FieldDefinition temp;

        var key = Tuple.Create(p, node);
        if (constantDecls.TryGetValue(key, out temp))
        {
          yield return new TemporaryVariableStructure
                       {
                         p = p,
                         temp = temp
                       };
        }
      }
    }

    /// <summary>
    /// Lazy. For each port that has a "lastval" attribute temp, it describes how to compare with
    /// and update the previous value. That includes the assignments in the shared list whose
    /// arguments write into that temp, which are filtered only when enumerated.
    /// </summary>
    private static IEnumerable<LastValsStructure> GetLastVals(FbdNode node, List<StatementStructure> assignments, Dictionary<object, FieldDefinition> constantDecls)
    {
      foreach (var p in node.Ports)
      {
        var key = Tuple.Create(p, node, "lastval");
        var attinst = constantDecls.GetOrDefault(key, null);

        if (attinst != null)
        {
          var t = new LastValsStructure();

          var argKey = Tuple.Create(p, node);
          var inst = constantDecls.GetOrDefault(argKey, null);

          t.attinst = attinst;

          // Prefers the port's call-result temp, then the node's field, then a definition made
          // from its variable reference or its call.
          t.arginst = inst ?? node.FieldDef ?? (node.VariableRef != null
                                                 ? new FieldDefinition(node.VariableRef, LocalDefinitionKind.Local, null)
                                                 : new FieldDefinition(node.Call, LocalDefinitionKind.Local, null));

          // A direct port reference is kept only when there is no temp and the node is not a
          // get/set node. Dynamic output elements map to the node's array port.
          t.argport = inst == null && node.GetSet == null ?
                                                            p.GetIsDynamicOutput()
                                                              ? node.GetDynamicOutputArrayPort()
                                                              : p : null;

          t.argindex = p.GetIndexOrNull();

          t.assignments = assignments.Select(s => new AssignmentStructure
                                                  {
                                                    instance = s.instance,
                                                    iscall = s.iscall,
                                                    isfbcall = s.isfbcall,
                                                    node = s.node,
                                                    args = s.allargs.Where(a => FieldComparer.Current.Equals(a.arginst, attinst)).ToArray()
                                                  })
                                     .Where(gst => gst.args.Length > 0);

          yield return t;
        }
      }
    }

    /// <summary>
    /// Builds an argument that copies a public output port from its node's field. An explicit
    /// isOnChange, which is given for get/set nodes, overrides the port's own write-on-change flag.
    /// </summary>
    private static ArgumentStructure CreatePublicOutputArg(bool? isOnChange, bool isFb, bool isMethod, FbdPort port)
    {
      return new ArgumentStructure
             {
               port = null,
               isonchange = isOnChange ?? (port.Get(FbdModelProperties.WriteOnChange)),
               lastval = null,
               index = null,
               isfb = isFb,
               ismethod = isMethod,
               argconst = null,
               arginst = port.Node.FieldDef,
               argport = port,
               argindex = null,
               isnegated = port != null && port.Setting != null &&
                           port.Setting.Negated
             };
    }

    /// <summary>
    /// Builds one call or assignment description per node. Temps for arguments are declared on the
    /// way. Inputs are used when their variable resolves or the node is not a call, and dynamic
    /// inputs only on built-in functions.
    /// </summary>
    private static StatementStructure[] CreateStatements(FbdGraph graph, Dictionary<object, FieldDefinition> constantDecls,
                                                         List<StatementStructure> assignments, Func<FbdPort, FieldDefinition> declareConstantTemp,
                                                         Func<FbdPort, FbdNode, FieldDefinition> declaresArgTemp,
                                                         Func<FbdPort, FbdNode, string, FieldDefinition> declareAttributeArgTemp, Func<FbdPort, FieldDefinition> publicPortFieldDefCreator)
    {
      var statements = new List<StatementStructure>(graph.Nodes.Count);

      foreach (var node in graph.Nodes)
      {
        var statement = new StatementStructure();

        statement.node = node;

        statement.nodeId = node.GetId();

        statement.iscall = node.Call != null;

        statement.ismethodcall = (node.Call != null) && (node.Call.Element is Method);
        statement.isfbcall = (node.Call != null) && (node.Call.Element is FunctionBlockType);
        statement.isretvalinstance = node.GetIsRetVal();
        // The instance is the node's variable reference, then its field, then its call.
        statement.instance = node.VariableRef ?? node.FieldDef ?? (object)node.Call;

        var allargs = new List<ArgumentStructure>(node.Ports.Count);

        foreach (var port in node.Ports.Where(p => p.IsInputPort == true && ((p.Variable.IsResolved == true) || (!node.IsCall)) && ((p.GetIsDynamicInput() == false) || (node.GetIsBuiltInFunction() == true)))
        )
        {
          var t = new ArgumentStructure();

          var isPublicPort = port.GetIsPublicInputOutput();

          var connectedPort = port.GetConnectedOrNull();

          // An argument is produced in four cases: a connected input whose source is resolved or
          // not a call; a default value on a non-FB call; the dynamic input array port of a non-FB
          // call; or an unconnected public port.
          if ((connectedPort != null && ((connectedPort.Variable.IsResolved == true) || (connectedPort.Node.IsCall == false))) ||
              (port.Setting != null && port.Setting.DefaultValue != null && statement.isfbcall == false) ||
              (statement.iscall == true && statement.isfbcall == false && node.GetDynamicInputArrayPort() == port) ||
              (connectedPort == null && isPublicPort))
          {
            // Only unconnected, non-public inputs with constants may need a temp, and only when
            // the type is structured.
            var tempNeeded =
              (connectedPort != null) || isPublicPort
                ? null
                : declareConstantTemp(port);

            var argconst = (connectedPort != null) || isPublicPort
                             ? null
                             : port.GetPortDefaultValueRefactored(false);

            var argnode = connectedPort?.Node;
            var argtemp = connectedPort != null ? declaresArgTemp(connectedPort, argnode) : null;

            // Write-on-change applies only to connected inputs. Get/set nodes take the flag from
            // the node, other nodes from the port.
            t.isonchange = connectedPort != null && (node.GetSet != null ? node.Get(FbdModelProperties.WriteOnChange) : port.Get(FbdModelProperties.WriteOnChange));

            t.lastval = !t.isonchange
                          ? null
                          : declareAttributeArgTemp(connectedPort, argnode, "lastval");

            // Get/set nodes carry no target port.
            t.port = (node.GetSet != null) ? null : port;
            t.index = null;
            t.isfb = (connectedPort != null) && argnode.IsFunctionBlock;
            t.ismethod = (connectedPort != null) && (argnode.IsCall && argnode.GetDeclaresLocalOrIo());
            t.argconst = argconst;

            // For connected inputs the source is chosen in order: lastval temp, call-result temp,
            // the source node's field, then a definition from its variable reference or call.
            // Unconnected inputs use the public port's declaration or the constant temp, which is
            // null for scalar constants that go through argconst.
            t.arginst = connectedPort != null
                          ? tempNeeded ?? t.lastval ?? argtemp ?? argnode.FieldDef ?? (argnode.VariableRef != null
                                                                                         ? new FieldDefinition(argnode.VariableRef, LocalDefinitionKind.Local, null)
                                                                                         : new FieldDefinition(argnode.Call, LocalDefinitionKind.Local, null))
                          : isPublicPort
                            ? publicPortFieldDefCreator(port)
                            : tempNeeded;


            // A source port is set only when the value is read straight from the source node. That
            // excludes lastval temps, result temps and get/set sources.
            t.argport = connectedPort != null && t.lastval == null && argtemp == null && argnode.GetSet == null
                          ? (connectedPort.GetIsDynamicOutput() ? argnode.GetDynamicOutputArrayPort() : connectedPort)
                          : null;

            t.argindex = connectedPort != null && t.lastval == null && argnode.GetSet == null
                        ? connectedPort.GetIndexOrNull()
                        : null;

            // Negation set on either end of the wire negates the argument.
            t.isnegated = (port != null && port.Setting != null && port.Setting.Negated == true) ||
                          (connectedPort != null && connectedPort.Setting != null && connectedPort.Setting.Negated == true);

            allargs.Add(t);
          }
        }

        statement.allargs = allargs.ToArray();

        // Write-on-change arguments are left out of the plain call arguments. They are handled
        // through lastvals, while allargs still holds every argument.
        statement.args = allargs.Where(arg => !arg.isonchange).ToArray();

        // Evaluated lazily, so the lookup sees result temps declared later while other nodes are
        // processed.
        statement.retval = new Lazy<FieldDefinition>(
                                                     () =>
                                                     {
                                                       return GetTemporaryVariables(node, constantDecls, true).Select(
                                                                                                                      tempVar => tempVar.temp).FirstOrDefault();
                                                     });

        statement.temps = GetTemporaryVariables(node, constantDecls, false);

        statement.lastvals = GetLastVals(node, assignments, constantDecls);

        statements.Add(statement);
      }

      return statements.ToArray();
    }

    /// <summary>
    /// For each non-built-in node with dynamic inputs, it builds an assignment statement that
    /// writes every connected or defaulted element into the node's instance at that element's
    /// index.
    /// </summary>
    private static StatementStructure[] CreateAssignments(FbdGraph graph, Func<FbdPort, FieldDefinition> declareConstantTemp, Func<FbdPort, FbdNode, FieldDefinition> declaresArgTemp)
    {
      var assignments = new List<StatementStructure>(graph.Nodes.Count);

      foreach (var node in graph.Nodes)
      {
        if (node.HasDynamicInput() && node.GetIsBuiltInFunction() == false)
        {
          var t = new StatementStructure();

          t.node = node;

          object instance;
          if (node.VariableRef != null)
          {
            instance = node.VariableRef;
          }
          else if (node.FieldDef != null)
          {
            instance = node.FieldDef;
          }
          else
          {
            // Without a variable or field the instance is a constant temp for the dynamic input
            // array port. This is null unless that port has a setting and a structured type.
            instance = declareConstantTemp(node.GetDynamicInputArrayPort());
          }

          t.instance = instance;

          t.isretvalinstance = node.GetIsRetVal();

          var allargs = new List<ArgumentStructure>(node.Ports.Count);

          foreach (var port in node.Ports)
          {
            if (port.Variable.IsResolved == true && port.IsInputPort == true && port.GetIsDynamicInput())
            {
              var connectedPort = port.GetConnectedOrNull();

              if ((connectedPort != null && connectedPort.Variable.IsResolved == true) ||
                  (port.Setting != null && port.Setting.DefaultValue != null))
              {
                var arg = new ArgumentStructure();

                arg.argport = connectedPort;

                var tempNeeded =
                  connectedPort != null ? null : declareConstantTemp(port);
                var argconst =
                  connectedPort != null ? null : port.GetPortDefaultValueRefactored(false);

                var argnode = connectedPort?.Node;
                var argtemp = connectedPort != null ? declaresArgTemp(connectedPort, argnode) : null;

                // The target port is null for get/set nodes and for temp-backed instances.
                // Otherwise it is the node's dynamic input array port.
                arg.port = node.GetSet != null ? null : node.VariableRef == null && node.FieldDef == null ? null : node.GetDynamicInputArrayPort();

                arg.isonchange = false;
                arg.lastval = null;
                arg.index = port.GetIndexOrNull();
                arg.isfb = (connectedPort != null) && argnode.IsFunctionBlock;
                arg.ismethod = (connectedPort != null) && (argnode.IsCall && argnode.GetDeclaresLocalOrIo());
                arg.argconst = argconst;

                // Uses the same source chain as CreateStatements, without the lastval step,
                // because these assignments never use write-on-change.
                arg.arginst = connectedPort != null
                                ? tempNeeded ?? argtemp ?? argnode.FieldDef ?? (argnode.VariableRef != null
                                                                                  ? new FieldDefinition(argnode.VariableRef, LocalDefinitionKind.Local, null)
                                                                                  : new FieldDefinition(argnode.Call, LocalDefinitionKind.Local, null))
                                : tempNeeded;

                // A dynamic output element maps to the source's dynamic output array port.
                arg.argport = (connectedPort != null && argtemp == null)
                                ? (argnode.GetSet == null ? (connectedPort.GetIsDynamicOutput() ? argnode.GetDynamicOutputArrayPort() : connectedPort) : null)
                                : null;


                arg.argindex = connectedPort != null ? connectedPort.GetIndexOrNull() : null;

                arg.isnegated = (port != null && port.Setting != null && port.Setting.Negated == true) ||
                                (connectedPort != null && connectedPort.Setting != null && connectedPort.Setting.Negated == true);

                allargs.Add(arg);
              }
            }
          }

          t.allargs = allargs.ToArray();

          // There are no write-on-change arguments here, so every argument is a plain argument.
          t.args = t.allargs;

          t.nodeId = node.GetId();

          // Marked as a plain assignment rather than a call, so the template emits no invocation
          // for it.
          t.iscall = false;

          t.isfbcall = false;

          t.ismethodcall = false;

          t.retval = new Lazy<FieldDefinition>(() => null);

          t.temps = new TemporaryVariableStructure[0];

          t.lastvals = new LastValsStructure[0];

          assignments.Add(t);
        }
      }

      return assignments.ToArray();
    }

    /// <summary>
    /// Builds a build-message entry for the project. The sub-item is the unit's code unit, or the
    /// node's CodeUnit when no unit is given. When a node is given it is attached as a weak key, so
    /// the message can point back to the node.
    /// </summary>
    private static CommonTraceEntryContent GenerateTraceEntry(BuildTaskParameters buildParameters, CompilationUnitDescription compilationUnitDescription, FbdNode node, string message, params object[] args)
    {
      var subitem = compilationUnitDescription != null ? compilationUnitDescription.codeunit : node?.CodeUnit;

      var traceEntry = new CommonTraceEntryContent
      {
        Item = buildParameters.Project,
        SubItems = new[] { subitem },
        Message = SH.Format(message, args),
        Column = 0,
        Line = 0,
        File = null,
        Code = 0x100000
      };

      if (node != null)
      {
        traceEntry.Set(FbdModelProperties.AssociatedNode, DefferedExtensions.AsWeakKey(node));
      }

      return traceEntry;
    }

    /// <summary>
    /// Builds a statement for each public output port. Each one copies the port's value into the
    /// port's public declaration, using a synthetic node and an empty node id. Write-on-change
    /// outputs get null plain arguments and are carried only in allargs.
    /// </summary>
    private static StatementStructure[] CreatePublicOutputPortsStatements(FbdGraph graph, Func<FbdPort, FieldDefinition> publicPortFieldDefCreator)
    {
      var statements = new List<StatementStructure>(graph.Nodes.Count);

      foreach (var node in graph.Nodes)
      {
        bool? isOnChange = null;
        bool isFb = node.IsFunctionBlock;
        bool isMethod = node.IsCall && node.GetDeclaresLocalOrIo();

        // For get/set nodes the node's own write-on-change flag overrides the flags on its ports.
        if (node.GetSet != null)
        {
          isOnChange = node.Get(FbdModelProperties.WriteOnChange);
        }

        foreach (var p in node.Ports)
        {
          if (p.IsOutputPort && p.GetIsPublicInputOutput())
          {
            var outPort = new StatementStructure();

            var fieldDef = publicPortFieldDefCreator(p);

            outPort.node = new FbdNode { FieldDef = fieldDef };

            outPort.nodeId = Guid.Empty;
            outPort.instance = fieldDef;
            outPort.iscall = false;
            outPort.isfbcall = false;
            outPort.ismethodcall = false;
            outPort.isretvalinstance = false;
            var outArg = CreatePublicOutputArg(isOnChange, isFb, isMethod, p);
            outPort.allargs = new[] { outArg };
            outPort.args = outArg.isonchange
                             ? null
                             : new[] { outArg };

            // Unlike the other statement builders, this leaves retval null instead of a Lazy that
            // yields null.
            outPort.retval = null;
            outPort.temps = new TemporaryVariableStructure[0];
            outPort.lastvals = new LastValsStructure[0];

            statements.Add(outPort);
          }
        }
      }

      return statements.ToArray();
    }
  }
}
