using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The refactoring engine, written from its callers (the refactor command, the rename dialogs, Make
    /// Initial Value, simple mode) and from the tasks the editors hang on it (337's text, 369's FBD, 330's history,
    /// the HMI and mapping editors, this module's metadata). One request (a tree of chunks) runs as a bundle of
    /// six steps, each a task id the modules add their parts to: PrePrepare (start: the request; the editors give
    /// further chunks to take along), Prepare (one tree, each chunk linked to its project and code unit and given
    /// what it resolves to: a project's old name, a code unit's old full name, a variable's new reference and its
    /// instances' metadata keys), Check (the editors: chunks whose target they don't find, dropped), CreateUnits
    /// (the code units the request asks for), PerformChanges (the editors rewrite their documents) and
    /// ReflectChanges (what follows: projects and code units renamed here, metadata moved). The bundle's result is
    /// every item changed.
    /// </summary>
    public static class RefactorTask
    {
        public const string PrePrepareTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrePrepareTask";
        public const string PrepareTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask";
        public const string CheckTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCheckTask";
        public const string CreateUnitsTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask";
        public const string PerformChangesTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask";
        public const string ReflectChangesTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorReflectChangesTask";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, IEnumerable<Item>, RefactorChunk> RefactorBundle =
            new TaskBundleDefinition<TaskBundleParameters, IEnumerable<Item>, RefactorChunk>(PrePrepareTask, ReflectChangesTask);

        [Task(PrePrepareTask)]
        private static IEnumerable<RefactorChunk> PrePrepare(RefactorChunk chunk) => new[] { chunk };

        /// <summary>The request with the chunks the editors added (one compound over them all where there are any).</summary>
        [Task(PrepareTask, PrePrepareTask)]
        private static RefactorChunk Prepare(IEnumerable<RefactorChunk> chunks)
        {
            var all = chunks.Where(c => c != null).Distinct().ToArray();
            var root = all.Length == 1 ? all[0] : new CompoundRefactorChunk().AddChildren(all);
            GlobalContext.UIContext.SendInContext(_ => Resolve(root, null, null, new Dictionary<Item, CodeUnitRefactorChunk>()));
            return root;
        }

        /// <summary>This module checks nothing of its own: the editors' checks give the chunks to drop.</summary>
        [Task(CheckTask, PrepareTask)]
        private static IEnumerable<RefactorChunk> Check(RefactorChunk root) => new RefactorChunk[0];

        /// <summary>Drops what the checks did not find and makes the code units asked for (a unit of that name in the project serves).</summary>
        [Task(CreateUnitsTask, PrepareTask, CheckTask)]
        private static IEnumerable<Item> CreateUnits(RefactorChunk root, IEnumerable<RefactorChunk> notFound)
        {
            if (TaskInstance.Current.SomeFailed())
                return new Item[0];

            var dropped = new HashSet<RefactorChunk>(notFound.Where(c => c != null));
            foreach (var chunk in root.DescendantsAndSelf().Where(c => c != null && !c.Children.IsReadOnly).ToArray())
                foreach (var child in chunk.Children.Where(dropped.Contains).ToArray())
                    chunk.Children.Remove(child);

            var created = new List<Item>();
            GlobalContext.UIContext.SendInContext(_ =>
            {
                foreach (var unit in root.DescendantsAndSelf().OfType<CodeUnitRefactorChunk>().Where(c => c.Original == null))
                {
                    var project = unit.ProjectChunk?.Refactored?.Element;
                    if (project == null || string.IsNullOrEmpty(unit.FullName))
                    {
                        EmitTrace(unit, GT._("{0} code unit refactor chunk has no project to be created in"), unit.Id);
                        TaskInstance.Current.SetFailedIf(true);
                        continue;
                    }

                    GetCreateUnit(project, unit, created);
                }
            });
            return created;
        }

        /// <summary>The project's code unit of the chunk's name (the last part of its full name), made when there is none.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetCreateUnit(Item project, CodeUnitRefactorChunk unit, List<Item> created)
        {
            var name = unit.FullName.Split('/').Last();
            var item = project.Descendants().WhereIsItem("codeunit").OfType<Item>().FirstOrDefault(cu => cu.GetName() == name);
            if (item == null)
            {
                var definition = new List<object>
                {
                    ItemProperties.NameProperty, name,
                    CodeUnitProperties.CodeUnitKindProperty, unit.Kind ?? CodeUnitKind.Mixed,
                    CodeUnitProperties.CodeUnitLanguageTypeProperty, unit.ImplementationLanguage ?? "st"
                };
                if (!string.IsNullOrEmpty(unit.DefaultNamespace))
                    definition.AddRange(new object[] { CodeUnitProperties.CodeUnitNamespaceProperty, unit.DefaultNamespace });
                item = FactoryPrototype.Create("codeunit", definition.ToArray()).Instantiate<Item>();
                project.Children.Add(item);
                created.Add(item);
            }
            unit.Refactored = item.GetRef();
        }

        /// <summary>Renames the projects and code units the request renames, after the editors have rewritten their documents.</summary>
        [Task(ReflectChangesTask, PrepareTask, CreateUnitsTask, PerformChangesTask)]
        private static IEnumerable<Item> ReflectChanges(RefactorChunk root, IEnumerable<Item> created, IEnumerable<Item> performed)
        {
            if (TaskInstance.Current.SomeFailed())
                return new Item[0];

            var changed = new HashSet<Item>(created.Concat(performed).Where(x => x != null));
            GlobalContext.UIContext.SendInContext(_ =>
            {
                foreach (var chunk in root.DescendantsAndSelf())
                {
                    if (chunk is ProjectRefactorChunk project && project.Original?.Element != null && !string.IsNullOrEmpty(project.NewName) && project.NewName != project.OldName)
                    {
                        ItemProperties.NameProperty.Set(project.Original.Element, project.NewName);
                        changed.Add(project.Original.Element);
                    }
                    else if (chunk is CodeUnitRefactorChunk unit && unit.Original?.Element != null)
                    {
                        var item = unit.Original.Element;
                        var name = unit.FullName?.Split('/').Last();
                        if (!string.IsNullOrEmpty(name) && name != item.GetName())
                            ItemProperties.NameProperty.Set(item, name);
                        if (unit.DefaultNamespace != null)
                            CodeUnitProperties.CodeUnitNamespaceProperty.Set(item, unit.DefaultNamespace);
                        if (!string.IsNullOrEmpty(name) || unit.DefaultNamespace != null)
                            changed.Add(item);
                    }
                }
            });
            return changed;
        }

        /// <summary>
        /// Links each chunk to the project and code unit chunks above it; an element chunk without a code unit
        /// chunk above it gets one for the code unit its target stands in (one per unit).
        /// </summary>
        private static void Resolve(RefactorChunk chunk, ProjectRefactorChunk project, CodeUnitRefactorChunk unit, Dictionary<Item, CodeUnitRefactorChunk> found)
        {
            if (chunk == null)
                return;
            chunk.ProjectChunk = project;
            chunk.CodeUnitChunk = unit;
            switch (chunk)
            {
                case ProjectRefactorChunk p:
                    p.OldName = p.Original?.Element?.GetName();
                    p.Refactored = p.Original;
                    project = p;
                    break;
                case CodeUnitRefactorChunk c:
                    if (c.Original?.Element != null)
                    {
                        c.OldFullName = CodeUnitProperties.DeclarationFullNameEscapedProperty.Get(c.Original.Element);
                        c.Refactored = c.Original;
                    }
                    unit = c;
                    break;
                case ElementRefactorChunk e:
                    if (unit == null && e.Original != null)
                    {
                        var projectRef = project?.Original ?? GetProjectFor(e.Original);
                        var unitRef = GetCodeUnitFor(projectRef, e.Original);
                        if (unitRef?.Element != null)
                        {
                            e.CodeUnitChunk = found.GetCreate(unitRef.Element, () =>
                            {
                                var owner = project ?? new ProjectRefactorChunk { Original = projectRef, OldName = projectRef.Element?.GetName(), Refactored = projectRef };
                                return new CodeUnitRefactorChunk { Original = unitRef, Refactored = unitRef, ProjectChunk = owner, OldFullName = CodeUnitProperties.DeclarationFullNameEscapedProperty.Get(unitRef.Element) };
                            });
                            e.ProjectChunk = e.CodeUnitChunk.ProjectChunk;
                        }
                        else
                            EmitTrace(e, GT._("{0} refactor chunk's Original target was found in no code unit"), e.Id);
                    }
                    if (e is VariableRefactorChunk v)
                        ResolveVariable(v);
                    break;
            }
            foreach (var child in chunk.Children)
                Resolve(child, project, unit, found);
        }

        /// <summary>
        /// A variable's new reference (its new full name, else its old one, in its project's module) and the
        /// metadata keys of its fields in that module, each paired with its key under the new name.
        /// </summary>
        private static void ResolveVariable(VariableRefactorChunk v)
        {
            var projectItem = v.ProjectChunk?.Original?.Element;
            var module = projectItem != null ? CompilationProperties.ModuleNameProperty.Get(projectItem)
                : (v.Original as LibraryElementReference)?.ModuleName ?? v.Original?.Element?.Library?.Name ?? string.Empty;
            var oldName = (v.Original as LibraryElementReference)?.FullNameIdentifier ?? v.Original?.Element?.FullNameIdentifier;
            var newName = !string.IsNullOrEmpty(v.FullName) ? v.FullName : oldName?.OptEscapedValue;
            v.Refactored = newName == null ? null : LibraryElementReference.Create(newName, module);
            v.InstanceChunks = projectItem == null || oldName == null || v.Refactored == null
                ? new List<VariableInstanceRefactorChunk>()
                : GetInstanceChunks(projectItem, oldName, v.Refactored, module);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<VariableInstanceRefactorChunk> GetInstanceChunks(Item project, ICompoundIdentifier oldName, LibraryElementReference refactored, string module)
        {
            var metadata = LibraryModel.MetadataProperties.Metadata.Get(project);
            return metadata == null ? new List<VariableInstanceRefactorChunk>() : metadata.Keys.OfType<VariableModelReference>()
                .Where(k => !string.IsNullOrEmpty(k.FieldPath) && Equals(k.EnclosingGlobalOrSelfIdentifier, oldName))
                .Select(k => new VariableInstanceRefactorChunk { Original = k, Refactored = VariableModelReference.Create(refactored.FullNameIdentifier, k.FieldPath, module) })
                .ToList();
        }

        /// <summary>The project whose module the element is of (419's guess: the one compiled project of that module).</summary>
        public static ItemReference GetProjectFor(DeferredReference element) => element?.GetProjectFor();

        /// <summary>The code unit of the project whose symbols hold the element.</summary>
        public static ItemReference GetCodeUnitFor(ItemReference project, DeferredReference element) => element?.GetCodeUnitFor(project);

        /// <summary>
        /// (369's project rename): the code unit of the project declaring the called element, whose
        /// reference still names the project's module by its old name (the rename already applied).
        /// </summary>
        public static ItemReference GetCodeUnitForReferenceAndOldProjectName(ItemReference project, DeferredReference element, string oldName)
        {
            if (project?.Element == null || element == null || (element.GetModuleName() is string module && module.Length > 0 && module != oldName))
                return null;
            var fullName = element.GetFullNameEscaped();
            return project.Element.Descendants().WhereIsItem("codeunit").OfType<Item>()
                .FirstOrDefault(cu => CodeUnitProperties.DeclarationFullNameEscapedProperty.Get(cu) == fullName)?.GetRef();
        }

        /// <summary>Reports a refactoring message (the chunk's id in the source) to the results console.</summary>
        public static void EmitTrace(RefactorChunk chunk, string format, params object[] args)
        {
            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, "Refactor " + chunk?.Id, format, args);
        }

        public static void EmitTraceIf(bool condition, RefactorChunk chunk, string format, params object[] args)
        {
            if (condition)
                EmitTrace(chunk, format, args);
        }

        /// <summary>
        /// A value as an ST initializer of the type: the value's text (a runtime value's data, or a literal) made
        /// a literal: BOOL TRUE/FALSE, a string quoted, a number of a real in invariant form, a time or date given
        /// in ticks as its T#/TOD#/D#/DT# literal, an enumeration's index as its value's name; else as it is.
        /// </summary>
        public static string RefactorInitialValue(Type type, string value)
        {
            if (value == null)
                return null;
            var text = value.Trim();
            var baseType = type?.GetTypeBaseType();
            long ticks;
            switch (baseType)
            {
                case StringType _:
                    return text.Length > 1 && text[0] == '\'' && text[text.Length - 1] == '\''
                        ? text
                        : "'" + value.Replace("$", "$$").Replace("'", "$'") + "'";
                case EnumeratedType enumerated:
                    return int.TryParse(text, out var index) && index >= 0 && index < enumerated.Values.Length ? enumerated.Values[index].OptEscapedValue : text;
                case ElementaryType elementary:
                    switch (elementary.Type)
                    {
                        case ElementaryType.Kind.BOOL:
                            if (text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase)) return "TRUE";
                            if (text == "0" || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase)) return "FALSE";
                            return text;
                        case ElementaryType.Kind.REAL:
                        case ElementaryType.Kind.LREAL:
                            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var real) ? real.ToString("R", CultureInfo.InvariantCulture) : text;
                        case ElementaryType.Kind.TIME:
                        case ElementaryType.Kind.LTIME:
                            return long.TryParse(text, out ticks) ? new TimeValue(ticks, elementary.Type == ElementaryType.Kind.LTIME).ToString() : text;
                        case ElementaryType.Kind.TOD:
                        case ElementaryType.Kind.LTOD:
                            return long.TryParse(text, out ticks) ? new TimeOfDayValue(ticks, elementary.Type == ElementaryType.Kind.LTOD).ToString() : text;
                        case ElementaryType.Kind.DATE:
                        case ElementaryType.Kind.LDATE:
                            return long.TryParse(text, out ticks) ? new DateValue(ticks, elementary.Type == ElementaryType.Kind.LDATE).ToString() : text;
                        case ElementaryType.Kind.DT:
                        case ElementaryType.Kind.LDT:
                            return long.TryParse(text, out ticks) ? new DateAndTimeValue(ticks, elementary.Type == ElementaryType.Kind.LDT).ToString() : text;
                    }
                    return text;
            }
            return text;
        }
    }
}
