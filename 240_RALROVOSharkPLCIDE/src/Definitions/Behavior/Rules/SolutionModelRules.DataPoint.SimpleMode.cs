namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    using ApplicationModel;
    using ApplicationModel.Data;
    using ApplicationModel.Definitions.Commands;
    using ApplicationModel.Definitions.CompositionAttributes;
    using ApplicationModel.Definitions.Events;
    using ApplicationModel.Infrastructure;
    using ApplicationModel.Infrastructure.Document;
    using ApplicationModel.Lookup;
    using CodeModel;
    using CodeModel.Service;
    using Commands;
    using CompilationModel;
    using Compiler.STLib;
    using Compiler.Utilities;
    using Core.Extensions;
    using Core.UndoRedo;
    using ProjectModel;
    using RefactorModel;
    using SolutionModel;
    using Tasks;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows.Input;
    using Microsoft.Practices.Composite.Presentation.Events;
    using Infrastructure;

    internal static class SolutionModelRulesDataPointSimpleMode
    {
        /// <summary>
        /// Builds the generated variable name as "hw." followed by the OptEscapedValue of an
        /// identifier made from the parent name, an underscore and the value; for parent "Dev1" and
        /// value "Temp" the identifier text is "Dev1_Temp".
        /// </summary>
        internal static string AutoGenNameFormat(string parentName, string value)
        {
            return $"hw.{CasePreservingIdentifier.Create($"{parentName}_{value}").OptEscapedValue}";
        }
        /// <summary>
        /// Workspace key marking that the current command has already registered its recompile undo
        /// item; see EnsureUndoRedoRecompile.
        /// </summary>
        private const string AutogenUndoRedoKey = "DBC36F00-7D9B-4664-9829-5EB040EF6A53";

        /// <summary>
        /// An output data point whose parent has the Input device role takes its name prefix from
        /// the grandparent; any other data point uses its direct parent.
        /// </summary>
        private static string GetAutoGenName(Item dataPoint)
        {
            if (dataPoint.Get(DataPointProperties.RoleProperty) == DataPointRole.Output && ((TreeModel)dataPoint).Parent.Get(DeviceProperties.DeviceRoleProperty) == DeviceRole.Input)
                return AutoGenNameFormat(((Item)((TreeModel)dataPoint).Parent.Parent).GetName(), dataPoint.Get(DataPointPropertiesSimpleMode.GeneratedVariablesName));
            return AutoGenNameFormat(((Item)((TreeModel)dataPoint).Parent).GetName(), dataPoint.Get(DataPointPropertiesSimpleMode.GeneratedVariablesName));
        }
        /// <summary>
        /// Workspace key for the per-command list in which DataPointAutogenSensitivityCallback
        /// collects changed items before processing them together.
        /// </summary>
        private const string AutogenDataPointsKey = "D7862B93-8BAF-4F6D-B7AE-08933BAC6088";
        /// <summary>
        /// Comma-joined, de-duplicated names of every PropertyDefinitionBase exported under the
        /// DataPointAutogenPropertyTriggerKey contract; the container is queried on first use only,
        /// and the string is the property filter for both change handlers.
        /// </summary>
        private static readonly Lazy<string> m_DataPointAutogenPropertyTriggers = new Lazy<string>(() =>
        {
            return string.Join(",", ApplicationModel.Infrastructure.GlobalContext.Container.GetExportedValues<object>("DataPointAutogenPropertyTriggerKey").OfType<PropertyDefinitionBase>().Select(p => p.Name).Distinct());
        });
        /// <summary>
        /// Per-item handle of the handler attached to the data point itself; a non-default value
        /// tells AttachAutogenSensitivity not to attach again.
        /// </summary>
        [ItemDefinition]
        private static readonly PropertyDefinitionBase<IDisposable> DataPointPropertyChangedSubscriptionProperty = PropertyDefinitions.DefineSimple<IDisposable>("DataPointPropertyChangedSubscription", null, null, PropertyFlags.NoClone);
        /// <summary>
        /// Handle of the handler attached to the item's DataPointParameters object, kept separately
        /// so both can be disposed when generation is turned off.
        /// </summary>
        [ItemDefinition]
        private static readonly PropertyDefinitionBase<IDisposable> DataPointParamsPropertyChangedSubscriptionProperty = PropertyDefinitions.DefineSimple<IDisposable>("DataPointParamsPropertyChangedSubscription", null, null, PropertyFlags.NoClone);
        /// <summary>
        /// Set by the lookup action on each datapoint or dpcouple it sees added; the
        /// GenerateVariables change subscription ignores items without it.
        /// </summary>
        [ItemDefinition]
        private static readonly PropertyDefinitionBase<bool> DataPointAutogenFlagProperty = PropertyDefinitions.DefineSimple<bool>("DataPointAutogenFlag", false, null, PropertyFlags.NoClone);

        /// <summary>
        /// Runs when the solution_items collection changes. New data points are flagged and, if
        /// generating, get change handlers before the running-command check, so items added while
        /// opening a solution are still tracked; only after that check are generating items among
        /// the new and old items turned into a refactor task.
        /// </summary>
        [LookupAction("solution_items", "update property generated")]
        private static LookupAction<object> m_DataPointsChangedLookupAction = new LookupAction<object>(async (IEnumerable<object> x, NotifyCollectionChangedEventArgs args) =>
        {
            var sol = (IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["solution_items"];
            var solDoc = sol.OfType<SolutionDocument>().FirstOrDefault();
            var context = solDoc?.GetContext();
            if (solDoc == null) return;
            // Changes replayed by undo or redo are left alone; the recompile registered by
            // EnsureUndoRedoRecompile is what runs then.
            if (context.IsPerformingUndoRedo()) return;
            if (args.NewItems != null)
            {
                foreach (Item dp in args.NewItems)
                {
                    if (dp.IsAnyItemOf("datapoint", "dpcouple"))
                    {
                        DataPointAutogenFlagProperty.Set(dp, true);
                        if (DataPointPropertiesSimpleMode.GenerateVariables.Get(dp))
                            AttachAutogenSensitivity(dp);
                    }
                }
            }

            if (CheckRunningCommands()) return;

            Item[] added = GetGeneratingItems(args.NewItems);
            Item[] removed = GetGeneratingItems(args.OldItems);
            // Neither set has generating items, for example a data point added with
            // GenerateVariables off, so no undo item or refactor task is created.
            if (added.Length == 0 && removed.Length == 0) return;

            EnsureUndoRedoRecompile(context: context);

            await CommandContext.Current.AttachConfigureAwait();
            // Activity contexts are captured here and made current again inside the refactor
            // delegate, which may run later.
            var contexts = ApplicationModel.ActivityContext.CaptureSupporting(ApplicationModel.ActivityContext.Current);
            await RefactorManager.AddRefactorTaskAsync(new RefactorManagerData(() =>
            {
                // Chunks are built before SetupGeneratedVariable overwrites GeneratedVariableSet,
                // so each chunk's Original is the variable reference stored before this change.
                var chunks = GenerateChunksFor(added, removed);
                using (ApplicationModel.ActivityContext.MakeCurrent(contexts))
                    using (contexts.ToDisposable())
                    {
                        foreach (var dp in added)
                        {
                            SetupMapping(dp);
                            SetupGeneratedVariable(dp);
                        }
                        return chunks;
                    }
            }, ctx => ctx.ContinuePost(_ => System.Windows.Input.CommandManager.InvalidateRequerySuggested())));
        });

        /// <summary>
        /// Reacts on the UI thread when GenerateVariables changes on a flagged datapoint or
        /// dpcouple, as selected by the filter passed last. Turning it on attaches change handlers;
        /// turning it off disposes and clears both stored subscriptions. In both cases the item
        /// goes to DataPointAutogenSensitivityCallback, which decides from the new value whether
        /// its variable is added or removed.
        /// </summary>
        private static IDisposable m_PropertyChangedEventSubscription = ApplicationEvents.PropertyChangedEvent.Subscribe((ValueTuple<object, PropertyDefinitionBase> t) =>
        {
            if (t.Item1 is Item dp)
            {
                if (DataPointPropertiesSimpleMode.GenerateVariables.Get(dp))
                    AttachAutogenSensitivity(dp);
                else
                {
                    var disp = DataPointPropertyChangedSubscriptionProperty.Get(dp);

                    if (disp != null)
                    {
                        disp.Dispose();
                        DataPointPropertyChangedSubscriptionProperty.Set(dp, null);
                    }
                    disp = DataPointParamsPropertyChangedSubscriptionProperty.Get(dp);

                    if (disp != null)
                    {
                        disp.Dispose();
                        DataPointParamsPropertyChangedSubscriptionProperty.Set(dp, null);
                    }
                }

                // Registers the recompile undo item before the callback queues its refactor task.
                EnsureUndoRedoRecompile(dp);
                DataPointAutogenSensitivityCallback(dp, DataPointPropertiesSimpleMode.GenerateVariables.Name);
            }
        }, ThreadOption.UIThread, t => t.Item2 == DataPointPropertiesSimpleMode.GenerateVariables && t.Item1 is Item && t.Item1.IsAnyItemOf("datapoint", "dpcouple") && DataPointAutogenFlagProperty.Get(t.Item1));

        /// <summary>
        /// Adds at most one undo item per command context; both its undo and its redo recompile
        /// every item in the codeproj lookup with no delay. When called with only an item, that
        /// item's context is used and nothing is registered while a blocking command runs, the item
        /// has no context or undo/redo is in progress; a caller passing a context has made those
        /// checks itself.
        /// </summary>
        private static void EnsureUndoRedoRecompile(Item dp = null, IDocumentContext context = null)
        {
            if (context == null)
            {
                context = dp.GetContext();
                if (CheckRunningCommands() || context == null || dp.GetContext().IsPerformingUndoRedo())
                    return;
            }

            // Any non-null value under the key, including the UnsetValue written below, means this
            // command already has its undo item.
            if (CommandContext.Current.Workspace.TryGetValue(AutogenUndoRedoKey, out var prop) && prop != null)
                return;
            CommandContext.Current.Workspace[AutogenUndoRedoKey] = PropertyDefinitionBase.UnsetValue;
            var undoManager = context.UndoManager;
            if (undoManager != null)
            {
                if (context is IUndoTransactionDocumentContext transaction)
                    transaction.TransactionTreatment();
                undoManager.AddUndoItem(new DelegatedUndoItem(() =>
                {
                    RecompilationManager.Current.IssueRecompile(((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["codeproj"]).OfType<Item>(), TimeSpan.FromMilliseconds(0.0));
                },
                () =>
                {
                    RecompilationManager.Current.IssueRecompile(((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["codeproj"]).OfType<Item>(), TimeSpan.FromMilliseconds(0.0));
                }));
            }
        }

        /// <summary>
        /// Attaches each handler only while its stored handle is still the default, so repeated
        /// calls from the lookup action and from toggling GenerateVariables do not stack handlers.
        /// A data point without DataPointParameters gets only the item handler, and a later call
        /// can still add the parameters one.
        /// </summary>
        private static void AttachAutogenSensitivity(Item dp)
        {
            if (DataPointPropertyChangedSubscriptionProperty.HasDefaultValue(dp))
            {
                var subscription = dp.AddPropertyChangedHandler<Item>(DataPointAutogenSensitivityCallback, new[] { m_DataPointAutogenPropertyTriggers.Value });
                DataPointPropertyChangedSubscriptionProperty.Set(dp, subscription);
            }
            if (DataPointParamsPropertyChangedSubscriptionProperty.HasDefaultValue(dp))
            {
                var parameters = DataPointProperties.DataPointParameters.Get(dp);
                if (parameters != null)
                {
                    // The parameters handler holds the item's reference and resolves Element when
                    // it fires, skipping the callback if it no longer resolves.
                    var dataPointRef = dp.GetRef();
                    Action<DataPointParameters, string> handler = (_, prop) =>
                    {
                        var target = dataPointRef.Element;
                        if (target != null)
                            DataPointAutogenSensitivityCallback(target, prop);
                    };
                    var subscription = parameters.AddPropertyChangedHandler<DataPointParameters>(handler, new[] { m_DataPointAutogenPropertyTriggers.Value });
                    DataPointParamsPropertyChangedSubscriptionProperty.Set(dp, subscription);
                }
            }
        }

        /// <summary>
        /// Returns true, meaning skip auto-generation, when there is no command context or the
        /// current command is Open, NewSolution, CloseSolution, Undo, Redo or SaveAs.
        /// </summary>
        private static bool CheckRunningCommands()
        {
            var commandContext = CommandContext.Current;
            if (commandContext == null)
                return true;
            RoutedCommand command = commandContext.Command;
            return command == BaseCommands.Open || command == SolutionCommands.NewSolution || command == SolutionCommands.CloseSolution ||
                command == BaseCommands.Undo || command == BaseCommands.Redo || command == BaseCommands.SaveAs;
        }

        /// <summary>
        /// Handles a change of a trigger property or of GenerateVariables. Items that reference a
        /// couple are skipped unless the couple reference itself changed. Only items that generate
        /// now, or still hold a GeneratedVariableSet from earlier, are collected in the command's
        /// workspace list. After the await, a continuation takes the list and nulls the key, so
        /// several changes within one command become one refactor task; a continuation finding null
        /// does nothing.
        /// </summary>
        private static async void DataPointAutogenSensitivityCallback(Item dp, string propertyName)
        {
            if (dp.GetContext().IsPerformingUndoRedo()) return;
            if (CheckRunningCommands() || ChangeContext.Current == null) return;
            if (DataPointPropertiesSimpleMode.CoupleReferenceProperty.HasDefaultValue(dp) || propertyName == DataPointPropertiesSimpleMode.CoupleReferenceProperty.Name)
            {
                if (IsGenerating(dp) || DataPointPropertiesSimpleMode.GeneratedVariableSet.Get(dp) != null)
                {
                    (CommandContext.Current.Workspace.GetCreate(AutogenDataPointsKey, () => (new List<Item>())) as List<Item>).Add(dp);
                    await CommandContext.Current.AttachConfigureAwait();
                    var dps = CommandContext.Current.Workspace[AutogenDataPointsKey] as List<Item>;
                    CommandContext.Current.Workspace[AutogenDataPointsKey] = null;
                    if (dps != null)
                    {
                        // The list can hold the same item once per changed property, plus items
                        // already detached from the tree; these are dropped.
                        FilterItems(dps);
                        Item[] added = GetGeneratingItems(dps);
                        // Every other item generated earlier but no longer qualifies, for example
                        // GenerateVariables was turned off or a couple reference was set, so its
                        // variable is removed.
                        List<Item> removed = dps.Except(added).ToList();
                        if (added.Length != 0 || removed.Count != 0)
                        {
                            var contexts = ApplicationModel.ActivityContext.CaptureSupporting(ApplicationModel.ActivityContext.Current);
                            await RefactorManager.AddRefactorTaskAsync(new RefactorManagerData(() =>
                            {
                                using (ApplicationModel.ActivityContext.MakeCurrent(contexts))
                                    using (contexts.ToDisposable())
                                    {
                                        // Removed items are reset first with forceUnsetValue
                                        // false, so a data point now referencing a generating
                                        // couple is remapped to the couple's variable instead of
                                        // left empty.
                                        foreach (var removedDp in removed) ResetMapping(removedDp, false);
                                        // As in the lookup action, chunks are built before
                                        // GeneratedVariableSet is replaced, so they see the
                                        // previously stored reference as Original.
                                        var chunks = GenerateChunksFor(added, removed);
                                        foreach (var addedDp in added)
                                        {
                                            SetupGeneratedVariable(addedDp);
                                            SetupMapping(addedDp);
                                        }
                                        return chunks;
                                    }
                            }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes, in place and keeping order, items whose Parent is null and repeats after a
        /// first occurrence. disc counts dropped items, each kept item shifts left by disc, and the
        /// last disc slots are trimmed. Example: [a, b, a, c with no parent, d] drops the second a
        /// (disc 1) and c (disc 2), moves d to index 2, then trims two to give [a, b, d].
        /// </summary>
        private static void FilterItems(List<Item> items)
        {
            HashSet<Item> hs = new HashSet<Item>(items.Count);
            int disc = 0;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Parent != null && hs.Add(items[i]))
                {
                    if (disc > 0)
                        items[i - disc] = items[i];
                }
                else disc++;
            }
            for (int j = 0; j < disc; j++)
            {
                items.RemoveAt(items.Count - 1);
            }
        }
        /// <summary>
        /// Pending add and remove chunks for one project. GetCreate hands back a copy of this
        /// struct, but the lists are shared references, so adding through the copy fills the stored
        /// lists.
        /// </summary>
        struct ProjectSetItem
        {
            public List<VariableRefactorChunk> Added;

            public List<RemoveElementRefactorChunk> Removed;
        }

        /// <summary>
        /// Groups chunks by project. An added item gives a variable chunk in its
        /// GeneratedVariablesTargetProject, named by GetAutoGenName, typed by GetOutType, Retain or
        /// Auto per GenerateVariablesRetain. A removed item gives a remove chunk in the project
        /// owning its stored variable's module. Each project becomes a ProjectRefactorChunk with
        /// two children, grouped adds then grouped removes, either possibly empty.
        /// </summary>
        private static IEnumerable<RefactorChunk> GenerateChunksFor(IList<Item> added, IList<Item> removed)
        {
            var mod2proj = TypeManager.Current.ModuleItemOriginsDictionary;
            var projectChunks = new Dictionary<ItemReference, ProjectSetItem>(mod2proj.Count);
            for (int i = 0; i < added.Count; i++)
            {
                var variableRef = DataPointPropertiesSimpleMode.GeneratedVariableSet.Get(added[i]);

                var targetProject = DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject.Get(added[i]);
                // An added item without a target project produces no chunk.
                if (targetProject == null)
                    continue;

                var addChunks = projectChunks.GetCreate(targetProject, () => new ProjectSetItem { Added = new List<VariableRefactorChunk>(added.Count), Removed = new List<RemoveElementRefactorChunk>(removed.Count) }).Added;
                // Original is the previous variable reference only while it still resolves;
                // otherwise the chunk has no Original.
                addChunks.Add(new VariableRefactorChunk()
                {
                    FullName = GetAutoGenName(added[i]),
                    Original = variableRef?.IsResolved == true ? variableRef : null,
                    Type = GetOutType(added[i]),
                    Persistency = DataPointPropertiesSimpleMode.GenerateVariablesRetain.Get(added[i]) ? Compiler.STLib.Variable.Persistency.Retain : Compiler.STLib.Variable.Persistency.Auto,
                });
            }

            for (int i = 0; i < removed.Count; i++)
            {
                var variableRef = DataPointPropertiesSimpleMode.GeneratedVariableSet.Get(removed[i]);
                if (variableRef != null)
                {
                    // A removed item whose stored module no longer maps to a project is skipped,
                    // so no remove chunk is made for it.
                    mod2proj.TryGetValue(variableRef.ModuleName, out var targetProject);
                    if (targetProject != null)
                    {
                        var removeChunks = projectChunks.GetCreate(targetProject, () => new ProjectSetItem { Added = new List<VariableRefactorChunk>(added.Count), Removed = new List<RemoveElementRefactorChunk>(removed.Count) }).Removed;
                        removeChunks.Add(new RemoveElementRefactorChunk()
                        {
                            Original = variableRef
                        });
                    }
                }
            }
            return projectChunks.Select(kvp =>
            {
                ProjectRefactorChunk c = new ProjectRefactorChunk() { Original = kvp.Key };
                c.Children.Add(CompleteChunk(kvp.Value.Added, kvp.Key));
                c.Children.Add(CompleteChunk(kvp.Value.Removed, kvp.Key));
                return c;
            }).ToArray();
        }

        /// <summary>
        /// Groups element chunks by the code unit holding their Original, found in the given
        /// project or else in the project owning the Original. Chunks with no Original, or whose
        /// code unit is not found, lose their Original and fall under the default key, which
        /// becomes a new mixed ST code unit "Globals/generated" with Id create.global. Every other
        /// key becomes a chunk for that existing code unit with its full name, kind and language.
        /// </summary>
        private static CompoundRefactorChunk CompleteChunk(IEnumerable<ElementRefactorChunk> chunks, ItemReference project)
        {
            var dict = new Dictionary<ItemReference, List<ElementRefactorChunk>>();
            var def = new ItemReference();
            foreach (var autoChunk in chunks)
            {
                var codeunit = def;
                if (autoChunk.Original != null) codeunit = RefactorTask.GetCodeUnitFor(project, autoChunk.Original);
                if (codeunit == null)
                {
                    var originalProject = RefactorTask.GetProjectFor(autoChunk.Original);
                    if (originalProject != null)
                        codeunit = RefactorTask.GetCodeUnitFor(originalProject, autoChunk.Original);
                }
                if (codeunit == null)
                {
                    autoChunk.Original = null;
                    codeunit = def;
                }
                if (!dict.ContainsKey(codeunit))
                {
                    var unitChunks = new List<ElementRefactorChunk>() { autoChunk };
                    dict.Add(codeunit, unitChunks);
                }
                else
                {
                    dict[codeunit].Add(autoChunk);
                }
            }

            var chunk = new CompoundRefactorChunk();
            foreach (var codeUnitRef in dict.Keys)
            {
                CodeUnitRefactorChunk codeUnitChunk = null;
                if (codeUnitRef.Equals(def))
                {
                    codeUnitChunk = new CodeUnitRefactorChunk() { Id = "create.global", FullName = "Globals/generated", Kind = CodeUnitKind.Mixed, ImplementationLanguage = "st" };
                }
                else
                {
                    // Each "//" in the stored full name becomes "/".
                    codeUnitChunk = new CodeUnitRefactorChunk() { Id = "remove.autogen", FullName = ((Item)codeUnitRef.Element).Get(CodeUnitProperties.FullnameProperty).Replace("//", "/"), Kind = ((Item)codeUnitRef.Element).Get(CodeUnitProperties.CodeUnitKindProperty), ImplementationLanguage = ((Item)codeUnitRef.Element).Get(CodeUnitProperties.CodeUnitLanguageTypeProperty), Original = codeUnitRef };
                }
                codeUnitChunk.Children.AddRange(dict[codeUnitRef]);
                chunk.Children.Add(codeUnitChunk);
            }
            return chunk;
        }

        /// <summary>
        /// Type of the generated variable: the data point's effective type, or, for a non-identity
        /// transform whose Transformation resolves, the second type from GetTransformTypes when
        /// that is present.
        /// </summary>
        private static LibraryElementReference GetOutType(Item dp)
        {
            var targetRef = ((LibraryElement)SolutionRules.GetDataPointEffectiveType(dp)).GetRefSafe();
            var transformParameters = dp.Get(DataPointProperties.TransformParametersProperty);
            if (!transformParameters.IsIdentity && transformParameters.Transformation.Element != null && transformParameters.Transformation.Element != null)
            {
                var transformTypes = SolutionRules.GetTransformTypes(SolutionRules.GetTransform(transformParameters.Transformation));
                return transformTypes?.Item2.GetRefSafe() ?? targetRef;
            }
            return targetRef;
        }

        /// <summary>
        /// A null collection, as OldItems is for a pure add, yields an empty array.
        /// </summary>
        private static Item[] GetGeneratingItems(IEnumerable coll) => coll == null ? (new Item[0]) : coll.OfType<Item>().Where(dp => IsGenerating(dp)).ToArray();

        /// <summary>
        /// An item generates only if it is a datapoint or dpcouple, has GenerateVariables on, has a
        /// target project and references no couple; data points referencing a couple get their
        /// mapping through ResetMapping instead.
        /// </summary>
        private static bool IsGenerating(Item dp)
        {
            return dp.IsAnyItemOf("datapoint", "dpcouple") && dp.Get(DataPointPropertiesSimpleMode.GenerateVariables) &&
                dp.Get(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject) != null && DataPointPropertiesSimpleMode.CoupleReferenceProperty.HasDefaultValue(dp);
        }

        /// <summary>
        /// Points the item's mapping at the generated variable. A couple sets both directions to
        /// the name and passes the same name to its read and write data points, so they map to the
        /// couple's variable rather than names of their own.
        /// </summary>
        private static void SetupMapping(Item dp, string varname = null)
        {
            varname = varname ?? GetAutoGenName(dp);
            if (dp.IsItem("dpcouple"))
            {
                SetOverwrite(DataPointProperties.MappingDefinition, dp, varname);
                SetOverwrite(DataPointProperties.RevMappingDefinition, dp, varname);
                var readDp = dp.Get(DataPointCoupleProperties.ReadDataPoint);
                var writeDp = dp.Get(DataPointCoupleProperties.WriteDataPoint);
                if (readDp.Target != null)
                    SetupMapping(readDp.Target, varname);

                if (writeDp.Target != null)
                {
                    SetupMapping(writeDp.Target, varname);
                }
            }
            else
            {
                var isOut = dp.Get(DataPointProperties.RoleProperty) == DataPointRole.Output;

                var attrRole = dp.Get(DataPointProperties.AttributeRoleProperty);
                // Outputs with no or regular attribute role, and non-outputs in a ReadOnly group,
                // use the forward mapping; every other data point uses the reverse mapping. The
                // unused direction is unset so only one side names the variable.
                var normalDp = (isOut && (attrRole == DataPointAttributeRole.None || attrRole == DataPointAttributeRole.Regular)) ||
                    (!isOut && dp.Get(DataPointProperties.GroupTypeProperty) == GroupTypeEnum.ReadOnly);
                if (normalDp)
                {
                    SetOverwrite(DataPointProperties.MappingDefinition, dp, varname);
                    DataPointProperties.RevMappingDefinition.Set(dp, PropertyDefinitionBase.UnsetValue);
                }
                else
                {
                    SetOverwrite(DataPointProperties.RevMappingDefinition, dp, varname);
                    DataPointProperties.MappingDefinition.Set(dp, PropertyDefinitionBase.UnsetValue);
                }
            }
        }

        /// <summary>
        /// Writes a single-element array holding the name; an existing string array that is exactly
        /// [varname] is written back as the same instance, while any other value, including a
        /// non-array IEnumerable, is replaced.
        /// </summary>
        private static void SetOverwrite(PropertyDefinitionBase<IEnumerable<string>> mappingProp, Item dp, string varname)
        {
            var m = mappingProp.Get(dp) as string[];
            if (m == null || m.Length != 1 || m[0] != varname)
                m = new[] { varname };
            mappingProp.Set(dp, m);
        }

        /// <summary>
        /// Clears mappings set by SetupMapping. A couple clears its own and force-clears its read
        /// and write data points. A plain data point with forceUnsetValue false is remapped to the
        /// auto-gen name of the couple it references when that couple still generates; otherwise
        /// both directions are unset.
        /// </summary>
        private static void ResetMapping(Item dp, bool forceUnsetValue = true)
        {
            if (dp.IsItem("dpcouple"))
            {
                DataPointProperties.MappingDefinition.Set(dp, PropertyDefinitionBase.UnsetValue);
                DataPointProperties.RevMappingDefinition.Set(dp, PropertyDefinitionBase.UnsetValue);
                var readDp = dp.Get(DataPointCoupleProperties.ReadDataPoint);
                var writeDp = dp.Get(DataPointCoupleProperties.WriteDataPoint);
                if(readDp.Target != null)
                    ResetMapping(readDp.Target, true);

                if (writeDp.Target != null)
                {
                    ResetMapping(writeDp.Target, true);
                }
            }
            else if (forceUnsetValue)
            {
                DataPointProperties.MappingDefinition.Set(dp, PropertyDefinitionBase.UnsetValue);
                DataPointProperties.RevMappingDefinition.Set(dp, PropertyDefinitionBase.UnsetValue);
            }
            else
            {
                var target = (Item)DataPointPropertiesSimpleMode.CoupleReferenceProperty.Get(dp).Target;
                if (target != null && IsGenerating(target))
                {
                    var varname = GetAutoGenName(target);
                    SetupMapping(dp, varname);
                }
                else
                {
                    DataPointProperties.MappingDefinition.Set(dp, PropertyDefinitionBase.UnsetValue);
                    DataPointProperties.RevMappingDefinition.Set(dp, PropertyDefinitionBase.UnsetValue);
                }
            }
        }

        /// <summary>
        /// Stores a reference to the auto-gen name in the target project's module, which later
        /// GenerateChunksFor calls use as Original or for removal; an unresolved or missing target
        /// project leaves the old value in place.
        /// </summary>
        private static void SetupGeneratedVariable(Item dp)
        {
            var targetProject = dp.Get(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject);
            if (targetProject != null && targetProject.IsResolved)
            {
                var variableRef = LibraryElementReference.Create(GetAutoGenName(dp), targetProject.Element.Get(CompilationProperties.ModuleNameProperty));
                dp.Set(DataPointPropertiesSimpleMode.GeneratedVariableSet, variableRef);
            }
        }
    }
}
