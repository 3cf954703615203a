/*
 * Moves library metadata from old references to new ones after a rename refactoring. For each
 * renamed project, metadata held on the refactored project element is re-keyed when the key's
 * module name equals the old project name. The old entry and its cache entry are removed, and a
 * new entry of the same type is created under the new name and filled by a deep copy. For each
 * renamed variable, metadata on every changed instance and on the variable itself is copied into
 * writable metadata at the new reference, and the old entry is removed. It returns the project
 * units and removed metadata items it touched, or nothing if an earlier task failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class MetadataRefactorTask
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorReflectChangesTask",
            "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask",
            "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask",
            "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask")]
        private static IEnumerable<Item> PerformChanges(IEnumerable<Item> createdItems, IEnumerable<Item> performedItems,
            RefactorChunk change)
        {
            if (TaskInstance.Current.SomeFailed())
                return new Item[0];

            var affectedItems = new HashSet<Item>();

            // The chunk list is materialised with ToArray before the loop, so the enumeration is
            // fixed before any metadata is changed.
            foreach (var projectchunk in change.DescendantsAndSelf().OfType<ProjectRefactorChunk>().Where(rc => rc.Original != null && rc.Refactored != null && !rc.Original.Equals(rc.Refactored)).ToArray())
            {
                var unit = projectchunk.Refactored.Element;
                if (unit == null)
                    continue;

                var metasrc = LibraryModel.MetadataProperties.Metadata.Get(unit);
                if (metasrc == null)
                    continue;

                // Keys are copied to a list first because the loop removes entries from metasrc
                // while going through them.
                var keys = metasrc.Keys.ToList();
                if (keys.Count <= 0)
                    continue;

                foreach (var key in keys)
                {
                    // The module name is compared ignoring case. For example, with old name
                    // "ProjA", a key with module "proja" is re-keyed and "ProjB" is skipped.
                    if (!string.Equals(key.ModuleName, projectchunk.OldName, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    if (!metasrc.TryGetValue(key,out var meta))
                        continue;

                    // A key with null metadata has nothing to copy, so its entry is only removed
                    // through the library manager.
                    if(meta==null)
                    {
                        RemoveMetadata(key,affectedItems);
                        continue;
                    }

                    // Only variable-model and library-element references get a new key. Any other
                    // key kind is left under the old module name.
                    IModuleScopedReference newKey=null;
                    if (key is VariableModelReference vmref)
                    {
                        newKey = VariableModelReference.Create(vmref.EnclosingGlobalOrSelfIdentifier,
                            vmref.FieldPath, projectchunk.NewName);
                    }

                    if (key is LibraryElementReference libref)
                    {
                        newKey=LibraryElementReference.Create(libref.FullNameIdentifier,
                            projectchunk.NewName);
                    }
                    
                    if (newKey != null)
                    {
                        // The old entry is removed from both the map and the cache before the new
                        // one is created with the same TypeId. DeepInto then copies the old
                        // contents into it.
                        metasrc.Remove(key);
                        LibraryManager.RemoveMetadataFromCache(key);
                        var metadst = LibraryManager.Current.CreateMetadataFor(metasrc, newKey, meta.TypeId);
                        Factory.Current.DeepInto(meta, metadst);
                    }
                }
                
                // The unit is counted as affected whenever it had a non-empty metadata map, even
                // if no key matched the old name.
                affectedItems.Add(unit);
            }

            foreach (var variablechunk in change.DescendantsAndSelf().OfType<VariableRefactorChunk>().Where(rc => rc.Original != null && rc.Refactored != null && !rc.Original.Equals(rc.Refactored)).ToArray())
            {
                // Instance chunks nested under the variable's InstanceChunks are flattened. Only
                // those with a changed, non-null original and refactored reference are kept.
                foreach (var instchunk in variablechunk.InstanceChunks.SelectMany(c=>
                    c.DescendantsAndSelf().OfType<VariableInstanceRefactorChunk>().Where(rc => rc.Original != null && rc.Refactored != null && !rc.Original.Equals(rc.Refactored))))
                {
                    VariableModelReference oldkey = instchunk.Original;
                    VariableModelReference key = instchunk.Refactored;

                    var metasrc = oldkey.GetMetadata();
                    if (metasrc != null)
                    {
                        var metadst = key.GetMetadataWritable("library.metadata.vmodel");
                        // When the writable metadata at the new key is the same object as the
                        // source, no copy or removal is done, so it is not deleted.
                        if (metadst != metasrc)
                        {
                            Factory.Current.DeepInto(metasrc, metadst);
                            RemoveMetadata(oldkey, affectedItems);
                        }
                    }
                }

                // The variable's own metadata is found through its module-scoped reference. It is
                // copied using the source's TypeId, not the fixed type used for instances.
                var varkey = variablechunk.Original.GetModuleScopedRef();
                var metasrcroot = varkey.GetMetadata();
                if (metasrcroot != null)
                {
                    var metadstroot = variablechunk.Refactored.GetMetadataWritable(metasrcroot.TypeId);
                    if (metadstroot != metasrcroot)
                    {
                        Factory.Current.DeepInto(metasrcroot, metadstroot);
                        RemoveMetadata(varkey, affectedItems);
                    }
                }
            }

            return affectedItems;
        }

        /// <summary>
        /// An item is added to the affected set only when removal succeeds and the removed metadata
        /// is an Item.
        /// </summary>
        private static void RemoveMetadata(IModuleScopedReference moduleScopedReference, HashSet<Item> affectedItems)
        {
            if (LibraryManager.Current.RemoveMetadata(moduleScopedReference, out object removedMetadata))
            {
                if (removedMetadata is Item removedMetadataItem)
                    affectedItems.Add(removedMetadataItem);
            }
        }
    }
}
