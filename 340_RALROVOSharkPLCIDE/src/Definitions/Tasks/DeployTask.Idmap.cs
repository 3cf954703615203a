/*
 * Two deploy steps that assign and publish variable ids. GeneratePersistentGuidMap walks every
 * variable in the involved projects' libraries and the controller's own module. It hands new keys
 * fresh ids and keeps the stored id for keys already known. It then replaces the persisted map
 * with the result. GenerateCommIDMapping reads that same persisted map and the section map, builds
 * a visibility list from the same libraries, and writes each entry's name and CommUid into a new
 * communication UID section of the image. Both steps do nothing when an earlier step has flagged
 * an error.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.VisitorPattern;
using static RALROVO.SharkPLC.Compiler.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.STLib.Parameters;
using RALROVO.SharkPLC.Compiler.STLib.Statements;
using RALROVO.SharkPLC.Compiler.STLib.Variables;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using static RALROVO.SharkPLC.ImageParser.Image;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.Compiler.Backend;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static partial class DeployTask
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.GeneratePersistentGuidMap", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SerializeProjectCollection")]
        private static void GeneratePersistentGuidMap(DeployTaskParameters param, IEnumerable<Tuple<object, CompoundTable>> projectsInvolved)
        {
            // Returning early leaves the persisted map exactly as it was.
            if (param.ContainsError)
            {
                return;
            }
            EmitPhase(param.Controller, GT._("Generating persistent GUID map"));

            // With no fixture stored on the controller, a default MinIdBoundary fixture is used,
            // so the recreate branch below is not taken.
            IdFixture fixt = CompilationProperties.VolatileCommUidFixtureProperty.Get(param.Controller) ?? new IdFixture {
                Influence = IdFixture.Behavior.MinIdBoundary
            };
            IdMap currentMap = CompilationProperties.PersistentVariableIdMapProperty.Get(param.Controller);
            Dictionary<IdMapKey, uint> newmap = new Dictionary<IdMapKey, uint>();
            // The next fresh id is one above the largest stored id: stored ids {1, 4, 7} give 8,
            // and an empty map gives 1.
            uint startid = ((uint)currentMap.Count > 0u) ? currentMap.Values.Max() + 1 : 1;

            if (fixt.Influence == IdFixture.Behavior.ClearCurrentIdsAndRecreateEverything)
            {
                // Recreating requires every fixed CommUid to lie below MinAutomaticId. For
                // example, fixed ids up to 99 with MinAutomaticId 100 pass, while a fixed id of
                // 100 throws.
                if (fixt.ExtractIds("CommUid").Max() >= fixt.MinAutomaticId) throw new ArgumentOutOfRangeException("fixtures");
                // With the map cleared, the merge loop below finds no stored ids, so every key
                // keeps its newly assigned id and gets a change warning.
                currentMap.Clear();
                startid = fixt.MinAutomaticId;
            }

            // Only project entries that are Items contribute their module parts; ToArray below
            // materializes the list once for the loop.
            IEnumerable<Library> libs = projectsInvolved
                .Where(x => x.Item1 is Item)
                .SelectMany(x => CompilationProperties.TypeManagerProperty.Get(x.Item1).ModulesParts);

            libs = libs.Concat(CompilationProperties.ModuleProperty.Get(param.Controller)).ToArray();

            using (TypeStructuralEqualityComparer.Cache())
            {
                foreach (var lib in libs)
                {
                    // The callback returns startid and then increments it, but only for keys
                    // missing from currentMap; known keys get 0, which the merge loop overwrites.
                    // With startid 8, two new keys get 8 and 9.
                    new SimpleTraverser(
                        new LibraryVariablesExtractor((key) => !currentMap.ContainsKey (key) ? startid++ : 0, newmap, fixt),
                        (o) => ((LibraryElement)o).Children)
                        .RunOn(lib.DefaultNamespace);
                }
            }

            // The keys are copied to an array first because the loop writes back into newmap.
            foreach (var item in newmap.Keys.ToArray())
            {
                uint uid;
                if (currentMap.TryGetValue(item, out uid))
                {
                    newmap[item] = uid;
                }
                else
                {
                    // Keys with no stored id keep their fresh id; names containing $tmparg_ or
                    // $tmp_ are not reported.
                    var name = item.Item1.EscapedValue;
                    if (name.IndexOf("$tmparg_") == -1 && name.IndexOf("$tmp_") == -1)
                    {
                        EmitWarning(param.Controller, null, GT._("Changed UID of variable {0}"), name);
                    }
                }
            }
            // Because the map is replaced in place, keys that no longer appear in any library are
            // dropped from it.
            currentMap.Clear();
            currentMap.AddRange(newmap);
        }

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateCommUidMap", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GeneratePersistentGuidMap", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SerializeProjectCollection", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GeneratePersistentGuidMap")]
        private static void GenerateCommIDMapping(DeployTaskParameters param, IEnumerable<Tuple<object, CompoundTable>> projectsInvolved)
        {
            if (param.ContainsError)
            {
                return;
            }

            EmitPhase(param.Controller, GT._("Generating CommID mapping"));

            IdMap currentMap = CompilationProperties.PersistentVariableIdMapProperty.Get(param.Controller);
            Dictionary<SectionMapKey, ProgramPartSection> sectionMap = CompilationProperties.SectionMapProperty.Get(param.Controller);

            List<VlistItem> visibilityList = new List<VlistItem>();

            IEnumerable<Library> allLibraries = projectsInvolved
                .Where(x => x.Item1 is Item)
                .SelectMany(x => CompilationProperties.TypeManagerProperty.Get(x.Item1).ModulesParts);
            allLibraries = allLibraries.Concat(CompilationProperties.ModuleProperty.Get(param.Controller)).ToArray();

            using (TypeStructuralEqualityComparer.Cache())
            {
                foreach (var lib in allLibraries)
                {
                    // The extractor fills visibilityList, reading ids from currentMap and
                    // placements from sectionMap.
                    new SimpleTraverser(new LibraryVariablesListExtractor(visibilityList, currentMap, sectionMap, false), (o) => ((LibraryElement)o).Children).RunOn(lib.DefaultNamespace);
                }
            }
            // Each run creates a new section, replacing whatever section the image held before.
            param.Image.CommunicationUidSection = new CommunicationUidSection(param.Image, 1);
            // A failing AddMapping is only traced and does not set ContainsError; mappings added
            // before the failure stay, and later ones are skipped.
            try
            {
                foreach (var vli in visibilityList)
                {
                    param.Image.CommunicationUidSection.AddMapping(vli.Name.EscapedValue, vli.CommUid);
                }
            }
            catch (Exception ex)
            {
                EmitTrace(param.Controller, GT._("Generating CommID mapping...") + " " + ex.Message);
            }
        }
    }
}
