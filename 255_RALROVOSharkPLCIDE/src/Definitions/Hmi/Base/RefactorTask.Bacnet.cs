/*
 * Keeps BACnet references in step with a refactoring change. It rewrites the keys of each BACnet
 * server device's persistent object id map, and the alarm-point references stored in project
 * library metadata, so they follow renamed projects, code units and variables. PerformChanges
 * first gathers the device maps and, through FindDeclaredAlarmPoints, the alarm points. It then
 * handles a project rename or a code-unit rename, followed by variable-instance renames. It
 * returns the set of devices and projects it touched. The two private structs pair each map or
 * metadata entry with its owning item, so that item can be reported as altered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

using Bindable.Linq.Helpers;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.ServiceAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Bacnet.Common;
using RALROVO.Bacnet.Common.Specifications;
using RALROVO.Bacnet.Common.Specifications.Serial.Mstp;
using RALROVO.Bacnet.Ede;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.AppConf;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.BuildModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Diagnostics;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Utilities.Language;
using RALROVO.SharkPLC.IDE.Definitions.ValueEditor;
using RALROVO.SharkPLC.IDE.Definitions.TemplateModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Library;
using RALROVO.SharkPLC.ImageParser.Runtime;
using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public static class RefactorTaskBacnet
    {
        #region Parent tasks

        /// <summary>
        /// Returns the devices and projects whose stored data was rewritten. The result is empty
        /// when a task in the current instance has already failed, when no change is given, or when
        /// there is nothing to update.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask")]
        static IEnumerable<Item> PerformChanges(IEnumerable<Item> createdItems, RefactorChunk change)
        {
            if (TaskInstance.Current.SomeFailed() || change is null)
            {
                return new Item[] { };
            }
            // Collects the device items under every solution channel whose protocol is the BACnet
            // server protocol. Despite its name, this list holds devices.
            var channels = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                .WhereIsItem("hw.server.channel")
                .OfType<Item>()
                .Where(ch => ChannelProperties.CommunicationProtocol.Get(ch) == BacnetServerProtocol.Key)
                .SelectMany(ch => ch.Children)
                .WhereIsItem("hw.server.device")
                .OfType<Item>()
                .ToList();

            var instanceMaps = new InstanceMapDevicePair[channels.Count];
            for (int i = 0; i < channels.Count; i++)
            {
                // The property value is cast with as, so a device whose value is not a
                // VariableInstanceMap gets a null map, which every later loop skips.
                instanceMaps[i] = new InstanceMapDevicePair(channels[i], BacnetDeviceParameters.PersistentObjectIdMapProperty.Get(channels[i]) as VariableInstanceMap);
            }

            // Groups library metadata by the alarm-point reference it stores.
            var declaredAlarmPoints = FindDeclaredAlarmPoints();

            if (declaredAlarmPoints.Count == 0 && instanceMaps.Length == 0)
                return new Item[] { };

            var alteredItems = new HashSet<Item>();

            // Stays true except in the code-unit branch. While true, the variable loop below also
            // rewrites alarm points.
            var requiresMapRebuild = true;
            if (change is ProjectRefactorChunk projectChange)
            {
                // Only a real rename counts: both names must be set and differ other than by case.
                // For example, "Pump" to "pump" changes nothing.
                if (!string.IsNullOrEmpty(projectChange.NewName) && !string.IsNullOrEmpty(projectChange.OldName) &&
                    !string.Equals(projectChange.NewName, projectChange.OldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    var oldIdent = projectChange.OldName.AsIdentifier();
                    var newIdent = projectChange.NewName.AsIdentifier();
                    foreach (var mapPair in instanceMaps)
                    {
                        var map = mapPair.InstanceMap;
                        if (map is null)
                            continue;
                        var renamed = false;

                        // Enumerates a snapshot, because keys are removed and re-added inside the
                        // loop.
                        foreach (var kvp in map.ToArray())
                        {
                            if (kvp.Key.ModuleName.AsIdentifier().Equals(oldIdent))
                            {
                                renamed = true;
                                // Builds the same enclosing identifier and field path under the
                                // new module name, then moves the value from the old key to it.
                                var refact = VariableModelReference.Create(kvp.Key.EnclosingGlobalOrSelfIdentifier, kvp.Key.FieldPath, newIdent.Value);
                                map.Remove(kvp.Key);
                                map[refact] = kvp.Value;
                            }
                        }
                        if (renamed)
                            alteredItems.Add(mapPair.ParentDevice);
                    }
                    foreach (var kvp in declaredAlarmPoints)
                    {
                        var oldLibVarRef = kvp.Key;

                        // Alarm points in the old module get the re-moduled reference on every
                        // metadata entry that holds them, and each owning project is marked
                        // altered.
                        if (oldLibVarRef.ModuleName.AsIdentifier().Equals(oldIdent))
                        {
                            var refact = VariableModelReference.Create(oldLibVarRef.EnclosingGlobalOrSelfIdentifier, oldLibVarRef.FieldPath, newIdent.Value);
                            foreach (var alarmPair in kvp.Value)
                            {
                                MetadataPropertiesBacnet.AlarmPointProperty.Set(alarmPair.Metadata, refact);
                                alteredItems.Add(alarmPair.ParentProject);
                            }
                        }
                    }


                }
            }
            else if (change is CodeUnitRefactorChunk codeUnitChunk)
            {
                // Update AlarmPoints in library metadata
                if (!string.IsNullOrEmpty(codeUnitChunk.FullName) && codeUnitChunk.Original != null)
                {
                    // Here alarm points are handled by the code-unit rule below. The variable loop
                    // then runs only when devices exist, and it leaves alarm points alone.
                    requiresMapRebuild = false;
                    var originalIdent = codeUnitChunk.Original.Element.GetName().AsIdentifier();
                    var moduleIdent = codeUnitChunk.ProjectChunk?.Original != null
                        ? CompilationProperties.ModuleNameProperty.Get(codeUnitChunk.ProjectChunk.Original.Element).AsIdentifier()
                        : null;

                    // Keeps alarm points of the renamed unit's module and groups them by enclosing
                    // identifier, so each enclosing path is rebuilt once.
                    foreach (var alrGroup in declaredAlarmPoints.Where(alrGroup => alrGroup.Key.ModuleName.AsIdentifier().Equals(moduleIdent)).GroupBy(alr => alr.Key.EnclosingGlobalOrSelfIdentifier))
                    {
                        // The first segment of the enclosing identifier is compared with the
                        // original unit name. On a match it is replaced by the chunk's FullName;
                        // for example, [OldUnit, inst] becomes [FullName, inst], with the field
                        // path and module kept.
                        if (alrGroup.Key.Value[0].AsIdentifier().Equals(originalIdent))
                        {
                            var aop = alrGroup.Key.Value.ToArray();
                            aop[0] = codeUnitChunk.FullName;
                            var eg = aop.AsIdentifier().AsCompound();

                            foreach (var kvp in alrGroup)
                            {
                                var refact = VariableModelReference.Create(eg, kvp.Key.FieldPath, kvp.Key.ModuleName);
                                foreach (var alarmPair in kvp.Value)
                                {
                                    MetadataPropertiesBacnet.AlarmPointProperty.Set(alarmPair.Metadata, refact);
                                    alteredItems.Add(alarmPair.ParentProject);
                                }
                            }
                        }
                    }

                }
            }

            // Element change
            if (requiresMapRebuild || instanceMaps.Length > 0)
            {
                // Visits each variable chunk whose original and refactored references differ, and
                // every variable-instance chunk beneath it.
                foreach (var c in change.DescendantsAndSelf().OfType<VariableRefactorChunk>().Where(rc => rc.Original != null && rc.Refactored != null && !rc.Original.Equals(rc.Refactored)))
                {
                    foreach (var ec in c.InstanceChunks.SelectMany(ic => ic.DescendantsAndSelf().OfType<VariableInstanceRefactorChunk>()))
                    {
                        var orig = ec.Original;
                        var refact = ec.Refactored;

                        if (requiresMapRebuild && declaredAlarmPoints.TryGetValue(orig, out var alrPairs))
                        {
                            // Removing the key stops a later instance chunk with the same original
                            // reference from rewriting those metadata entries again.
                            declaredAlarmPoints.Remove(orig);

                            for (int i = 0; i < alrPairs.Count; i++)
                            {
                                MetadataPropertiesBacnet.AlarmPointProperty.Set(alrPairs[i].Metadata, refact);
                                alteredItems.Add(alrPairs[i].ParentProject);
                            }
                        }
                        for (int i = 0; i < instanceMaps.Length; i++)
                        {
                            var map = instanceMaps[i].InstanceMap;
                            if (map is null)
                                continue;
                            // Moves the map entry from the original reference to the refactored
                            // one and marks the device altered. Entries without a matching key are
                            // untouched.
                            if (map.TryGetValue(orig, out var val))
                            {
                                map.Remove(orig);
                                map[refact] = val;
                                alteredItems.Add(instanceMaps[i].ParentDevice);
                            }
                        }
                    }
                }
            }

            // Being a set, it reports a device or project once even when several of its entries
            // changed.
            return alteredItems;
        }

        /// <summary>
        /// Walks each project origin's library metadata. It skips missing projects and metadata,
        /// entries whose alarm point is still at its default, and null alarm points. Several
        /// metadata entries can name the same variable, hence a list per reference.
        /// </summary>
        private static Dictionary<VariableModelReference, List<MetadataProjectPair>> FindDeclaredAlarmPoints()
        {
            var aggregatedAlarms = new Dictionary<VariableModelReference, List<MetadataProjectPair>>();
            foreach (var projOrig in TypeManager.Current.ModuleItemOrigins.WhereIsItem("project"))
            {
                var proj = projOrig.Element;
                if (proj is null)
                    continue;
                var metadata = LibraryModel.MetadataProperties.Metadata.Get(proj);
                if (metadata is null)
                    continue;

                foreach (var md in metadata.Values)
                {
                    if (MetadataPropertiesBacnet.AlarmPointProperty.HasDefaultValue(md))
                        continue;

                    var alarmPoint = MetadataPropertiesBacnet.AlarmPointProperty.Get(md);
                    if (alarmPoint != null)
                    {
                        aggregatedAlarms.GetCreate(alarmPoint, () => new List<MetadataProjectPair>()).Add(new MetadataProjectPair(proj, md));
                    }
                }
            }
            return aggregatedAlarms;
        }

        /// <summary>
        /// Ties a device map to the device that owns it, so a change to the map can be reported
        /// against that device.
        /// </summary>
        private readonly struct InstanceMapDevicePair
        {
            public Item ParentDevice { get; }
            public VariableInstanceMap InstanceMap { get; }

            public InstanceMapDevicePair(Item parentDevice, VariableInstanceMap instanceMap)
            {
                ParentDevice = parentDevice;
                InstanceMap = instanceMap;
            }
        }

        /// <summary>
        /// Ties an alarm-point metadata entry to the project holding it, so that project is
        /// reported when the entry is rewritten.
        /// </summary>
        private readonly struct MetadataProjectPair
        {
            public Item ParentProject { get; }
            public Metadata Metadata { get; }

            public MetadataProjectPair(Item parentProject, Metadata metadata)
            {
                ParentProject = parentProject;
                Metadata = metadata;
            }
        }

        #endregion
    }
}
