/*
 * Finds every alarm point reachable from the variables of the programs a controller's tasks run,
 * and can also locate each one in the parsed VM image. FindAlarmPoints walks those variables and
 * asks MapAlarmPoints to classify each variable's type. MapAlarmPoints recurses through arrays,
 * function blocks and structures and builds the relative paths (index operators, .field, .base)
 * that lead to AlarmPoint structures. One alarmMap dictionary per FindAlarmPoints call is passed
 * through all recursive calls, keyed by type, and GetElementIndexes supplies array index tuples.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Interface;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel.Interface;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using SectionMapKey = RALROVO.SharkPLC.IDE.Definitions.CompilationModel.SectionMapKey;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class AlarmHelpers
    {
        /// <summary>
        /// Full name of the structure type that counts as an alarm point; MapAlarmPoints compares
        /// each structure's FullNameIdentifier against it with Equals.
        /// </summary>
        public static IIdentifier AlarmPointIdentifier = CasePreservingCompoundIdentifier.Create(new[]
            {
            "Alarms", "v1_0", "AlarmPoint"
        },
            false
        );

        /// <summary>
        /// Per-type result stored in alarmMap. IsAlarmPoint is true only for the AlarmPoint
        /// structure itself, and then AlarmPoints is empty; for other types AlarmPoints holds the
        /// paths, relative to a value of that type, that lead to alarm points. MapAlarmPoints never
        /// leaves AlarmPoints null.
        /// </summary>
        private struct AlarmPointMeta
        {
            public bool IsAlarmPoint;
            public IIdentifier[] AlarmPoints;
        }

        /// <summary>
        /// Yields every index tuple of a multi-dimensional array in row-major order, the last
        /// dimension changing fastest. For dimensions [1..2, 0..1] the count is 2 * 2 = 4 and the
        /// tuples are [1,0], [1,1], [2,0], [2,1].
        /// </summary>
        private static IEnumerable<int[]> GetElementIndexes (ArrayType.Dimension[] dimensions)
        {
            int[] current = new int[dimensions.Length];
            int count = dimensions[0].HighIndex + 1 - dimensions[0].LowIndex;
            for (int i = 0; i < current.Length; i++)
            {
                current[i] = dimensions[i].LowIndex;
                if (i > 0)
                {
                    count *= dimensions[i].HighIndex + 1 - dimensions[i].LowIndex;
                }
            }

            int end = current.Length - 1;
            for (int itr = 0; itr < count; itr++)
            {
                // Carry step: an index past its high bound is reset to its low bound and the index
                // to its left is incremented; from [1,2] in the example, this gives [2,0].
                int j = end;
                while (current[j] > dimensions[j].HighIndex)
                {
                    current[j] = dimensions[j].LowIndex;
                    j--;

                    // The first dimension has no index to its left, so carrying stops instead of
                    // pushing it past its high bound.
                    if (j == 0 && current[j] + 1 > dimensions[j].HighIndex)
                    {
                        break;
                    }

                    current[j]++;
                }

                // A copy is yielded because current keeps changing after the yield; callers that
                // hold earlier tuples would otherwise see them change.
                yield return current.ToArray();
                current[end]++;
            }
        }

        /// <summary>
        /// Returns one AlarmImageDefinition per alarm point: a variable whose type is the
        /// AlarmPoint structure gets one entry with no field path, and any other variable gets one
        /// entry per path from MapAlarmPoints. With fillUidsAndOffsets set, entries also get VmInfo
        /// where the section map and parsed image allow it; otherwise VmInfo stays null. A
        /// controller without task definitions yields an empty list.
        /// </summary>
        public static List<AlarmImageDefinition> FindAlarmPoints (RALROVO.ApplicationModel.Infrastructure.Document.Item controller, bool fillUidsAndOffsets = false)
        {
            var result = new List<AlarmImageDefinition>();
            var tasks = ControllerProperties.TaskDefinition.Get(controller);

            if (tasks != null)
            {
                // Distinct keeps a program once even when several tasks run it, so its variables
                // are not reported twice.
                var programs = tasks
                    .SelectMany(task => task.ProgramsToRun)
                    .Select(reference => reference.Element)
                    .OfType<Program>()
                    .Distinct()
                    .ToArray();

                var alarmMap = new Dictionary<Compiler.STLib.Type, AlarmPointMeta>();
                for (int i = 0; i < programs.Length; i++)
                {
                    for (int j = 0; j < programs[i].Children.Count; j++)
                    {
                        var program = programs[i].Children[j];
                        if (program is Variable variable) {
                            var varModel = VariableManager.Current.Get(variable.FullNameIdentifier);
                            // Variables that have no model in VariableManager are skipped, because
                            // each definition is built around that model.
                            if (varModel is null) continue;

                            var alarmPointMeta = alarmMap.GetCreate(variable.Type, () => MapAlarmPoints(variable.Type, alarmMap));
                            if (alarmPointMeta.IsAlarmPoint)
                                result.Add(new AlarmImageDefinition(varModel, null, null));
                            else if (alarmPointMeta.AlarmPoints.Length != 0)
                            {
                                for (int k = 0; k < alarmPointMeta.AlarmPoints.Length; k++)
                                    result.Add(new AlarmImageDefinition(varModel, alarmPointMeta.AlarmPoints[k], null));
                            }
                        }
                    }
                }
            }

            if (fillUidsAndOffsets)
            {
                var sectionMap = CompilationProperties.SectionMapProperty.Get(controller);

                if (CompilationProperties.ParsedVmImageProperty.Get(controller) != null)
                {
                    for (int i = 0; i < result.Count; i++)
                    {
                        // The section is looked up for VariableParentOrSelf of the model's
                        // element, and the entry's field path is then resolved against that
                        // section's type.
                        var var = result[i].VarModel.Element.VariableParentOrSelf;
                        var identifier = var.FullNameIdentifier;

                        var sectionMapKey = var.GetSectionMapKey();
                        VariableSection varSection = null;
                        ProgramPartSection tmpSection;
                        if (sectionMap.TryGetValue(sectionMapKey, out tmpSection))
                        {
                            // Only VariableSection entries are used; a missing key or another kind
                            // of section leaves this entry's VmInfo null.
                            varSection = tmpSection as VariableSection;
                        }

                        if (varSection != null)
                        {
                            // No field path means the variable itself is the alarm point, so it
                            // sits at offset 0 and uses the section's own type.
                            if (result[i].FieldPath == null)
                            {
                                var vmInfoDefinition = new AlarmVmInfoDefinition(varSection, 0, varSection.Type);
                                result[i].VmInfo = vmInfoDefinition;
                            }
                            else if (Image.TryCalculateOffsetByPath(result[i].FieldPath, varSection.Type, out var offset, out var levels, out var dataTypeSection))
                            {
                                // Reached only when TryCalculateOffsetByPath succeeded; if it
                                // fails, the entry keeps a null VmInfo.
                                var vmInfoDefinition = new AlarmVmInfoDefinition(varSection, offset, dataTypeSection);
                                result[i].VmInfo = vmInfoDefinition;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Classifies a type recursively: arrays, function blocks and structures are searched for
        /// members of the AlarmPoint structure type, and every other type yields no alarm points.
        /// Nested types are fetched through alarmMap.GetCreate with a recursive factory, so one
        /// dictionary serves every level.
        /// </summary>
        private static AlarmPointMeta MapAlarmPoints (Compiler.STLib.Type type, Dictionary<Compiler.STLib.Type, AlarmPointMeta> alarmMap)
        {
            if (type is ArrayType arrayType)
            {
                List<IIdentifier> alarmPoints = null;

                var elemementType = arrayType.ElementType;
                var elementAlarmPoint = alarmMap.GetCreate(elemementType, () => MapAlarmPoints(elemementType, alarmMap));

                // Only arrays whose element holds alarm points get paths. ARRAY[1..2] OF
                // AlarmPoint yields [1] and [2]; an element type with the path .a yields [1].a and
                // [2].a.
                if (elementAlarmPoint.IsAlarmPoint || elementAlarmPoint.AlarmPoints.Length != 0)
                {
                    alarmPoints = new List<IIdentifier>();

                    foreach (var index in GetElementIndexes(arrayType.Dimensions))
                    {
                        var arrayOperator = new ArrayOperator(index);

                        if (elementAlarmPoint.IsAlarmPoint)
                            alarmPoints.Add(CasePreservingCompoundIdentifier.Create(new object[] {
                                arrayOperator
                            }, false));

                        for (int i = 0; i < elementAlarmPoint.AlarmPoints.Length; i++)
                            alarmPoints.Add(CasePreservingCompoundIdentifier.Create(new object[] {
                                arrayOperator,
                                elementAlarmPoint.AlarmPoints[i]
                            }, false));
                    }
                }

                // An array is never itself an alarm point; every one of its paths starts with an
                // index operator.
                return new AlarmPointMeta
                {
                    IsAlarmPoint = false,
                    AlarmPoints = alarmPoints?.ToArray() ?? System.Array.Empty<IIdentifier>()
                };
            }

            if (type is FunctionBlockType fbType)
            {
                List<IIdentifier> alarmPoints = new List<IIdentifier>();

                // Paths found in SuperBlockOrigType are prefixed with .base; only its AlarmPoints
                // list is used here.
                if (fbType.SuperBlock != null)
                {
                    var superBlock = fbType.SuperBlockOrigType;
                    var superBlockMap = alarmMap.GetCreate(superBlock, () => MapAlarmPoints(fbType.SuperBlockOrigType, alarmMap));
                    if (superBlockMap.AlarmPoints.Length != 0)
                    {
                        var superBlockId = CanonicalIdentifier.Create("base");
                        for (int i = 0; i < superBlockMap.AlarmPoints.Length; i++)
                            alarmPoints.Add(CasePreservingCompoundIdentifier.Create(new object[] {
                                PointCompoundOperator.GetOrCreate(),
                                superBlockId,
                                superBlockMap.AlarmPoints[i]
                            }, false));
                    }
                }

                // Each variable contributes .name when its type is the AlarmPoint structure, or
                // .name followed by each nested path otherwise.
                foreach (var variable in fbType.Variables)
                {
                    var variableMap = alarmMap.GetCreate(variable.Type, () => MapAlarmPoints(variable.Type, alarmMap));

                    if (variableMap.IsAlarmPoint)
                    {
                        alarmPoints.Add(CasePreservingCompoundIdentifier.Create(new object[] {
                            PointCompoundOperator.GetOrCreate(),
                            variable.NameIdentifier
                        }, false));
                    }
                    else if (variableMap.AlarmPoints.Length != 0)
                    {
                        for (int i = 0; i < variableMap.AlarmPoints.Length; i++)
                        {
                            alarmPoints.Add(CasePreservingCompoundIdentifier.Create(new object[] {
                                PointCompoundOperator.GetOrCreate(),
                                variable.NameIdentifier,
                                variableMap.AlarmPoints[i]
                            }, false));
                        }
                    }
                }
                return new AlarmPointMeta { AlarmPoints = alarmPoints.Count > 0 ? alarmPoints.ToArray() : System.Array.Empty<IIdentifier>(), };
            }

            if (type is StructureType structType)
            {
                var alarmPoints = new List<IIdentifier>();

                // The AlarmPoint structure is the base case of the recursion and returns before
                // its own fields are examined.
                if (structType.FullNameIdentifier.Equals(AlarmPointIdentifier))
                    return new AlarmPointMeta
                    {
                        IsAlarmPoint = true,
                        AlarmPoints = System.Array.Empty<IIdentifier>()
                    };

                // Fields are handled like function block variables; the structure's result leaves
                // IsAlarmPoint false.
                foreach (var field in structType.Fields)
                {
                    var fieldMap = alarmMap.GetCreate(field.Type, () => MapAlarmPoints(field.Type, alarmMap));

                    if (fieldMap.IsAlarmPoint)
                    {
                        alarmPoints.Add(CasePreservingCompoundIdentifier.Create(new object[] {
                            PointCompoundOperator.GetOrCreate(),
                            field.NameIdentifier
                        }, false));
                    }
                    else if (fieldMap.AlarmPoints.Length != 0)
                    {
                        for (int i = 0; i < fieldMap.AlarmPoints.Length; i++)
                        {
                            alarmPoints.Add(CasePreservingCompoundIdentifier.Create(new object[] {
                                PointCompoundOperator.GetOrCreate(),
                                field.NameIdentifier,
                                fieldMap.AlarmPoints[i]
                            }, false));
                        }
                    }
                }

                return new AlarmPointMeta { AlarmPoints = alarmPoints.Count > 0 ? alarmPoints.ToArray() : System.Array.Empty<IIdentifier>(), };
            }
            else return new AlarmPointMeta { IsAlarmPoint = false, AlarmPoints = System.Array.Empty<IIdentifier>() };
        }
    }
}
