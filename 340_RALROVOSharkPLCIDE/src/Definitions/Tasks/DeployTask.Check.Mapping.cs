/*
 * Checks the datapoint mappings of the controller's enabled channels and devices and records the
 * results on the shared deploy parameters. It works in two passes. The first walks channel, device
 * and datapoint, rejecting duplicate names at each level and adding one binding per datapoint to
 * param.Bindings. The second walks those bindings: it resolves each datapoint's effective type and
 * optional transformation, type-checks the forward and reverse directions, and resolves the user's
 * mapped variables against a symbol table combined from all run projects. Failures set
 * param.ContainsError, which this method also tests on entry, and both passes advance the task's
 * progress.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
    using RALROVO.ApplicationModel.Data;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Collections;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.Compiler.Backend;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.Compiler.Utilities;
    using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
    using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static partial class DeployTask {
        /// <summary>
        /// Check:
        /// - mapping type
        /// - mapping transformations
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckMapping", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SerializeProjectCollection", 403)]
        static void CheckMapping(DeployTaskParameters param, IEnumerable<Tuple<object, CompoundTable>> runProjects) {
            // If an earlier step already flagged an error, nothing is checked or bound here.
            if (param.ContainsError) {
                return;
            }

            // Hints for the untransformed case. The first and third entries are identical, as are
            // the second and fourth. Each pair differs only in which format argument is reported
            // as the datapoint's type.
            string[] BidirectionalTypeErrorHints = {
                GT._("datapoint's type is '{0}' and the mapped variable has incompatible type '{1}'"),
                GT._("datapoint's type is '{1}' and the mapped variable has incompatible type '{0}'"),
                GT._("datapoint's type is '{0}' and the mapped variable has incompatible type '{1}'"),
                GT._("datapoint's type is '{1}' and the mapped variable has incompatible type '{0}'"),
            };

            // Hints for the transformed case; each text says where in the chain the mismatch lies:
            // datapoint, transformation input or output, or mapped variable.
            string[] ReverseTypeErrorHints = {
                GT._("datapoint's type is '{0}' and the forward transformation's input variable has the type '{1}'"),
                GT._("datapoint's type is '{1}' and the reverse transformation's output variable has the type '{0}'"),
                GT._("forward transformation's output type is '{0}' and the mapped variable has incompatible type '{1}'"),
                GT._("reverse transformation's input type is '{1}' and the mapped variable has incompatible type '{0}'"),
            };

            // One parent over every run project's table, so FindAny can locate a mapped variable
            // in whichever project declares it.
            var wholeTable = new CompoundTable();
            wholeTable.Children.AddRange(runProjects.Select(x => x.Item2));

            // Progress budget: the channel pass adds 33 in total, split per channel, and the
            // binding pass adds up to 66, split per binding. For example, 3 channels add 11 each
            // and 12 bindings add 5.5 each.
            const double taskProportion = 33;
            // This is the same collection as param.Bindings, so it sees the bindings added below,
            // and its count is read only after the first pass has filled it.
            var bindings = param.Bindings;

            // Only enabled channels count; disabled ones get no bindings and are left out of the
            // duplicate-name check.
            var channels = param.Controller.Children.WhereIsItem<object>("channel").OfType<Item>().Where(x => ItemProperties.EnabledProperty.Get(x)).ToArray();

            // Same-named channels could produce identical qualified hardware names, so the whole
            // check stops here.
            if (channels.Select(c => c.GetName()).Distinct().Count() != channels.Count()) {
                EmitError(param.Controller, null, GT._("Duplicate channel names found"));
                param.ContainsError = true;
                return;
            }

            {
                //[Variable] = { List DatapointsForward, List DatapointsReverse }
                Dictionary<Variable, Tuple<List<Item>, List<Item>>> usedVariables;
                foreach (var channel in channels) {
                    var channelName = channel.GetName();
                    var devices = channel.Children.WhereIsItem<object>("device").OfType<Item>().Where(x => ItemProperties.EnabledProperty.Get(x)).ToArray();
                    // A device name clash ends the whole method, unlike a datapoint clash below.
                    if (devices.Select(c => c.GetName()).Distinct().Count() != devices.Count()) {
                        EmitError(param.Controller, channel.Yield().ToArray(), GT._("Error in {0} structure: found duplicit device names"), channel);
                        param.ContainsError = true;
                        return;
                    }

                    foreach (var device in devices) {
                        var deviceName = device.GetName();
                        // Datapoints are not filtered by their enabled state, unlike channels and
                        // devices.
                        var physlocations = device.Children.WhereIsItem<object>("datapoint").OfType<Item>().ToArray();
                        // Continuing skips only this device, whose datapoints get no binding;
                        // other devices are still collected while the error flag stays set.
                        if (physlocations.Select(c => c.GetName()).Distinct().Count() != physlocations.Count()) {
                            EmitError(param.Controller, new[] { channel, device }, GT._("error in {0} structure: found duplicit datapoint names"), deviceName);
                            param.ContainsError = true;
                            continue;
                        }

                        foreach (var physlocation in physlocations) {
                            var physlocName = physlocation.GetName();
                            // Qualified hardware names built from the channel, device and
                            // datapoint path, in unescaped and escaped form, plus a full name with
                            // an extra leading "HW_hidden" segment.
                            var binding = new DeployTaskParameters.DataPointBinding {
                                HwVariableUnescaped = DeployDefinitions.GetFqVariableNameU(channelName, deviceName, physlocName),
                                HwVariable = DeployDefinitions.GetFqVariableName(channelName, deviceName, physlocName),
                                HwVariableFullName = DeployDefinitions.GetFqVariableName("HW_hidden", channelName, deviceName, physlocName),
                            };
                            param.Bindings.Add(physlocation, binding);
                        }
                    }
                    // Added once per channel even when one of its devices was skipped.
                    TaskInstance.Current.CompletionStatus += taskProportion / channels.Length;
                }

                var bifSymbolTable = SymbolTable.BaseLibrary;
                usedVariables = new Dictionary<Variable, Tuple<List<Item>, List<Item>>>();

                foreach (var binding in bindings) {
                    var datapointItem = binding.Key; // item
                    var dpBinding = binding.Value;

                    // Device and datapoint, attached to every diagnostic for this binding.
                    var refChain = new[] { datapointItem.Parent as Item, datapointItem, };
                    CheckDatapointGroup(datapointItem, dpBinding, param, refChain);
                    CheckDataPointType(datapointItem, dpBinding, param, refChain);

                    // The effective type is stored even when null; a null type skips the binding
                    // and adds no message at this point.
                    var dataPointType = dpBinding.EffectiveType = SolutionRules.GetDataPointEffectiveType(datapointItem);
                    if (dataPointType == null) {
                        param.ContainsError = true;
                        continue;
                    }

                    var mappingVars = DataPointProperties.MappingDefinition.Get(datapointItem).ToArray();
                    var revMappingVars = DataPointProperties.RevMappingDefinition.Get(datapointItem).ToArray();
                    var transformation = DataPointProperties.TransformParametersProperty.Get(datapointItem);
                    var sourceTransformation = transformation.Transformation;

                    // Duplicates are reported but processing continues with the distinct lists, so
                    // each variable is bound at most once per direction.
                    var distinctMappingVars = mappingVars.Distinct().ToArray();
                    var distinctRevMappingVars = revMappingVars.Distinct().ToArray();

                    if (distinctMappingVars.Length != mappingVars.Length || distinctRevMappingVars.Length != revMappingVars.Length) {
                        EmitError(param.Controller, refChain, GT._("Duplicate variable mappings found"));
                        param.ContainsError = true;
                    }
                    // Name for the datapoint side of the type check; a datapoint "Temp" gives
                    // "TempHW".
                    var mergedType = datapointItem.GetName() + "HW";

                    var typeCheckDef = new TypeCheckDefinition();

                    if (!transformation.IsIdentity) {
                        var transform = SolutionRules.GetTransform(transformation.Transformation);
                        // An unresolved transform skips the binding, leaving its conversions and
                        // mapped variables unset.
                        if (transform == null) {
                            param.ContainsError = true;
                            EmitError(param.Controller, refChain, GT._("Datapoint has set as a transformation an object '{0}' which is either unresolved or it is not a transform"), transformation.Transformation.GetFullNamePlain());
                            continue;
                        }

                        var transformationTypes = dpBinding.TransformationTypes = SolutionRules.GetTransformTypes(transform);

                        var transformationInputType = transformationTypes?.Item1;
                        var transformationOutputType = transformationTypes?.Item2;

                        var symName = transformation.Transformation.Element.NameIdentifier.Value;
                        dpBinding.Transformation = transformation;

                        // Three (type, name) pairs: the datapoint, the transform input and the
                        // transform output. A transform symbol "Scale" gives "Scale_IN" and
                        // "Scale_OUT".
                        typeCheckDef.Assign(dataPointType, mergedType, transformationInputType, symName + "_IN", transformationOutputType, symName + "_OUT");
                        typeCheckDef.Hints = ReverseTypeErrorHints;
                        // Conversions between the datapoint type and the transform input type, one
                        // for each direction.
                        dpBinding.Conversion = MakeConversionName(dataPointType, transformationInputType); // forward type conversion
                        dpBinding.RevConversion = MakeConversionName(transformationInputType, dataPointType); // reverse type conversion

                        var versionStatus = sourceTransformation.GetStatus();
                        // Obsolete only warns. Unsupported and Broken set the error flag, but the
                        // type checks below still run, so further diagnostics can follow. Other
                        // statuses are accepted silently.
                        switch (versionStatus) {
                            case LibraryElementStatus.Obsolete: {
                                    EmitWarning(param.Controller, refChain, GT._("{0} transformation is used and should be manually replaced with a newer version."), versionStatus.GetLocalized());
                                    break;
                                }
                            case LibraryElementStatus.Unsupported:
                            case LibraryElementStatus.Broken: {
                                    param.ContainsError = true;
                                    EmitError(param.Controller, refChain, GT._("{0} transformation is used and must be manually replaced with a newer version."), versionStatus.GetLocalized());
                                    break;
                                }
                        }
                    }
                    else {
                        // Without a transformation, all three pairs are the datapoint itself, so
                        // mapped variables are compared directly against the datapoint type.
                        typeCheckDef.Assign(dataPointType, mergedType, dataPointType, mergedType, dataPointType, mergedType);
                        typeCheckDef.Hints = BidirectionalTypeErrorHints;
                    }

                    // Forward check of the chain; if it fails, neither direction's variables are
                    // bound. Each mapped name is resolved, dropped if missing or incompatible
                    // (with diagnostics), and paired with a conversion from the chain's output
                    // type to the variable's type. ToArray runs this lazy pipeline once, so each
                    // diagnostic is emitted once.
                    if (typeCheckDef.Check(param, bifSymbolTable, refChain, true, transformation.IsIdentity)) {
                        // mapping of variables
                        var fwdMapped = distinctMappingVars.Select(var => { var ident = MakeSTInnerIdentifier(var); return new { variable = wholeTable.FindAny<Variable>(SymbolTable.DefaultScopes, ident), var, Identifier = ident }; })
                            .Where(varDef => VariableExistsHelper(param, refChain, varDef.variable, varDef.Identifier.Value))
                            .Where(varDef => typeCheckDef.Check(param, bifSymbolTable, refChain, true, transformation.IsIdentity, varDef.variable.Type, varDef.var))
                            .Select(varDef => Tuple.Create(varDef.variable, MakeConversionName(typeCheckDef.Output.Type, varDef.variable.Type)))
                            .ToArray();

                        // Three views of the same forward result: escaped name with conversion,
                        // escaped name alone, and the variable itself.
                        dpBinding.MappedWithConversion = fwdMapped.Select(x => new Tuple<string, string>(x.Item1.FullNameIdentifier.CanonicalForm.EscapedValue, x.Item2)).ToArray();
                        dpBinding.FwdUserMappedVariableFqNames = fwdMapped.Select(x => x.Item1.FullNameIdentifier.CanonicalForm.EscapedValue).ToArray();
                        dpBinding.FwdUserMappedVariables = fwdMapped.Select(x => x.Item1).ToArray();
                        // The reverse direction is checked only after the forward one passes. Its
                        // conversions go from the variable's type to the chain's output type, the
                        // opposite of forward.
                        if (typeCheckDef.Check(param, bifSymbolTable, refChain, false, transformation.IsIdentity)) {
                            var revMapped = distinctRevMappingVars.Select(var => new { var, variable = wholeTable.FindAny<Variable>(SymbolTable.DefaultScopes, MakeSTInnerIdentifier(var)) })
                                .Where(a => VariableExistsHelper(param, refChain, a.variable, MakeSTInnerIdentifier(a.var).Value))
                                .Where(a => typeCheckDef.Check(param, bifSymbolTable, refChain, false, transformation.IsIdentity, a.variable.Type, a.var))
                                .Select(a => new { fc = a, conversion = MakeConversionName(a.variable.Type, typeCheckDef.Output.Type) })
                                .Select(a => Tuple.Create(a.fc.variable, a.conversion))
                                .ToArray();

                            dpBinding.RevMappedWithConversion = revMapped.Select(x => new Tuple<string, string>(x.Item1.FullNameIdentifier.CanonicalForm.EscapedValue, x.Item2)).ToArray();
                            dpBinding.RevUserMappedVariableFqNames = revMapped.Select(x => x.Item1.FullNameIdentifier.CanonicalForm.EscapedValue).ToArray();
                            dpBinding.RevUserMappedVariables = revMapped.Select(x => x.Item1).ToArray();

                            // Usage is recorded only for bindings whose forward and reverse checks
                            // both passed.
                            foreach (var v in dpBinding.FwdUserMappedVariables) {
                                usedVariables.GetCreate(v, () => Tuple.Create(new List<Item>(), new List<Item>())).Item1.Add(datapointItem);
                            }
                            foreach (var v in dpBinding.RevUserMappedVariables) {
                                usedVariables.GetCreate(v, () => Tuple.Create(new List<Item>(), new List<Item>())).Item2.Add(datapointItem);
                            }
                            // Bindings that fail earlier add no progress, so the total can end
                            // below 99.
                            TaskInstance.Current.CompletionStatus += (2 * taskProportion) / bindings.Count();
                        }
                    }
                }

                // Only a warning when one variable is fed by several datapoints in the same
                // direction. Forward and reverse lists are counted separately, so one forward and
                // one reverse mapping give no warning.
                foreach (var variable in usedVariables) {
                    if (variable.Value.Item1.Count > 1) {
                        EmitWarning(param.Controller, null, GT._("The variable '{0}' is mapped multiple times to {1}."), variable.Key.FullNameIdentifier.OptEscapedValue, string.Join(", ", variable.Value.Item1.Select(i => i.GetName())));
                    }
                    if (variable.Value.Item2.Count > 1) {
                        EmitWarning(param.Controller, null, GT._("The variable '{0}' is mapped multiple times to {1}."), variable.Key.FullNameIdentifier.OptEscapedValue, string.Join(", ", variable.Value.Item2.Select(i => i.GetName())));
                    }
                }

                // The count covers every binding, including those skipped after errors.
                EmitTrace(param.Controller, GT._("Mapped variables statistics: \n\tCount - {0}"), param.Bindings.Count);
            }
        }
    }
}
