/*
 * Carries out the function block diagram (FBD) side of a staged refactoring, with each step bound
 * to a pipeline stage by a Task attribute. The pre-prepare step turns a variable rename into extra
 * rename chunks for ports in other code units that reach the variable through public in/out ports.
 * The check step validates FBD variable chunks and reports the ones whose target is missing. The
 * perform step renames declaring nodes, rewires references in every FBD graph, and rewrites calls,
 * field types and module names after a code unit or project rename. Public in/out port updates are
 * queued as chained post-compile actions that end with a save and a build.
 */
#pragma warning disable 659, 661

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Infrastructure.Service;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.Compiler;
    using RALROVO.SharkPLC.Compiler.Ast;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.Compiler.Utilities;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
    using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
    using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
    using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    using static System.StringComparison;

    using static RALROVO.ApplicationModel.Infrastructure.GlobalContext;

    using static RALROVO.Core.Extensions.DefferedExtensions;
    using static RALROVO.Core.Extensions.FbdHelperExtensions;
    using static RALROVO.Core.Extensions.IdentifierExtensions;
    using static RALROVO.Core.Extensions.ItemPropertyExtensions;
    using static RALROVO.Core.Extensions.RefactorChunkExtensions;
    using static RALROVO.Core.Extensions.SynchronizationContextExtensions;

    /// <summary>
    /// Keeps no state of its own; every step reads the solution again through the GlobalContext
    /// lookups, so its results depend on the solution items present at the time of the call.
    /// </summary>
    internal static class FbdEditorRefactorTask
    {
        #region Prepare

        #region Pre prepare task

        /// <summary>
        /// Walks every variable chunk in the tree, including the root, and gathers the ports in
        /// other code units that use the variable through a public in/out chain. It returns only
        /// the new rename chunks built for those ports, never the input chunk, and returns an empty
        /// list when nothing matches.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrePrepareTask")]
        private static IEnumerable<RefactorChunk> PrePrepareChunk(RefactorChunk chunk)
        {
            // The list of new "external public ports" that our rename chunk now uses
            List<VariableRefactorChunk> chunksNewExternalPublic = new List<VariableRefactorChunk>();

            // Takes a snapshot of the chunk tree so the lookups below do not enumerate it again.
            var vrcs = chunk.DescendantsAndSelf().OfType<VariableRefactorChunk>().ToArray();
            // The map is built once per call and shared by every lookup below; it holds only code
            // units whose FBD graph has at least one port bound to an ExternalElementReference.
            var externalPortMap = CreateExternalPortMap();
            foreach (var vrc in vrcs)
            {
                // Check if node is using other project public port
                if (vrc.Original != null && !string.IsNullOrEmpty(vrc.FullName))
                {
                    // Find project that this variable is from, this is under assumption that renamed variable (which is the variable we originaly refactor) is part in the new name
                    var project = vrc.Original.GetProjectFor();
                    // Use that project to find code unit that this vairable is in
                    var cu = vrc.Original.GetCodeUnitFor(project);
                    // Variables whose code unit cannot be resolved to an element produce no
                    // chunks.
                    if (cu?.Element != null)
                    {
                        // Stays null when an FBD graph has no node declaring the variable, and in
                        // that case nothing is added for this chunk.
                        IEnumerable<FbdPort> affectedPubliPorts = null;
                        // A code unit whose document is not an FbdGraph goes to the else branch,
                        // which searches by the variable name alone.
                        var graph = cu.Element.GetDocument() as FbdGraph;
                        if (graph != null)
                        {
                            // Only the first declaring node with the original name is examined.
                            var node = FindAllNodes(graph, vrc).FirstOrDefault();
                            if (node != null)
                            {
                                // For a call node, the names to follow are the public in/out ports
                                // of the call, not the variable itself.
                                if (node.GetIsCall())
                                {
                                    // Searches from level 1, so ports that refer directly to the
                                    // call's public ports are included in the result.
                                    affectedPubliPorts = GetAllPortsThatUsePublicInOutVariableInCall(node, cu.Element, externalPortMap);
                                }
                                else
                                {
                                    // Level 0: ports that refer to the variable directly are not
                                    // returned; only ports reached through a public in/out port
                                    // one or more hops away are returned.
                                    affectedPubliPorts = GetAllPortsThatUsePublicInOutVariable(vrc.Original.GetNameIdentifier(), cu.Element, externalPortMap);
                                }
                            }
                        }
                        else
                        {
                            // Same name-based search as for an FBD variable node, used when the
                            // code unit holds some other kind of document.
                            affectedPubliPorts = GetAllPortsThatUsePublicInOutVariable(vrc.Original.GetNameIdentifier(), cu.Element, externalPortMap);
                        }

                        if (affectedPubliPorts != null)
                        {
                            // Each converted chunk has the old last name part replaced by the last
                            // part of this chunk's new name.
                            chunksNewExternalPublic.AddRange(ConvertAffectedPublicPortsToRefactorChunks(affectedPubliPorts, vrc));
                        }
                    }
                }
            }

            // Returns only the chunks created here.
            return chunksNewExternalPublic;
        }

        #endregion

        #region Check task

        /// <summary>
        /// Returns null when an earlier task already failed, and otherwise returns the variable
        /// chunks that must be dropped because their original target is absent from the FBD
        /// document.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCheckTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask")]
        private static IEnumerable<RefactorChunk> CheckChunk(RefactorChunk chunk)
        {
            // A failure in an earlier stage stops this step before any document is opened.
            if (TaskInstance.Current.SomeFailed())
            {
                return null;
            }

            // Filters to chunks of FBD code units. The query is lazy, so it runs inside the All
            // call below.
            var vrcs = chunk.DescendantsAndSelf().OfType<VariableRefactorChunk>().Where(_chunk => GetCodeUnitLanguage(_chunk.CodeUnitChunk) == "fbd");

            List<RefactorChunk> vrc2Delete = new List<RefactorChunk>();

            // All stops at the first chunk that returns false, so chunks after the first invalid
            // name are neither traced nor added to the deletion list. Only an invalid name fails
            // the task; a missing target alone does not.
            TaskInstance.Current.SetFailedIf(!vrcs.All(_vrc =>
            {
                // A chunk without an Original has nothing in the document to match, so it passes.
                if (_vrc.Original == null)
                {
                    // This is newly introduced chunk, for example 'Add next function block in series' creates a new variable
                    // so there is no point in checking if there is anything to update
                    return true;
                }

                // Reads the document from the code unit chunk's Original element, not from its
                // Refactored one.
                Item codeUnit = _vrc.CodeUnitChunk.Original.Element;

                // A direct cast, which throws InvalidCastException if the document is not an
                // FbdGraph.
                FbdGraph document = (FbdGraph)codeUnit.GetDocument();
                
                // Counts as found when either a declaring node or a public port carries the
                // original name.
                var found = TryFind(document, _vrc);
                var properName = HasValidName(document, _vrc);

                // Both trace messages are formatted with the Id of the chunk passed to this
                // method.
                RefactorTask.EmitTraceIf(!found, _vrc, GT._("{0} variable refactor chunk's Original target was not found in code unit {1}"), chunk.Id, codeUnit.GetName());
                RefactorTask.EmitTraceIf(!properName, _vrc, GT._("{0} variable refactor chunk's Refactored result doesn't fit allowed naming structure for {1}"), chunk.Id, codeUnit.GetName());

                // A missing target only flags the chunk; the value returned to All still depends
                // on the name check alone.
                if (!found)
                {
                    // Flag this chunk for deletion
                    vrc2Delete.Add(_vrc);
                }
                // If there is no place for this variable to ue, then mark it as no needed

                return properName;
            }));

            // Empty when every checked chunk was found in its document.
            return vrc2Delete;
        }

        #endregion

        #region Perform check task

        /// <summary>
        /// Applies every change for the root chunk and returns each item it touched: code units,
        /// and the projects reported by the reflection helpers. Returns an empty set when an
        /// earlier task failed.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask")]
        private static IEnumerable<Item> PerformChanges(RefactorChunk rootchunk, IEnumerable<Item> units)
        {
            // Never changes, so each "affected |= allowCheckOnly" below marks the code unit as
            // affected.
            bool allowCheckOnly = true;

            // Check if any other task has failed
            if (TaskInstance.Current.SomeFailed())
            {
                return Enumerable.Empty<Item>();
            }

            var affectedItems = new HashSet<Item>();
            FbdGraph[] graphs = null;
            var vrcs = rootchunk.DescendantsAndSelf().OfType<VariableRefactorChunk>().ToArray();
            // Receives the public ports taken over by the deferred public-port pass;
            // ReflectChanges is told to skip them so they are not rebound here.
            var publicPortsReflected = Enumerable.Empty<FbdPort>();


            // Every code unit in the solution whose document is an FbdGraph. This same array
            // serves both reflection passes.
            graphs = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("codeunit").OfType<Item>().Select((x) =>
            {
                return x.GetDocument() as FbdGraph;
            }).Where(x => x != null).ToArray();

            var externalPortMap = CreateExternalPortMap();
            // With checkOnly false, the public ports are not changed here; they are queued as
            // post-compile actions and only their projects are returned.
            affectedItems.AddRange(
                ReflectChangesPublicPorts(
                    vrcs.Select((x) => new Tuple<VariableRefactorChunk, CodeUnitRefactorChunk>(x, x.CodeUnitChunk)),
                    graphs,
                    externalPortMap,
                    out publicPortsReflected,
                    false));
            // Node renames and reference rewiring are carried out inside the UIContext through
            // SendInContext.
            SynchronizationContextExtensions.SendInContext(UIContext, a =>
            {
                foreach (var chunk in vrcs)
                {
                    // Only FBD code units get node renames, but ReflectChanges still runs for
                    // every chunk, so FBD references to variables from other languages are rewired
                    // as well.
                    if (GetCodeUnitLanguage(chunk.CodeUnitChunk) == "fbd")
                    {
                        PerformChanges(chunk);
                        // Reports the refactored code unit, since its graph was just edited.
                        affectedItems.Add(chunk.CodeUnitChunk.Refactored.Element);
                    }
                    IEnumerable<FbdNode> reflected = null;
                    ReflectChanges(chunk, graphs, publicPortsReflected, out reflected, false);
                }
            }, null);

            // Code unit rename, update calls of the renamed FB or FUN in all code units
            if (rootchunk is CodeUnitRefactorChunk cucroot &&
                !string.IsNullOrEmpty(cucroot.FullName))
            {
                // Every code unit in the solution is scanned for calls to the renamed function
                // block or function.
                var solutionCodeUnits = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("codeunit").OfType<Item>().ToArray();
                if (solutionCodeUnits != null && solutionCodeUnits.Length != 0)
                {
                    var changedCodeUnits = new HashSet<Item>();
                    // The old name comes from the chunk's OldFullName and the new one from the
                    // escaped declaration name on the refactored element.
                    var typenameold = CanonicalCompoundIdentifier.Create(Compiler.ParseName(cucroot.OldFullName), false);
                    var typenamenew = CanonicalCompoundIdentifier.Create(Compiler.ParseName(CodeUnitProperties.DeclarationFullNameEscapedProperty.Get(cucroot.Refactored.Element)), true);

                    foreach (Item itemcodeunit in solutionCodeUnits)
                    {
                        bool affected = false;
                        // Find in item description and check FB or FUN names
                        if (itemcodeunit.GetDocument() is FbdGraph gr)
                        {
                            foreach (var node in gr.Nodes)
                            {
                                // Calls are rewritten only when the called element's module name
                                // matches this project's name, so an equally named type from
                                // another module is left alone.
                                string projectName = cucroot.ProjectChunk.Original.GetName();
                                if (node.Call != null &&
                                    node.Call.Element != null &&
                                    node.Call is ExternalElementReference callRef &&
                                    node.Call.Element.FullNameIdentifier.Equals(typenameold) &&
                                    node.Call.Element.GetModuleName().AsIdentifier().Equals(projectName.AsIdentifier()))
                                {
                                    if (node.FieldDef != null)
                                    {
                                        // The instance field keeps its module name and only its
                                        // type name changes.
                                        node.FieldDef.Type = LibraryElementReference.Create(typenamenew, node.FieldDef.Type.ModuleName);
                                    }

                                    // The call reference is created again against the code unit
                                    // being scanned, with the new type name and the old module
                                    // name.
                                    node.Call = ExternalElementReference.Create(itemcodeunit, typenamenew, callRef.ModuleName);

                                    if (node.Ports.Count > 0)
                                    {
                                        foreach (var port in node.Ports)
                                        {
                                            if (port.Variable != null && port.Variable is ExternalElementReference portRef)
                                            {
                                                // Ports whose escaped name starts with the old type
                                                // name are rebased. For example, with old type A,
                                                // new type B and port A.Start, the new identifier is
                                                // the parts of B followed by the last part, Start.
                                                if (portRef.FullNameIdentifier.CanonicalForm.EscapedValue.StartsWith(typenameold.CanonicalForm.EscapedValue))
                                                {
                                                    var portIdentifier = CanonicalCompoundIdentifier.Create(typenamenew.Value.Concat(new[] { portRef.FullNameIdentifier.Value.Last() }), false);
                                                    port.Variable = ExternalElementReference.Create(itemcodeunit, portIdentifier, portRef.ModuleName);
                                                }
                                            }
                                        }
                                    }

                                    // Marks the code unit once at least one call in it has
                                    // matched.
                                    affected = true;
                                }
                            }
                        }

                        if (affected)
                        {
                            changedCodeUnits.Add(itemcodeunit);
                        }
                    }

                    // These code units are added to the result; this branch does not save them
                    // itself.
                    affectedItems.AddRange(changedCodeUnits);
                }
            }

            // Project rename: rewrites module names inside the renamed project, then in every
            // other project that references the old module name.
            if (rootchunk is ProjectRefactorChunk prc &&
                !string.IsNullOrEmpty(prc.NewName))
            {
                // The old module name comes from ModuleNameProperty on the original project and
                // falls back to OldName when that property is null.
                var projectNameOLD = CompilationProperties.ModuleNameProperty.Get(prc.Original) ??
                                      prc.OldName;
                // All code units that now sit under the renamed project.
                var projects = 
                    prc.Refactored.Element.Descendants().WhereIsItem("codeunit").OfType<Item>().ToArray();
                if (projects != null && projects.Length != 0)
                {
                    var changedCodeUnits = new HashSet<Item>();
                    foreach (Item itemcodeunit in projects)
                    {
                        bool affected = false;
                        // Find in item description and check FB or FUN names
                        if (itemcodeunit.GetDocument() is FbdGraph gr)
                        {
                            foreach (var node in gr.Nodes)
                            {
                                if (node.Call != null)
                                {
                                    foreach (var port in node.Ports)
                                    {
                                        if (port.Variable is ExternalElementReference eref0)
                                        {
                                            // Without an explicit new name, ChangeModule takes the
                                            // module name of the refactored project element.
                                            port.Variable = ChangeModule(prc.Refactored,
                                                eref0,
                                                projectNameOLD);
                                            affected |= allowCheckOnly;
                                        }
                                        // An expression port wraps its reference, so the inner
                                        // ExternalElementReference is rewritten in place.
                                        if (port.Variable is ExpressionReference eref1)
                                        {
                                            if (eref1.Reference is ExternalElementReference eref2)
                                            {
                                                eref1.Reference = ChangeModule(prc.Refactored,
                                                    eref2,
                                                    projectNameOLD);
                                                affected |= allowCheckOnly;
                                            }
                                        }
                                    }
                                    if (node.Call is ExternalElementReference eref3)
                                    {
                                        node.Call = ChangeModule(prc.Refactored,
                                            eref3,
                                            projectNameOLD);
                                        affected |= allowCheckOnly;
                                    }

                                    if (node.FieldDef != null)
                                    {
                                        // The field type's module is compared as an identifier,
                                        // and only a match with the old module name is replaced.
                                        if (node.FieldDef.Type.ModuleName.AsIdentifier().Equals(
                                            projectNameOLD.AsIdentifier()))
                                        {
                                            node.FieldDef.Type = LibraryElementReference.Create(node.FieldDef.Type.FullNameIdentifier, CompilationProperties.ModuleNameProperty.Get(prc.Refactored.Element));
                                        }
                                    }
                                }

                                // Variable nodes: their ports and their own variable reference are
                                // rebound the same way.
                                if (node.VariableRef != null)
                                {
                                    foreach (var port in node.Ports)
                                    {
                                        if (port.Variable is ExternalElementReference eref0)
                                        {
                                            port.Variable = ChangeModule(prc.Refactored,
                                                eref0,
                                                projectNameOLD);
                                            affected |= allowCheckOnly;
                                        }
                                    }

                                    if (node.VariableRef is ExternalElementReference eref3)
                                    {
                                        node.VariableRef = ChangeModule(prc.Refactored,
                                            eref3,
                                            projectNameOLD);
                                        affected |= allowCheckOnly;
                                    }
                                }
                            }

                        }

                        if (affected)
                        {
                            changedCodeUnits.Add(itemcodeunit);
                        }
                    }

                    // In this branch the changed code units are saved at once through SaveTask.
                    if (changedCodeUnits.Count > 0)
                    {
                        SaveTask.InvokeSaveMany(default(CancellationToken), changedCodeUnits.ToArray());
                    }

                    affectedItems.AddRange(changedCodeUnits);
                }

                // The new module name is read from the refactored project and passed explicitly to
                // ChangeModule in the other projects.
                string newModuleName = CompilationProperties.ModuleNameProperty.Get(prc.Refactored.Element);
                // Update all modulenames in AutomationComponents
                foreach (Item project in GlobalContext.LookupManager.GlobalLookup["codeproj"]
                    .Where(x => !x.GetName().AsIdentifier().Equals(newModuleName.AsIdentifier()))
                    .Where(x => CompilationProperties.ModuleReferencesProperty.Get(x).Contains(new ModuleReference() { ModuleRef = projectNameOLD }))
                    .OfType<Item>().ToArray()) // there must be activity that will enumerate array before it gets chaged
                {
                    // A project other than the renamed one whose module references include the old
                    // name; each of its code units is rewritten to point at the new module name.
                    var codeunits = project.Descendants().WhereIsItem("codeunit").OfType<Item>().ToArray();
                    if (codeunits != null && codeunits.Length != 0)
                    {
                        var changedCodeUnits = new HashSet<Item>();
                        foreach (Item itemcodeunit in codeunits)
                        {
                            bool affected = false;
                            // Find in item description and check FB or FUN names
                            if (itemcodeunit.GetDocument() is FbdGraph gr)
                            {
                                foreach (var node in gr.Nodes)
                                {
                                    // FBD
                                    if(node.Call != null)
                                    {
                                        foreach (var port in node.Ports)
                                        {
                                            if (port.Variable is ExternalElementReference eref0)
                                            {
                                                // The project being scanned is the using module, so
                                                // a reference whose module is not the old name is
                                                // created again for this code unit with no module
                                                // override.
                                                port.Variable = ChangeModule(itemcodeunit.GetRef(),
                                                    eref0,
                                                    projectNameOLD,
                                                    newModuleName);
                                                affected |= allowCheckOnly;
                                            }
                                            if (port.Variable is ExpressionReference eref1)
                                            {
                                                if (eref1.Reference is ExternalElementReference eref2)
                                                {
                                                    eref1.Reference = ChangeModule(itemcodeunit.GetRef(),
                                                        eref2,
                                                        projectNameOLD,
                                                        newModuleName);
                                                    affected |= allowCheckOnly;
                                                }
                                            }
                                        }
                                        if (node.Call is ExternalElementReference eref3)
                                        {
                                            node.Call = ChangeModule(itemcodeunit.GetRef(),
                                                eref3,
                                                projectNameOLD,
                                                newModuleName);
                                            affected |= allowCheckOnly;
                                        }
                                        if (node.FieldDef != null)
                                        {
                                            if (node.FieldDef.Type.ModuleName.AsIdentifier().Equals(
                                                projectNameOLD.AsIdentifier()))
                                            {
                                                // Field types that used the old module get the new
                                                // module name directly.
                                                node.FieldDef.Type = LibraryElementReference.Create(node.FieldDef.Type.FullNameIdentifier, newModuleName);
                                            }
                                        }
                                    }
                                    
                                    // Variable
                                    if(node.VariableRef != null)
                                    {
                                        foreach (var port in node.Ports)
                                        {
                                            if (port.Variable is ExternalElementReference eref0)
                                            {
                                                port.Variable = ChangeModule(itemcodeunit.GetRef(),
                                                    eref0,
                                                    projectNameOLD,
                                                    newModuleName);
                                                affected |= allowCheckOnly;
                                            }
                                        }
                                        
                                        if (node.VariableRef is ExternalElementReference eref3)
                                        {
                                            node.VariableRef = ChangeModule(itemcodeunit.GetRef(),
                                                eref3,
                                                projectNameOLD,
                                                newModuleName);
                                            affected |= allowCheckOnly;
                                        }
                                    }

                                }
                            }

                            if (affected)
                            {
                                changedCodeUnits.Add(itemcodeunit);
                            }
                        }

                        // Code units in referencing projects are reported but not saved here.
                        affectedItems.AddRange(changedCodeUnits);
                    }
                }
            }

            // A HashSet, so an item touched by several passes appears once.
            return affectedItems;
        }
        #endregion
        #endregion

        #region Commong methods
        /// <summary>
        /// Prefers the resolved Original element, then the resolved Refactored one, and otherwise
        /// the chunk's ImplementationLanguage. For example, a new code unit with no resolved
        /// element reports its ImplementationLanguage. Returns null for a null chunk.
        /// </summary>
        private static string GetCodeUnitLanguage(CodeUnitRefactorChunk chunk)
        {
            if (chunk == null)
            {
                return null;
            }

            if (chunk.Original != null && chunk.Original.IsResolved)
            {
                return chunk.Original.Element.Get<string>(CodeUnitProperties.CodeUnitLanguageTypeProperty);
            }
            if (chunk.Refactored != null && chunk.Refactored.IsResolved)
            {
                return chunk.Refactored.Element.Get<string>(CodeUnitProperties.CodeUnitLanguageTypeProperty);
            }

            return chunk.ImplementationLanguage;
        }

        /// <summary>
        /// Uses the same order as GetCodeUnitLanguage but has no fallback: returns null when
        /// neither element is resolved or when the document is not an FbdGraph.
        /// </summary>
        private static FbdGraph GetCodeUnitGraph(CodeUnitRefactorChunk chunk)
        {
            if (chunk == null)
            {
                return null;
            }

            if (chunk.Original != null && chunk.Original.IsResolved)
            {
                return chunk.Original.Element.GetDocument() as FbdGraph;
            }
            if (chunk.Refactored != null && chunk.Refactored.IsResolved)
            {
                return chunk.Refactored.Element.GetDocument() as FbdGraph;
            }
            return null;
        }
        #endregion

        #region Common for pre prepare and check

        /// <summary>
        /// True when the chunk's original name appears either as a declaring node or as a public
        /// port in the document.
        /// </summary>
        private static bool TryFind(FbdGraph document, VariableRefactorChunk chunk)
        {
            return FindAllNodes(document, chunk).FirstOrDefault() != null ||
                   FindAllPublicPorts(document, chunk).FirstOrDefault() != null;
        }

        /// <summary>
        /// Matches on the Original name only, so it requires chunk.Original to be set. Only nodes
        /// that declare a local or IO variable are returned.
        /// </summary>
        private static IEnumerable<FbdNode> FindAllNodes(FbdGraph document, VariableRefactorChunk chunk)
        {
            // Is it an original or refactored?
            var fullname = chunk.Original.GetNameIdentifier();

            return document.Nodes.Where( n => n.GetDeclaresLocalOrIo() && n.GetFullNameAsIdentifier().Equals(fullname) );
        }

        /// <summary>
        /// Returns ports bound to an external element whose public port full name equals the
        /// chunk's original name.
        /// </summary>
        private static IEnumerable<FbdPort> FindAllPublicPorts(FbdGraph document, VariableRefactorChunk chunk)
        {
            // Is it an original or refactored?
            var fullname = chunk.Original.GetNameIdentifier();

            return document.Ports.Where(p => p.Variable is ExternalElementReference && p.CreatePublicPortFullName().Equals(fullname)); // has public port, if containing/invoke FB or function that has public in or public in/out port

        }

        /// <summary>
        /// A null FullName always passes. Otherwise the name without its last part must equal
        /// either the document's code unit name or the code unit chunk's full name. For example,
        /// Prog.Speed passes when the document belongs to Prog, or when the code unit chunk is
        /// named Prog.
        /// </summary>
        private static bool HasValidName(FbdGraph document, VariableRefactorChunk chunk)
        {
            if (chunk.FullName == null)
            {
                return true;
            }

            var parts = Compiler.ParseName(chunk.FullName);
            // Drops the variable's own name, leaving the owner prefix.
            var viprefix = parts.Take(parts.Length - 1).ToArray();
            var viprefixname = viprefix.AsIdentifier();

            var documentname = Compiler.ParseName(document.GetCodeUnitFullNameEscaped()).AsIdentifier();

            if (viprefixname.Equals(documentname))
            {
                return true;
            }

            // Compares against the whole code unit chunk name, without removing a last part.
            var cucparts = Compiler.ParseName(chunk.CodeUnitChunk.FullName);
            var cuc_viprefix = cucparts.ToArray();
            var cuc_viprefixname = cuc_viprefix.AsIdentifier();


            return viprefixname.Equals(cuc_viprefixname);
        }
        #endregion

        #region Task - PrepareTask

        /// <summary>
        /// Returns a reference for usingModuleref's element that points at the new module name when
        /// the reference's module equals projectNameOLD. Otherwise it returns the reference created
        /// again for that element with no module override.
        /// </summary>
        private static ExternalElementReference ChangeModule(ItemReference usingModuleref, ExternalElementReference reference, string projectNameOLD = null, string projectNameNEW = null)
        {
            // Yields a module name only for an old-module match: projectNameNEW when given, or
            // otherwise the ModuleNameProperty of the using module element. For any other
            // reference it yields null.
            Func<ExternalElementReference, string> nameme = extRef =>
            {
                string ret = null;

                if (!string.IsNullOrEmpty(projectNameOLD) &&
                    extRef.ModuleName
                    .AsIdentifier()
                    .Equals(projectNameOLD.AsIdentifier()))
                {
                    ret = string.IsNullOrEmpty(projectNameNEW)
                            ? CompilationProperties.ModuleNameProperty.Get(usingModuleref.Element)
                            : projectNameNEW;
                }

                return ret;
            };

            string projectname = nameme(reference);
            ExternalElementReference newreference = null;

            // When the original reference does not match, the check is repeated on a reference
            // created for the using module's element.
            if (string.IsNullOrEmpty(projectname))
            {
                newreference = ExternalElementReference.Create(usingModuleref.Element, reference);
                projectname = nameme(newreference);
            }

            if (!string.IsNullOrEmpty(projectname))
            {
                // A match, from either attempt, produces a reference with the module name set
                // explicitly.
                return ExternalElementReference.Create(usingModuleref.Element, reference, projectname);
            }

            // Non-null whenever the first attempt did not match, since the recreated reference is
            // returned as is.
            return newreference;
        }

        #region SetInitVal

        /// <summary>
        /// For a variable node, sets the initial value on its field definition. For a call node, a
        /// null value clears every port default and the field's initial value. Any other value is
        /// parsed as a structure initializer, each field is sent to the port whose last name part
        /// matches, and the fields left over become the node's own initial value.
        /// </summary>
        internal static void SetNodeInitialValue(FbdNode node, string initVal)
        {
            if (node.Call == null)
            {
                if (node.FieldDef != null)
                {
                    // Applies the same value to every field the node shares, through
                    // ProcessEqualFields.
                    node.ProcessEqualFields((_node, _value) =>
                    {
                        _node.InitialValue = _value;
                    }, initVal);
                }
                else
                {
                    CommonTaskHelpers.EmitError("FBD Node initial value setter", @"Field definition not found for node {0}", node.NameIdentifier.OptEscapedValue);
                }
            }
            else
            {
                if (node.Ports != null)
                {
                    // Null clears everything: each port's default and the node field's initial
                    // value.
                    if (initVal == null)
                    {
                        foreach (var p in node.Ports)
                        {
                            if (p.Setting != null)
                            {
                                p.Setting.DefaultValue = null;
                            }
                            else
                            {
                                CommonTaskHelpers.EmitError("FBD Node initial value setter", @"Port {0} hasn't settings", p.Variable?.GetNameIdentifier().OptEscapedValue ?? @"(VaribleNotFound)");
                            }
                        }
                        if (node.FieldDef != null)
                        {
                            node.ProcessEqualFields<string>((_node, _value) =>
                            {
                                _node.InitialValue = _value;
                            }, initVal);
                        }
                    }
                    else
                    {
                        // Goes on only when the first tuple item is null and the second has
                        // children; any other parse result is reported as an error.
                        var result = Compiler.ParseInitVal(initVal, true);
                        if (result.Item1 == null && result.Item2 != null && result.Item2.Children != null)
                        {
                            var portsInitValSet = new List<FbdPort>();
                            string notUsedOptionsList = string.Empty;
                            foreach (var n in result.Item2.Children)
                            {
                                // Only structure field entries are handled; any other child is
                                // reported as unsupported.
                                if (n is StructureFieldInitialValueNode sfiv)
                                {
                                    if (sfiv.Children != null && sfiv.Children.Count() > 0)
                                    {
                                        // A port matches when the last part of its variable's
                                        // compound name equals the field name. For example, field
                                        // IN matches a port whose variable name ends in IN.
                                        var matchedPorts = node.Ports.Where(p => {
                                            if (p.Variable != null)
                                            {
                                                if (p.Variable.GetNameIdentifier() is ICompoundIdentifier complexname &&
                                                    complexname.Count > 0)
                                                {
                                                    return sfiv.FieldName.AsIdentifier().Equals(complexname.Last());
                                                }
                                            }
                                            return false;
                                        });
                                        // With exactly one match, the port default is taken from
                                        // the text of the field's first child.
                                        if(matchedPorts.Count() == 1)
                                        {
                                            var matchedPort = matchedPorts.ElementAt(0);
                                            portsInitValSet.Add(matchedPort);
                                            SetPortInitialValue(matchedPort, sfiv.Children.ElementAt(0).TextOrigin);
                                        }
                                        else if(matchedPorts.Count() == 0 && sfiv != null)
                                        {
                                            // Unmatched fields are kept as text in a
                                            // comma-separated list, to go to the node's own
                                            // initial value.
                                            if(!string.IsNullOrEmpty(notUsedOptionsList))
                                            {
                                                notUsedOptionsList += ",";
                                            }
                                            notUsedOptionsList += sfiv.TextOrigin;
                                        }
                                        else
                                        {
                                            // Reached when several ports match the same field.
                                            CommonTaskHelpers.EmitError("FBD Node initial value setter", @"Port for initial value {0} not found", sfiv.FieldName); 
                                        }
                                    }
                                    else
                                    {
                                        CommonTaskHelpers.EmitError("FBD Node initial value setter", @"Unsupported type of initial value (children) {0}", initVal);
                                    }
                                }
                                else
                                {
                                    CommonTaskHelpers.EmitError("FBD Node initial value setter", @"Unsupported type of initial value {0}", initVal);
                                }
                            }

                            // Ports that got no value here are cleared, so a new initializer
                            // replaces earlier defaults instead of merging with them.
                            foreach (var p in node.Ports.Where(x => !portsInitValSet.Contains(x)))
                            {
                                if (p.Setting != null)
                                {
                                    p.Setting.DefaultValue = null;
                                }
                            }
                            if(node.FieldDef != null)
                            {
                                if(!string.IsNullOrEmpty(notUsedOptionsList))
                                {
                                    // A structure initializer needs brackets, so for example A :=
                                    // 1,B := 2 becomes (A := 1,B := 2).
                                    if(result.Item2 is StructureInitialValueNode && !notUsedOptionsList.StartsWith("("))
                                    {// we need brackets
                                        notUsedOptionsList = string.Format("({0})", notUsedOptionsList);
                                    }
                                    node.ProcessEqualFields((_node, _value) =>
                                    {
                                        _node.InitialValue = _value; 
                                    }, notUsedOptionsList);
                                }
                                else
                                {
                                    // When every field went to a port, the node field's initial
                                    // value is cleared.
                                    node.ProcessEqualFields<string>((_node, _value) =>
                                    {
                                        _node.InitialValue = _value;
                                    }, null);
                                }
                            }
                        }
                        else
                        {
                            CommonTaskHelpers.EmitError("FBD Node initial value setter", @"System couldn't parse initial value {0}", initVal);
                        }
                    }
                }
                else
                {
                    CommonTaskHelpers.EmitError("FBD Node initial value setter", @"Ports not found for node {0}", node.NameIdentifier.OptEscapedValue);
                }
            }
        }

        /// <summary>
        /// Writes the value to the port's default. For a resolved variable of an enumerated type,
        /// it adds the type's escaped name and '#'; for example, type Color with value Red gives
        /// Color#Red.
        /// </summary>
        private static void SetPortInitialValue(FbdPort port, string initialValue)
        {
            if (port.Setting != null)
            {
                bool enumInitialValSet = false;
                // check if variable is enumerated type in a library
                if (port.Variable != null && port.Variable.IsResolved && port.Variable.Element != null)
                {
                    if (port.Variable.Element is Variable var && var.Type is EnumeratedType)
                    {
                        // add prefix
                        port.Setting.DefaultValue = 
                            var.Type.FullNameIdentifier.CanonicalForm.EscapedValue + 
                            "#" + 
                            initialValue;
                        enumInitialValSet = true;
                    }
                }
                // Non-enumerated or unresolved variables get the raw text.
                if(!enumInitialValSet)
                {
                    port.Setting.DefaultValue = initialValue;
                }
            }
            else
            {
                CommonTaskHelpers.EmitError("FBD Node initial value setter", @"Port {0} hasn't settings", port.Variable?.GetNameIdentifier().OptEscapedValue ?? @"(VaribleNotFound)");
            }
        }

        #endregion

        #region PublicVarProcessing

        /// <summary>
        /// Creates a map of external ports from each code unit in the solution.
        /// </summary>
        private static Dictionary<Item, FbdPort[]> CreateExternalPortMap()
        {
            var map = new Dictionary<Item, FbdPort[]>();
            var collection = new List<FbdPort>();
            var solutionitems = RALROVO.ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["solution_items"].ToArray();
            foreach (Item item in solutionitems.WhereIsItem("codeunit").OfType<Item>())
            {
                if (item.GetDocument() is FbdGraph doc)
                {
                    // One list is reused for every document; it is cleared for each document and
                    // copied with ToArray, so each map entry gets its own array.
                    collection.Clear();
                    foreach (var fbport in doc.Ports)
                    {
                        if (fbport.Variable is ExternalElementReference)
                        {
                            collection.Add(fbport);
                        }
                    }
                    if (collection.Count > 0)
                    {
                        // Code units that have no such ports are left out of the map.
                        map.Add(item, collection.ToArray());
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Returns ports in other code units that refer to variableName declared in sourceCu,
        /// following public in/out ports from one code unit to the next. Ports at level 0 are only
        /// stepping stones; from level 1 on, each matching port is returned.
        /// </summary>
        private static IEnumerable<FbdPort> GetAllPortsThatUsePublicInOutVariable(
            IIdentifier               variableName,
            Item                      sourceCu,
            Dictionary<Item, FbdPort[]> externalPortMap,
            uint                      level = 0)
        {
            List<FbdPort> ports = new List<FbdPort>();

            // A null name gives an empty list.
            if (variableName != null)
            {
                var cuidentifier = sourceCu.GetCodeUnitFullNameAsIdentifier();

                foreach (var p in externalPortMap)
                {
                    // The source code unit's own ports are never returned.
                    if (p.Key != sourceCu)
                    {                        
                        foreach (var port in p.Value)
                        {
                            if (port.Variable is ExternalElementReference eref)
                            {
                                // The referenced variable must be declared in <sourceCu>
                                if (!cuidentifier.Equals(eref.Reference?.Element?.ParentElement.FullNameIdentifier))
                                {
                                    // Skips references whose declaring parent is not sourceCu.
                                    continue;
                                }

                                if (variableName.Equals(eref.GetNameIdentifier()))
                                {
                                    // Direct users are left out at level 0, so a caller starting
                                    // at 0 gets only ports one or more public hops away.
                                    if(level > 0)
                                    {
                                        ports.Add(port);
                                    }
                                    // Only a public in/out port carries the name further: the
                                    // search repeats under that port's public name, in its own
                                    // code unit, one level deeper.
                                    if(port.Setting?.IsPublicInputOutput ?? false)
                                    {// recursion to find other projects that use this project
                                        ports.AddRange(GetAllPortsThatUsePublicInOutVariable(port.CreatePublicPortFullName(), port.GetCodeUnit(), externalPortMap, level+1));
                                    }
                                }
                            }
                        }                   
                    }
                }
            }

            return ports;
        }

        /// <summary>
        /// Gathers the users of each public in/out port of the call node, starting at level 1 so
        /// that direct users are returned.
        /// </summary>
        private static IEnumerable<FbdPort> GetAllPortsThatUsePublicInOutVariableInCall(
            FbdNode                     callNode,
            Item                        sourceCu,
            Dictionary<Item, FbdPort[]> externalPortMap)
        {
            List<FbdPort> ports = new List<FbdPort>();

            foreach(var port in callNode.Ports.Where(p => p.GetIsPublicInputOutput()))
            {
                ports.AddRange(GetAllPortsThatUsePublicInOutVariable(port.CreatePublicPortFullName(), sourceCu, externalPortMap, 1));
            }

            return ports;
        }

        /// <summary>
        /// Builds one rename chunk for each port whose name holds the renamed variable's last part.
        /// The last occurrence of that part is replaced case-insensitively. For example, with Speed
        /// renamed to Rate, a last name part parsed as Pump and Speed becomes Pump.Rate, and the
        /// leading compound parts are kept.
        /// </summary>
        private static IEnumerable<VariableRefactorChunk> ConvertAffectedPublicPortsToRefactorChunks(
            IEnumerable<FbdPort>   affectedPorts, 
            VariableRefactorChunk  chunk)
        {
            var vrcs = new List<VariableRefactorChunk>();
            // The old last name part, taken from the original variable.
            string namePart1 = Compiler.ParseName(chunk.Original.GetNameIdentifier().Value).Last();
            // The new last name part, taken from the chunk's new FullName.
            string namePart2 = Compiler.ParseName(chunk.FullName).Last();

            foreach (var port in affectedPorts)
            {
                // We maniplute strings not identifiers because identifiers are like C# strings
                // ie. immutable
                // Thus, instead we touch the actual string in the ports
                // Get name from old original node
                // Reconstruct name
                var identi = port.Variable.GetNameIdentifier();
                string value = identi.Value;
                List<string> extra = new List<string>();
                if (identi is ICompoundIdentifier collectionIdentifier)
                {
                    // Every compound part except the last is copied unchanged.
                    extra.AddRange(collectionIdentifier.Value.Take(collectionIdentifier.Count - 1));
                    value = collectionIdentifier.Value.Last();
                }
                var parts = Compiler.ParseName(value);
                // Replace the part that is new and old
                for (int i = parts.Length - 1; i >= 0; i--)
                {
                    
                    // Scans from the end, so only the last matching part is replaced.
                    if (parts[i].Equals(namePart1, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        parts[i] = namePart2;
                        break;
                    }
                }
                // Re-build identifier
                extra.Add(string.Join(".", parts));
                var newIdenti = CasePreservingCompoundIdentifier.Create(extra);
                // Ports whose rebuilt name is unchanged produce no chunk.
                if (!identi.Equals(newIdenti))
                {
                    vrcs.Add(new VariableRefactorChunk
                    {
                        Original = port.Variable,
                        FullName = newIdenti.EscapedValue
                    });
                }
            }
        
            return vrcs;
        }

        /// <summary>
        /// Renames every declaring node for the chunk in its code unit's graph and, when given,
        /// sets the new type and initial value. Throws when the code unit has no FBD graph or when
        /// the chunk has no Original.
        /// </summary>
        private static void PerformChanges(VariableRefactorChunk chunk)
        {
            var    graph    = GetCodeUnitGraph(chunk.CodeUnitChunk);
            if(graph == null)
            {
                throw new System.NullReferenceException("Refactor - PerformChanges - document for code unit is null");
            }

            // Takes the last part of the new name. For example, FullName Prog.Speed gives Speed; a
            // null FullName uses the original's escaped full name instead.
            var newVarname = Compiler.ParseName(chunk.FullName ?? chunk.Original.GetFullNameEscaped()).Last().AsIdentifier(true);

            if (chunk.Original == null)
            {
                throw new System.NotSupportedException();
            }
            bool graphModified = false;
            foreach (var vri in FindAllNodes(graph, chunk))
            {
                graphModified = true;
                vri.NameIdentifier = newVarname;
                // Ports of a declaring node that hold a ScopedVariableReference take the new name
                // as well.
                if(vri.GetDeclaresLocalOrIo())
                {
                    foreach(var port in vri.Ports)
                    {
                        if(port.Variable is ScopedVariableReference)
                        {
                            ((ScopedVariableReference)port.Variable).NameIdentifier = newVarname;
                        }
                    }
                }
                // A type change replaces the field type with a reference to the chunk's type
                // element.
                if (chunk.Type != null)
                {
                    vri.FieldDef.Type = chunk.Type.Element.GetRef();
                }
                // Applied only when InitVal has a value; SetNodeInitialValue then decides between
                // a field value and port defaults.
                if (chunk.InitVal.HasValue)
                {
                    SetNodeInitialValue(vri, (string)chunk.InitVal);
                }
            }

            // graph modified this will automaticaly mark cu as changed
            if (graph != null && graphModified)
            {
                // The version is bumped only when at least one node was renamed.
                graph.IncrementVersion(100, true);
            }
        }

        /// <summary>
        /// Rebinds ports and variable nodes in the given graphs from the chunk's Original reference
        /// to its Refactored one, and returns the parent projects involved. With checkOnly, it only
        /// collects without changing anything. Returns nothing when Original is null or equals
        /// Refactored.
        /// </summary>
        internal static IEnumerable<Item> ReflectChanges(VariableRefactorChunk chunk, FbdGraph[] graphs, IEnumerable<FbdPort> portsToSkip, out IEnumerable<FbdNode> nodesReflected, bool checkOnly)
        {
            nodesReflected = new List<FbdNode>();
            if (chunk.Original == null || Equals(chunk.Original, chunk.Refactored))
            {
                return Enumerable.Empty<Item>();
            }

            HashSet<Item> projectsToReflectSave = new HashSet<Item>();

            var comparer = EqualityComparer<DeferredReference>.Default;
            // Compares port variables with the default DeferredReference equality, and leaves out
            // ports already handled by the public-port pass.
            var affectedPorts = graphs
                .SelectMany(g => g.Ports, (graph, port) => new { graph, port })
                .Where(a => comparer.Equals(a.port.Variable, chunk.Original) && !portsToSkip.Contains(a.port))
                .Select(a => new { proj = a.graph.ParentProject, graph = a.graph, port = a.port });
            foreach (var port in affectedPorts)
            {
                if (checkOnly == false)
                {// do not modify for check only
                    port.port.Variable = chunk.Refactored;
                }
                if (port.proj != null)
                {
                    projectsToReflectSave.Add(port.proj);
                    if (checkOnly == false)
                    {// do not modify for check only
                        // The external references are rebuilt against the port's project after the
                        // rebinding.
                        port.port.BuildExternalReferences(port.proj);
                    }
                }
            }

            // A lazy query, so it is evaluated again each time it is enumerated.
            var affectedNodes = graphs.SelectMany(g => g.Nodes, (graph, node) => new { graph, node }).Where(a => comparer.Equals(a.node.VariableRef, chunk.Original)).Select(a => new { proj = a.graph.ParentProject, node = a.node });
            foreach (var node in affectedNodes)
            {
                if (checkOnly == false)
                {// do not modify for check only
                    node.node.VariableRef = chunk.Refactored;
                }

                if (node.proj != null)
                {
                    if (checkOnly == false)
                    {// do not modify for check only
                        node.node.BuildExternalReferences(node.proj);
                    }
                    projectsToReflectSave.Add(node.proj);
                }
            }

            // Enumerating affectedNodes again here runs the query against the node references as
            // they are now.
            nodesReflected = new List<FbdNode>(affectedNodes.Select(x => x.node));
            return projectsToReflectSave;
        }

        /// <summary>
        /// Finds the public in/out ports in every graph that carry one of the chunks' original
        /// names, orders them by how many downstream users each has, and, unless checkOnly is set,
        /// queues their updates as post-compile actions. Returns their projects and hands back the
        /// ports it took.
        /// </summary>
        internal static IEnumerable<Item> ReflectChangesPublicPorts(IEnumerable<Tuple<VariableRefactorChunk, CodeUnitRefactorChunk>> chunks, FbdGraph[] graphs, Dictionary<Item, FbdPort[]> externalPortMap, out IEnumerable<FbdPort> portsReflected, bool checkOnly)
        {
            HashSet<FbdPort> portsChanged = new HashSet<FbdPort>();
            HashSet<Item> projectsToReflectSave = new HashSet<Item>();
            if (chunks.Count() > 0)
            {
                // The project of the first FBD node declaring one of the variables becomes the
                // project the first queued action is registered with.
                var firstNode = chunks
                                .Where(c => GetCodeUnitLanguage(c.Item2) == "fbd")
                                .SelectMany(c => FindAllNodes(GetCodeUnitGraph(c.Item2), c.Item1)).FirstOrDefault();
                Item usingProject = null;
                if (firstNode != null)
                {// find project to use for other projects
                    usingProject = ((FbdGraph)firstNode.Graph).ParentProject;
                }
                else if (chunks.First().Item1.Original != null)
                {
                    // Without such a node, the project of the first chunk's original reference is
                    // used instead.
                    var prj = chunks.First().Item1.Original.GetProjectFor();
                    if (prj.Element != null)
                    {
                        usingProject = prj.Element;
                    }
                }

                // Matches on the name identifier, not on reference equality, and keeps only public
                // in/out ports.
                var portsToProcess = graphs.SelectMany(g => g.Ports)
                    .Where(p => p.Variable != null && chunks.FirstOrDefault(c => c.Item1.Original.GetNameIdentifier().Equals(p.Variable.GetNameIdentifier())) != null && p.GetIsPublicInputOutput())
                    .OrderByDescending(p => GetAllPortsThatUsePublicInOutVariable(p.CreatePublicPortFullName(), p.GetCodeUnit(), externalPortMap, 1).Count())
                    .ToArray();

                // When no project can be found or no port matches, nothing is queued and both
                // results stay empty.
                if (usingProject != null && portsToProcess.Count() > 0)
                {
                    // Collect all projects and code units that should be reflected at the end
                    var projects = portsToProcess.Select(p => ((FbdGraph)p.Node.Graph).ParentProject).Distinct();
                    if (!checkOnly)
                    {
                        // Every code unit of the affected projects; the last queued action saves
                        // them and builds their projects.
                        var cus = projects.SelectMany(p => p.Descendants()).OfType<Item>().Where(x => x.IsItem("codeunit")).ToArray();
                        ReflectChangesPublicPorts_InternalRegisterPostCompileActionRecursive(portsToProcess.ToArray(), chunks.Select(x => x.Item1), cus, usingProject, null, 0);
                    }
                    portsChanged.AddRange(portsToProcess);
                    projectsToReflectSave.AddRange(projects);
                }
            }

            portsReflected = portsChanged;
            return projectsToReflectSave;
        }
        #endregion

        /// <summary>
        /// Takes the run of adjacent ports starting at startPoint that share one graph, and queues
        /// a background post-compile action that rebinds them and then queues the next run. Example
        /// with ports in graphs G1, G1, G2: run 0..1, then run 2, after which newPoint reaches 3
        /// and is raised to 4. The next call finds no ports, and its action, since 4 &gt; 3, saves
        /// and builds.
        /// </summary>
        private static void ReflectChangesPublicPorts_InternalRegisterPostCompileActionRecursive(FbdPort[] sourcePortsCollection, IEnumerable<VariableRefactorChunk> chunks, Item[] reflectedCodeUnits, Item lastProcessedProject, Item lastProcessedCu, int startPoint)
        {
            List<FbdPort> portsToProcess = new List<FbdPort>();
            FbdGraph currentGraph = null;
            Item currentCodeUnit = null;
            Item currentProject = null;
            int newPoint = startPoint;
            // On the final call startPoint is past the end, so the loop does not run and
            // currentCodeUnit stays null.
            while(newPoint < sourcePortsCollection.Count())
            {
                if(portsToProcess.Count == 0)
                {
                    currentGraph = (FbdGraph) sourcePortsCollection.ElementAt(newPoint).Node.Graph;
                    currentCodeUnit = currentGraph.Parent;
                    currentProject = currentGraph.ParentProject;
                }
                // Stops at the first port from another graph, so ports of one graph that are not
                // adjacent end up in separate runs.
                if(sourcePortsCollection.ElementAt(newPoint).Node.Graph != currentGraph)
                {
                    break;
                }
                portsToProcess.Add(sourcePortsCollection.ElementAt(newPoint));
                newPoint++;
            }

            // Registered with the previous stage's project and with the current code unit, or with
            // the last processed code unit for the final step.
            PostCompileEventManager.AddActionBackgroundThread(lastProcessedProject, currentCodeUnit ?? lastProcessedCu, () =>
            {
                // Only the call started past the end reaches this branch, so the save and build
                // run once, after every run.
                if (newPoint > sourcePortsCollection.Count())
                {
                    // Waits for the save to finish before the build starts.
                    SaveTask.InvokeSaveMany(CommandContext.CurrentToken, reflectedCodeUnits).AsActivity().Task.Wait();

                    // Builds the first project parent of each code unit, with duplicates removed.
                    BuildTask.ManyBundle.Invoke(new BuildAndDeploy.BuildTaskParameters(CommandContext.CurrentToken), reflectedCodeUnits.Select((cu) => cu.Parents("project").First()).Distinct().ToArray());
                }
                else
                {
                    foreach(var port in portsToProcess)
                    {
                        // First requires a chunk whose original name matches the port's variable
                        // name.
                        var publicchunk = chunks.First(x => port.Variable.GetNameIdentifier().Equals(x.Original.GetNameIdentifier()));
                        // An unresolved refactored reference ends the chain here: nothing is
                        // rebound and no later action, save or build is queued.
                        if(publicchunk.Refactored.IsResolved == false)
                        {// it is not makeing sense to continue if public var is on checkOnly mode
                            return false;
                        }

                        port.Variable = publicchunk.Refactored;
                        // The external references are rebuilt against the project that owns this
                        // graph.
                        port.BuildExternalReferences(currentProject);
                    }

                    if (currentGraph != null)
                    {
                        currentGraph.IncrementVersion(0, true);
                    }

                    // After the last run, newPoint is pushed past the end so the next queued
                    // action is the save-and-build step.
                    if (newPoint == sourcePortsCollection.Count())
                    {
                        newPoint++;
                    }

                    // Queues the next stage, passing this stage's project and code unit along.
                    ReflectChangesPublicPorts_InternalRegisterPostCompileActionRecursive(sourcePortsCollection, chunks, reflectedCodeUnits, currentProject, currentCodeUnit, newPoint);
                }
                return true;
            }, 500);
        }
        #endregion
    }
}
