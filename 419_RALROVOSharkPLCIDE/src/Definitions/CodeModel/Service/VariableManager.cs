/*
 * Builds and caches a tree of VariableModel nodes for the variables of each project or controller
 * module. It answers lookups into that tree by full name, module, field path or section byte
 * offset. Update rebuilds the root nodes under a manager-wide write lock, stamps them with a new
 * BuildId and drops roots that the pass did not reach. TryUpdate and TryExpand build children on
 * demand, holding the manager read lock plus a per-node lock borrowed from a pool. A flattened
 * view is cached in a Snapshot that Update discards, and metadata removal records undo and redo
 * actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using static RALROVO.SharkPLC.Compiler.Utilities.IdentifierHelpers;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;
using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service
{
	/// <summary>
	/// VariableManager class is responsible for managing creation and distribution of ViewModels for Variables
	/// </summary>
	[Export]
	[Export(typeof(IExportable))]
	public class VariableManager : TreeModel
	{
		/// <summary>
		/// Incremented once per Update. Each node a builder touches is stamped with this value, and
		/// a node whose BuildId differs is treated as stale by Update and Get_NeedsLock.
		/// </summary>
		private int m_BuildId;
		/// <summary>
		/// True while a manager-wide write lock is held. TryUpdate and TryExpand read it without
		/// locking and return early instead of blocking behind Update.
		/// </summary>
		private volatile bool m_Updating;
		/// <summary>
		/// Lazily flattened view of the whole tree. Update clears it and the next GetFlatSnapshot
		/// recreates it.
		/// </summary>
		private Snapshot m_FlatSnapshot;
		/// <summary>
		/// Holds root variables only, each under two keys: one with its module origin and one with
		/// a null module. When the same name exists in several modules, the module-less entry keeps
		/// whichever root was built last.
		/// </summary>
		private Dictionary<Variable2ModelMapKey, VariableModel> m_Variable2ModelMap = new Dictionary<Variable2ModelMapKey, VariableModel>();
		/// <summary>
		/// Manager-wide lock guarding Children and the map. Recursion is allowed because nested
		/// calls re-enter it; for example, SearchForField under Get's read lock calls TryUpdate,
		/// which takes the read lock again.
		/// </summary>
		private readonly ReaderWriterLockSlim m_VmUpdateLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		/// <summary>
		/// Removes the library metadata attached to a variable and to every model built from it. It
		/// then refreshes metadata references in the background and, when an undo context is given,
		/// records an item that can re-add or remove the same entries. Only Variable roots are
		/// handled; any other element returns without change.
		/// </summary>
		public void RemoveLibraryElementMetadata(LibraryElement root, IDocumentContext undoRedoContext = null)
		{
			IModuleScopedReference[] refs = null;

			if (root is Variable rootVar)
			{
				// Collects the models of this variable across modules and nested instances, then
				// flattens their subtrees so metadata on nested fields is removed as well.
				var varModels = GetVariableInstances(rootVar);
				var flatVarModels = new List<VariableModel>();

				AppendFlatVariables(varModels, flatVarModels, this);

				var currentIndx = 0;
				
				// One slot beyond the flattened models is reserved for the root variable's own
				// reference, which is placed first when it exists.
				refs = new IModuleScopedReference[flatVarModels.Count + 1];

				if (rootVar.TryGetExistingRef(out var rootVarRef))
				{
					refs[currentIndx++] = rootVarRef;
				}

				for (var indx = 0; indx < flatVarModels.Count; indx++)
				{
					if (flatVarModels[indx].TryGetExistingRef(out var vmRef))
					{
						refs[currentIndx++] = vmRef;
					}
				}
			}


			if (refs == null)
			{
				return;
			}

			// Groups metadata by the document that owns its target, so each document is edited and
			// recorded for undo once.
			var grouped = refs.Select(refer => refer.GetMetadata())
			                  .OfType<Metadata>()
			                  .GroupBy(p => LibraryManager.Current.TryGetMetadataDocumentFor(p.Target));


			foreach (var groups in grouped)
			{
				var libraryDocument = groups.Key;

				// Metadata whose target has no owning metadata document is left untouched.
				if (libraryDocument == null)
				{
					continue;
				}

				var items = groups.ToList();

				if (items.Count == 0)
				{
					continue;
				}

				// Removes each entry from the document and from the LibraryManager cache together
				// so the two stay in step.
				foreach (var metadata in items)
				{
					libraryDocument.Remove(metadata.Target);
					LibraryManager.RemoveMetadataFromCache(metadata.Target);
				}


				// The reference refresh runs on a thread-pool task. items is a materialized list,
				// so the closure always sees the same set.
				Task.Run(() =>
				{
					ReferencesManager.UpdateSpecific<MetadataReference, Metadata>(items.Select(p => p.Target.GetMetadataRef())
					                                                            .ToArray());
				});


				if (undoRedoContext is not null && undoRedoContext.UndoManager is not null)
				{
					// The undo item reaches the document only through this reference. When
					// TryGetTarget fails, both delegates below do nothing.
					var weakDocument = DefferedExtensions.AsWeakRef(libraryDocument);
					// One delegate restores each removed entry into the document and the cache,
					// the other removes them again. Both refresh references afterwards.
					undoRedoContext.UndoManager.AddUndoItem(new DelegatedUndoItem(() =>
						                                                              {
							                                                              if (weakDocument.TryGetTarget(out MetadataDocument doc))
							                                                              {
								                                                              foreach (var metadata in items)
								                                                              {
									                                                              doc[metadata.Target] = metadata;
									                                                              LibraryManager.AddMetadataToCache(metadata.Target, metadata);
								                                                              }

								                                                              Task.Run(() =>
								                                                              {
									                                                              ReferencesManager.UpdateSpecific<MetadataReference, Metadata>(items.Select(p => p.Target.GetMetadataRef())
									                                                                                                                          .ToArray());
								                                                              });
							                                                              }
						                                                              },
					                                                              () =>
					                                                              {
						                                                              if (weakDocument.TryGetTarget(out MetadataDocument doc))
						                                                              {
							                                                              foreach (var metadata in items)
							                                                              {
								                                                              doc.Remove(metadata.Target);
								                                                              LibraryManager.RemoveMetadataFromCache(metadata.Target);
							                                                              }

							                                                              Task.Run(() =>
							                                                              {
								                                                              ReferencesManager.UpdateSpecific<MetadataReference, Metadata>(items.Select(p => p.Target.GetMetadataRef())
								                                                                                                                          .ToArray());
							                                                              });
						                                                              }
					                                                              }));
				}
			}
		}

		#region BuildId and Type

		public int BuildId => m_BuildId;
		
		/// <summary>
		/// Returns the first exported instance captured in m_DefinedManagers during static
		/// initialisation.
		/// </summary>
		public static VariableManager Current
		{
			get { return m_DefinedManagers[0]; }
		}

		#endregion


		/// <summary>
		/// Rebuilds the root models of all project and controller modules under the manager write
		/// lock. It posts started and updated events to the UI context before and after.
		/// </summary>
		internal void Update()
		{
			using (var _ = LockWrite())
			{
				GlobalContext.UIContext.Post(state => CodeModelEvents.VariableModelUpdateStartedEvent.Publish(false), null);

				// New pass id. Builders stamp every node they visit with it, so untouched roots
				// can be recognised afterwards.
				m_BuildId++;

				// Marks every existing descendant as needing a rebuild, so TryUpdate rebuilds its
				// children against the new types on next access.
				foreach (var vmItem in this.DescendantsLazy().OfType<VariableModel>())
				{
					vmItem.IsFullyRebuilt = false;
				}

				// Pairs each compiled module with the solution item it came from. A single item
				// can yield several modules through ModuleProperty.
				var originModules = GlobalContext.LookupManager.GlobalLookup["solution_items"].Cast<Item>()
				                      .Where(modOrigin => modOrigin.IsItem("project") || modOrigin.IsItem("controller"))
				                      .SelectMany(modOrigin => CompilationProperties.ModuleProperty.Get(modOrigin),
				                                  (modOrigin, mod) => new
				                                  {
					                                  mod,
					                                  modOrigin
				                                  });

				foreach (var originModule in originModules)
				{
					// BuildRoots reuses models already in the map for the same origin and name,
					// and adds the rest to Children.
					VariableModelBuilder.BuildRoots(this, originModule.modOrigin.GetRef(), originModule.mod, m_BuildId);
				}


				// Walks backwards so RemoveAt does not shift entries that are still to be checked.
				for (var i = Children.Count - 1; i >= 0; i--)
				{
					var child = (VariableModel)Children[i];
					if (child == null)
					{
						continue;
					}

					// A root this pass did not stamp has no current variable. Both of its map keys
					// are removed together with the node.
					if (child.BuildId != m_BuildId)
					{
						m_Variable2ModelMap.Remove(new Variable2ModelMapKey
						{
							ModuleReference = child.ModuleOriginRef,
							FullNameIdentifier = child.Variable.FullNameIdentifier.CanonicalForm
						});
						m_Variable2ModelMap.Remove(new Variable2ModelMapKey
						{
							FullNameIdentifier = child.Variable.FullNameIdentifier.CanonicalForm
						});

						Children.RemoveAt(i);
					}
				}

				// Drops the cached flat view so the next GetFlatSnapshot rebuilds it from the
				// updated tree.
				Interlocked.Exchange(ref m_FlatSnapshot, null);

				GlobalContext.UIContext.Post(state => CodeModelEvents.VariableModelUpdatedEvent.Publish(false), null);
			}
		}

		/// <returns>
		/// True if vm is fully rebuilt after call, otherwise false
		/// </returns>
		public bool TryUpdate(VariableModel vm)
		{
			// Builds vm's children for the current BuildId if it is not yet rebuilt. Returns false
			// without building while Update holds the write lock. Array segments are left to
			// TryExpand and report true untouched.
			if (vm.IsFullyRebuilt)
			{
				return true;
			}

			if (m_Updating)
			{
				return false;
			}


			if (vm.Role is VariableModel.ArraySegmentRole)
			{
				return true;
			}

			// The manager read lock keeps Update out, while the per-node write lock serialises
			// concurrent builds of the same node. BuildVariable returns at once if another thread
			// finished the node first.
			using (var _ = LockRead())
			using (var __ = LockWrite(vm))
			{
				VariableModelBuilder.BuildVariable(this, vm, m_BuildId);
			}

			return true;
		}

		/// <returns>
		/// True if vm is fully expanded after call, otherwise false
		/// </returns>
		public bool TryExpand(VariableModel vm, int childToBuild = -1)
		{
			// Expands an array segment into real element nodes one chunk at a time. childToBuild
			// selects the 150-element chunk, and -1 starts at the segment's first index. Any other
			// node needs nothing and reports true.
			if (m_Updating)
			{
				return false;
			}

			if (vm.Role is VariableModel.ArraySegmentRole)
			{
				// The write lock is taken on the segment's parent, because element nodes are
				// inserted into the parent next to the segment.
				using (var _ = LockRead())
				using (var __ = LockWrite(vm.Parent))
				{
					VariableModelBuilder.BuildVariable(this, vm, m_BuildId, childToBuild);
				}

				return true;
			}

			return true;
		}

		/// <summary>
		/// With no module the lookup hits the module-less key, which holds the latest root built
		/// under that name.
		/// </summary>
		public VariableModel Get(IIdentifier stfullname)
		{
			return Get((ItemReference)null, stfullname);
		}

		public VariableModel Get(Item moduleOrigin, IIdentifier stfullname)
		{
			return Get(moduleOrigin.GetRef(), stfullname);
		}

		public VariableModel Get(ItemReference moduleOrigin, IIdentifier stfullname)
		{
			// Only roots are in the map, so a nested field name returns null here. Fields are
			// reached through a field path in Get(VariableModelReference).
			var key = new Variable2ModelMapKey { ModuleReference = moduleOrigin, FullNameIdentifier = stfullname };
			VariableModel result;

			var lockState = LockRead();
			m_Variable2ModelMap.TryGetValue(key, out result);
			lockState.Dispose();
			return result;
		}

		/// <summary>
		/// Resolves the module name to its origin item, which stays null for unknown names, then
		/// delegates to Get_NeedsLock under the manager read lock.
		/// </summary>
		public VariableModel Get(VariableModelReference reference)
		{
			TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(reference.ModuleName, out var origin);

			VariableModel result;
			using var _ = LockRead();
			result = Get_NeedsLock(origin, reference);

			return result;
		}

		/// <summary>
		/// Caller must hold the manager read lock. With no field path the root is read from the
		/// map. With a path, the element cached on the reference is reused when valid; otherwise
		/// the root is looked up and the path is walked with SearchForField. Successful lookups are
		/// stored back on the reference with SetElement.
		/// </summary>
		internal VariableModel Get_NeedsLock(ItemReference origin, VariableModelReference reference)
		{
			VariableModel result;
			var isOriginResolved = origin  is { IsResolved: true };
			var fieldPath = reference.FieldPath;

			if (string.IsNullOrEmpty(fieldPath))
			{
				var key = new Variable2ModelMapKey { ModuleReference = origin, FullNameIdentifier = reference.GetFullNameIdent() };
				m_Variable2ModelMap.TryGetValue(key, out result);
				reference.SetElement(result);
			}
			else
			{
				var parentElement = reference.Element;
				// The cached element is trusted only if it carries this BuildId and the same
				// FieldPath, because a node from an earlier pass may sit in a replaced subtree.
				if (parentElement is { BuildId: var parentBuildId } && parentBuildId == m_BuildId && parentElement.FieldPath == fieldPath)
				{
					result = parentElement;
				}
				else
				{
					parentElement = null;
					// For field paths, an unresolved or null origin gives null. The root-only
					// branch above still queries the map with that origin key.
					if (isOriginResolved)
					{
						var key = new Variable2ModelMapKey { ModuleReference = origin, FullNameIdentifier = reference.GetFullNameIdent() };
						m_Variable2ModelMap.TryGetValue(key, out parentElement);
					}

					if (parentElement != null)
					{
						var span = fieldPath.AsSpan();
						result = SearchForField(span, parentElement);
						reference.SetElement(result);
					}
					else
					{
						result = null;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Unknown module names leave origin null, so the lookup falls back to the module-less key.
		/// </summary>
		public VariableModel Get(string moduleName, IIdentifier stFullName)
		{
			TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(moduleName, out var origin);
			return Get(origin, stFullName);
		}

		/// <summary>
		/// Maps a byte offset inside a variable section to the deepest model covering it, stopping
		/// at expectedType. Returns null if the section's module is unknown or unresolved, or if no
		/// root model exists. Returns the root itself when the offset is not below the section
		/// size.
		/// </summary>
		public VariableModel Get(VariableSection section, uint offset, LibraryElement expectedType)
		{
			var dict = TypeManager.Current.ModuleItemOriginsDictionary;
			var moduleName = NameHelper.GetModuleName(section);

			ItemReference mod = null;
			
			if (!dict.TryGetValue(moduleName, out mod) || !mod.IsResolved)
			{
				return null;
			}
			

			var sectionSize = section.Type.Size;
			// finding variable by it's full name
			var result = Get(section.GetFullNameIdentifier());
			
			// tracking overall offset from the start of the section
			var totalOffset = 0;

			if (result == null)
			{
				return result;
			}

			if (offset >= sectionSize)
			{
				return result;
			}

			// The module's section map supplies the byte size of each child's type through its
			// DataTypeSection.
			var sectionMap = CompilationProperties.SectionMapProperty.Get(mod.Element);
			
			// Goes down one structured level per pass, picking the child whose byte range holds
			// the offset. For example, with child sizes 4 and 8 and offset 6, the first child
			// covers 0 to 3, so totalOffset becomes 4 and the second child is taken because 4 + 8
			// > 6. totalOffset is not reset per level, and the loop ends once a
			// non-structured child or the expected type is reached, or no child holds the offset.
			while (BackendHelpers.IsStructured((Type)result.Type) && result.Type != expectedType)
			{
				// Children must be built before they can be scanned.
				TryUpdate(result);
				var previous = result;
				foreach (var child in result.Children)
				{
					// Children whose type has no DataTypeSection are skipped and add nothing to
					// totalOffset.
					if (sectionMap.TryGetValue(child.Type.GetSectionMapKey(), out var sect)
						&& sect is DataTypeSection dataTypeSection)
					{
						sectionSize = dataTypeSection.Size;
						// found it
						if (totalOffset + sectionSize > offset)
						{
							result = child;
							break;
						}
						
						// not found, but we know the offset of the next value
						totalOffset += sectionSize;
					}
				}

				// No child held the offset, so the current node is the answer.
				if (result == previous)
				{
					break;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Searches for tile in tree identified by string <code>fieldName</code>
		/// </summary>
		public VariableModel SearchForField(ReadOnlySpan<char> fieldName, VariableModel parent)
		{
			// An empty path addresses the parent itself; otherwise the path is tokenized and
			// walked from parent.
			if (fieldName.IsEmpty)
			{
				return parent;
			}

			Tokenizer tokens;
			tokens = default;
			tokens.Reset(fieldName, true);
			return SearchForField(ref tokens, parent);
		}

		/// <summary>
		/// Searches for tile in tree identified by string <code>fieldName</code>
		/// </summary>
		public VariableModel SearchForField(ref Tokenizer tokens, VariableModel parent)
		{
			// Each token moves one level: a name selects a child field, an array token selects an
			// element by linear index, and an operator keeps the current node. Once a step yields
			// null the loop stops and null is returned.
			while (tokens.ReadNextToken() && parent != null)
			{
				bool result;
				// The inner loop retries the same name one level down. This happens when the name
				// is missing on a function block that has a base class: the search moves to child
				// 0, the base-class node, so inherited fields resolve through any depth of
				// inheritance.
				do
				{
					VariableModel newParent = null;
					result = false;

					switch (tokens.TokenType)
					{
						case TokenType.String:
							// Builds parent's children first so the name lookup can see them.
							TryUpdate(parent);

							using (var _ = LockRead(parent))
							{
								newParent = parent[tokens.Token];

								if (newParent == null)
								{
									if ((parent.Type as FunctionBlockType)?.SuperBlock != null)
									{
										// An explicit base token stops after stepping into the
										// base node instead of retrying the name there.
										if (tokens.Token.InvariantCaseLessEquals("base".AsSpan()) == false)
										{
											result = true;
										}

										newParent = parent[0];
									}
								}
							}

							break;
						case TokenType.Array:
							// Indexing a node that is not an array makes the whole path invalid.
							if (parent.Type is ArrayType parentType)
							{
								// Converts the token's indexes into one position in the array's
								// flattened element order.
								var idx = parentType.GetLinearizedIndex(Token.GetArrayIndexes(tokens.Token));
								newParent = FindArrayItem(parent, idx);
							}
							else
							{
								return null;
							}

							break;
						case TokenType.Operator:
							newParent = parent;
							break;
					}

					parent = newParent;
				} while (result);
			}

			return parent;
		}

		/// <summary>
		/// Builds parent's direct children, then searches them under an upgradeable per-node lock.
		/// Only one thread at a time can hold that lock on a node, while readers continue.
		/// </summary>
		public VariableModel FindArrayItem(VariableModel parent, int index)
		{
			TryUpdate(parent);
			using (var _ = LockUpgradeable(parent))
			{
				return VariableModel.FindArrayItemInternalNeedsLock(parent, index);
			}
		}

		/// <summary>
		/// Holds the manager read lock until the returned object is disposed, so several reads see
		/// the same tree.
		/// </summary>
		internal IDisposable CreateReadTransaction()
		{
			m_VmUpdateLock.EnterReadLock();
			return new ActionDisposable(() => m_VmUpdateLock.ExitReadLock());
		}


		/// <summary>
		/// Per-node variants lock the node's pooled lock; the parameterless variants below lock
		/// m_VmUpdateLock.
		/// </summary>
		private VariableModelLockState LockRead(VariableModel model)
		{
			return new VariableModelLockState(LockingType.Read, model);
		}

		private LockState LockRead()
		{
			return new LockState(this, LockingType.Read);
		}

		private VariableModelLockState LockWrite(VariableModel model)
		{
			return new VariableModelLockState(LockingType.Write, model);
		}

		private LockState LockWrite()
		{
			return new LockState(this, LockingType.Write);
		}

		private VariableModelLockState LockUpgradeable(VariableModel model)
		{
			return new VariableModelLockState(LockingType.Upgradeable, model);
		}

		private LockState LockUpgradeable()
		{
			return new LockState(this, LockingType.Upgradeable);
		}


		internal enum LockingType
		{
			Read,
			Write,
			Upgradeable
		}

		/// <summary>
		/// Scoped hold of the manager lock, released by Dispose at the end of a using block. The
		/// write kind also sets m_Updating so TryUpdate and TryExpand back off.
		/// </summary>
		internal ref struct LockState
		{
			private LockingType m_Kind;
			private ReaderWriterLockSlim m_Lock;

			internal LockState(VariableManager vm, LockingType kind)
			{
				m_Kind = kind;
				m_Lock = vm.m_VmUpdateLock;
				EnterLock();

				if (kind == LockingType.Write)
				{
					vm.m_Updating = true;
				}
			}

			private void EnterLock()
			{
				var thisLock = m_Lock;
				switch (m_Kind)
				{
					case LockingType.Read:
						thisLock.EnterReadLock();
						break;
					case LockingType.Write:
						thisLock.EnterWriteLock();
						break;
					case LockingType.Upgradeable:
						thisLock.EnterUpgradeableReadLock();
						break;
				}
			}

			private void ExitLock()
			{
				var thisLock = m_Lock;
				switch (m_Kind)
				{
					case LockingType.Read:
						thisLock.ExitReadLock();
						break;
					case LockingType.Write:
						thisLock.ExitWriteLock();
						break;
					case LockingType.Upgradeable:
						thisLock.ExitUpgradeableReadLock();
						break;
				}
			}

			public void Dispose()
			{
				var mgr = Current;
				if (m_Kind == LockingType.Write)
				{
					mgr.m_Updating = false;
				}

				ExitLock();
			}
		}
		ref partial struct VariableModelLockState
		{
			/// <summary>
			/// Pool of recursion-capable locks shared by all nodes. A node carries a lock only
			/// while at least one holder is using it, and idle nodes hold none.
			/// </summary>
			private static ThrowawayObjectPool<WrappedLock> m_LockPool = new(Math.Max(4, Environment.ProcessorCount),
			                                                                 () => new WrappedLock(LockRecursionPolicy.SupportsRecursion),
			                                                                 null,
			                                                                 wl => wl.Dispose());
			
			private LockingType m_Kind;
			private WrappedLock m_Lock;
			private VariableModel m_LockSource;

			public VariableModelLockState(LockingType kind, VariableModel lockSource)
			{
				m_Kind = kind;
				m_LockSource = lockSource;
				// The lock's activation count is raised before entering, so it cannot go back to
				// the pool while this holder waits.
				m_Lock = GetCreateLock(lockSource);
				EnterLock();
			}

			/// <summary>
			/// Returns the lock already on the node with one more activation, or installs a fresh
			/// pooled one. It loops when another thread installs first (TryAssign fails) or the
			/// stored lock is being detached (TryAcquire fails), because the node's Lock field is
			/// then changing.
			/// </summary>
			private static WrappedLock GetCreateLock(VariableModel lockSource)
			{
				WrappedLock stored;
				while (true)
				{
					// Volatile read so a lock installed by another thread is observed.
					stored = (WrappedLock)Volatile.Read(ref lockSource.Lock);

					if (stored == null)
					{
						stored = m_LockPool.Get();

						if (!stored.TryAssign(lockSource))
						{
							continue;
						}

						break;
					}

					if (stored.TryAcquire(lockSource))
					{
						break;
					}
				}

				return stored;
			}

			private void EnterLock()
			{
				var thisLock = m_Lock;
				switch (m_Kind)
				{
					case LockingType.Read:
						thisLock.EnterReadLock();
						break;
					case LockingType.Write:
						thisLock.EnterWriteLock();
						break;
					case LockingType.Upgradeable:
						thisLock.EnterUpgradeableReadLock();
						break;
				}
			}

			private void ExitLock()
			{
				var thisLock = m_Lock;
				switch (m_Kind)
				{
					case LockingType.Read:
						thisLock.ExitReadLock();
						break;
					case LockingType.Write:
						thisLock.ExitWriteLock();
						break;
					case LockingType.Upgradeable:
						thisLock.ExitUpgradeableReadLock();
						break;
				}
			}

			/// <summary>
			/// Exits the lock before giving up this holder's activation. The last holder detaches
			/// the lock from the node and returns it to the pool.
			/// </summary>
			public void Dispose()
			{
				ExitLock();
				m_Lock.PauseOrRelease(m_LockSource);
			}

			private static void ThrowPoolContaminated()
			{
				throw new InvalidOperationException("Lock pool was contaminated by lock that is still in use");
			}

			private static void ThrowLockOverwritten()
			{
				throw new InvalidOperationException("Stored lock was overwriten by another lock");
			}
		}

		ref partial struct VariableModelLockState
		{
			/// <summary>
			/// ReaderWriterLockSlim that also tracks the node it is attached to and how many
			/// holders use it. The spin lock keeps the count, the owner and the node's Lock field
			/// consistent with one another.
			/// </summary>
			private class WrappedLock : ReaderWriterLockSlim
			{
				#pragma warning disable IDE1006 // Naming Styles
				public SpinLock m_SpinLock;
				#pragma warning restore IDE1006 // Naming Styles
				private VariableModel m_Owner;
				private int m_ActivationCount;
				
				public WrappedLock(LockRecursionPolicy policy)
					: base(policy)
				{
					m_SpinLock = new SpinLock(false);
				}

				/// <summary>
				/// Attaches this pooled lock to a node that has none, starting at one activation. A
				/// pooled lock that still has an owner or a count throws. If another thread
				/// attached first, this lock is returned to the pool and false is returned.
				/// </summary>
				public bool TryAssign(VariableModel model)
				{
					bool lockTaken = false;

					try
					{
						m_SpinLock.Enter(ref lockTaken);

						if (m_ActivationCount != 0 || m_Owner != null)
						{
							ThrowPoolContaminated();
						}

						if (Interlocked.CompareExchange(ref model.Lock, this, null) == null)
						{
							m_ActivationCount = 1;
							m_Owner = model;
							return true;
						}
					}
					finally
					{
						if (lockTaken)
						{
							m_SpinLock.Exit(useMemoryBarrier: false);
						}
					}

					m_LockPool.Return(this);
					return false;
				}

				/// <summary>
				/// Adds one holder only if the lock is active, owned by model, and still the node's
				/// stored lock.
				/// </summary>
				public bool TryAcquire(VariableModel model)
				{
					bool lockTaken = false;
					try
					{
						m_SpinLock.Enter(ref lockTaken);

						// A CompareExchange that swaps in the same value works as an atomic read
						// of model.Lock.
						if (m_ActivationCount <= 0 || (object)m_Owner != model || (object)Interlocked.CompareExchange(ref model.Lock, this, this) != this)
						{
							return false;
						}

						m_ActivationCount += 1;
						return true;
					}
					finally
					{
						if (lockTaken)
						{
							m_SpinLock.Exit(useMemoryBarrier: false);
						}
					}
				}

				/// <summary>
				/// Removes one holder. At zero the lock is detached from the node, and after the
				/// spin lock is released it returns to the pool, so the next acquirer on that node
				/// installs a new lock.
				/// </summary>
				public bool PauseOrRelease(VariableModel model)
				{
					bool wasReleased = false;
					bool lockTaken = false;
					try
					{
						m_SpinLock.Enter(ref lockTaken);

						if (m_Owner != model)
						{
							ThrowInvalidOwner();
						}

						if (--m_ActivationCount == 0)
						{
							if (Interlocked.CompareExchange(ref model.Lock, null, this) != this)
							{
								ThrowLockOverwritten();
							}

							wasReleased = true;

							m_Owner = null;
						}
					}
					finally
					{
						if (lockTaken)
						{
							m_SpinLock.Exit(useMemoryBarrier: false);
						}
					}

					if (wasReleased)
					{
						m_LockPool.Return(this);
					}

					return wasReleased;
				}

				private static void ThrowInvalidOwner()
				{
					throw new InvalidOperationException("Lock was already release and/or belongs to another object");
				}
			}
		}

		public VariableManager()
		{
		}

		#region ClassData

		/// <summary>
		/// Filled once during static initialisation from the composition container; Current reads
		/// index 0.
		/// </summary>
		private static VariableManager[] m_DefinedManagers = GlobalContext.Container.GetExportedValues<VariableManager>()
		                                                                  .ToArray();

		#endregion
		
		/// <summary>
		/// Visitor that creates or refreshes VariableModel nodes for variables and their type
		/// members. When m_UseCached is set it reuses existing children by position, and it stamps
		/// each node it touches with the pass BuildId.
		/// </summary>
		private class VariableModelBuilder : VisitorBase
		{
			private readonly VariableManager m_Root;
			private readonly ItemReference m_ModuleOriginRef;
			private VariableModel m_Current;
			private bool m_UseCached;
			/// <summary>
			/// Array element whose chunk TryExpand asked for; -1 means start at the segment's first
			/// index.
			/// </summary>
			private int m_ChildToBuild = -1;
			private readonly int m_BuildId;
			private Dictionary<Type, Dictionary<string, int>> m_TypeFieldCache;
			private Dictionary<Variable, VariableModel.FieldRole> m_FieldRoleCache;

			private VariableModelBuilder(VariableManager root, ItemReference originRef, int buildId)
				: base(true)
			{
				m_Root = root;
				m_ModuleOriginRef = originRef;
				m_BuildId = buildId;
				m_TypeFieldCache = new Dictionary<Type, Dictionary<string, int>>();
				m_FieldRoleCache = new Dictionary<Variable, VariableModel.FieldRole>();
			}

			/// <summary>
			/// Walks every element under the library's default namespace, turning each Variable it
			/// reaches into a new or refreshed root model.
			/// </summary>
			public static void BuildRoots(VariableManager root, ItemReference originRef, RALROVO.SharkPLC.Compiler.STLib.Library library, int buildId)
			{
				new SimpleTraverser(new VariableModelBuilder(root, originRef, buildId),
				                    o => ((LibraryElement)o).Children)
					.RunOn(library.DefaultNamespace);
			}

			/// <summary>
			/// Builds one level of model's children from its type. Reused children are rebuilt
			/// recursively, while newly created children are left for a later TryUpdate.
			/// </summary>
			public static void BuildVariable(VariableManager root, VariableModel model, int buildId, int childToBuild = -1)
			{
				if (model.IsFullyRebuilt)
				{
					return;
				}

				var builder = new VariableModelBuilder(root, model.ModuleOriginRef, buildId)
				{
					m_ChildToBuild = childToBuild,
					m_Current = model,
					m_UseCached = true
				};

				builder.ProcessType((Type)model.Type);
			}

			/// <summary>
			/// Non-variable elements return true; variables go to the overload below, which returns
			/// false after handling them.
			/// </summary>
			public override bool OnVisiting(object o)
			{
				return o is not Variable var || OnVisiting(var);
			}

			public override void OnVisited(object o)
			{
				return;
			}

			public bool OnVisiting(Variable variable)
			{
				// Looks up an existing root for this origin and name. This takes the manager read
				// lock recursively inside Update's write lock.
				var model = m_Root.Get(m_ModuleOriginRef, variable.FullNameIdentifier.CanonicalForm);
				m_UseCached = model != null;

				if (m_UseCached)
				{
					var oldIsStructured = model.IsStructured;
					
					model.BuildId = m_BuildId;
					model.ModuleOriginRef = m_ModuleOriginRef;
					model.Role = new VariableModel.VariableRole { Variable = variable };

					// An empty property name signals that all properties may have changed.
					// IsStructured is raised separately only when its value flipped.
					model.RaisePropertyChanged(string.Empty);
					if (oldIsStructured ^ model.IsStructured)
					{
						model.RaisePropertyChanged(nameof(VariableModel.IsStructured));
					}
				}

				var newModel = model ?? new VariableModel
				{
					ModuleOriginRef = m_ModuleOriginRef,
					Role = new VariableModel.VariableRole { Variable = variable }
				};

				newModel.BuildId = m_BuildId;
				// New roots are added to Children and registered under both the module key and the
				// module-less key.
				if (!m_UseCached)
				{
					m_Root.Children.Add(newModel);
					m_Root.m_Variable2ModelMap[new Variable2ModelMapKey
					{
						ModuleReference = m_ModuleOriginRef,
						FullNameIdentifier = variable.FullNameIdentifier.CanonicalForm
					}] = newModel;
					m_Root.m_Variable2ModelMap[new Variable2ModelMapKey
					{
						FullNameIdentifier = variable.FullNameIdentifier.CanonicalForm
					}] = newModel;
				}

				m_Current = newModel;

				var type = variable.Type;
				// Builds the root's first level of children at once, so roots show their members
				// after Update.
				ProcessType(type);

				return false;
			}

			private Dictionary<string, int> GetCreateFieldCache(VariableModel model, Type type)
			{
				Dictionary<string, int> cache = null;
				var childCount = model.Count;

				if (childCount > 0 && type is StructureType || type is FunctionBlockType)
				{
					if (!m_TypeFieldCache.TryGetValue(type, out cache))
					{
						cache = new Dictionary<string, int>();
						for (var i = 0; i < childCount; i++)
						{
							var child = model[i];
							cache[child.CanonicalFieldName] = i;
						}

						m_TypeFieldCache[type] = cache;
					}
				}

				return cache;
			}

			private VariableModel.FieldRole GetCreateFieldRole(Variable variable)
			{
				// Shares one FieldRole per field variable within this builder, so all instances of
				// a type built in one pass use the same role object.
				if (!m_FieldRoleCache.TryGetValue(variable, out var field))
				{
					field = new VariableModel.FieldRole
					{
						Variable = variable
					};

					m_FieldRoleCache[variable] = field;
				}

				return field;
			}

			/// <summary>
			/// Marks the current node rebuilt and lays out its children according to the type kind.
			/// Scalar types get no children, so any old ones are cleared.
			/// </summary>
			private void ProcessType(Type type)
			{
				m_Current.IsFullyRebuilt = true;

				if (type is ArrayType arrayType)
				{
					ProcessCompoundType(arrayType);
				}
				else if (type is FunctionBlockType functionBlockType)
				{
					ProcessCompoundType(functionBlockType);
				}
				else if (type is StructureType structureType)
				{
					ProcessCompoundType(structureType);
				}
				else
				{
					m_Current.Clear();
				}
			}

			/// <summary>
			/// Children follow a positional layout: an optional base-class node at index 0, then
			/// one node per declared variable in order. With m_UseCached, the child already at each
			/// position is reused and rebuilt recursively; otherwise new unbuilt children are
			/// appended.
			/// </summary>
			private void ProcessCompoundType(FunctionBlockType type)
			{
				var parent = m_Current;
				var newI = 0;

				if (type.SuperBlock != null)
				{
					if (m_UseCached && parent.Count > newI)
					{
						var child = parent[newI++];
						var oldIsStructured = child.IsStructured;
						m_Current = child;
						m_Current.ModuleOriginRef = m_ModuleOriginRef;

						m_Current.Role = new VariableModel.BaseClassRole() { Type = type.SuperBlock };

						m_Current.RaisePropertyChanged(string.Empty);
						if (oldIsStructured ^ m_Current.IsStructured)
						{
							m_Current.RaisePropertyChanged(nameof(VariableModel.IsStructured));
						}

						ProcessType(type.SuperBlock);
					}
					else
					{
						newI++;
						m_Current = new VariableModel
						{
							Role = new VariableModel.BaseClassRole
							{
								Type = type.SuperBlock
							},
							ModuleOriginRef = m_ModuleOriginRef
						};
						// The new base-class node is unbuilt; its members appear when TryUpdate
						// reaches it.
						parent.AddChild(m_Current);
					}

					m_Current.BuildId = m_BuildId;
				}

				foreach (Variable item in type.Variables)
				{
					var fieldRole = GetCreateFieldRole(item);

					if (m_UseCached && parent.Count > newI)
					{
						var child = parent[newI++];
						var oldIsStructured = child.IsStructured;
						m_Current = child;
						m_Current.ModuleOriginRef = m_ModuleOriginRef;

						m_Current.Role = fieldRole;

						m_Current.RaisePropertyChanged(string.Empty);
						if (oldIsStructured ^ m_Current.IsStructured)
						{
							m_Current.RaisePropertyChanged(nameof(VariableModel.IsStructured));
						}

						ProcessType(item.Type);
					}
					else
					{
						newI++;
						m_Current = new VariableModel
						{
							Role = fieldRole,
							BuildId = m_BuildId,
							ModuleOriginRef = m_ModuleOriginRef
						};
						parent.AddChild(m_Current);
					}

					m_Current.BuildId = m_BuildId;
				}

				// Removes children beyond the new layout when the type now has fewer members.
				while (m_UseCached && parent.Count > newI)
				{
					parent.RemoveAt(newI);
				}

				m_Current = parent;
			}

			/// <summary>
			/// Same positional reuse as the function block case, without a base-class node.
			/// </summary>
			private void ProcessCompoundType(StructureType type)
			{
				var parent = m_Current;
				var newI = 0;

				foreach (StructureField item in type.Fields)
				{
					var fieldRole = GetCreateFieldRole(item);

					if (m_UseCached && parent.Count > newI)
					{
						var child = parent[newI++];
						var oldIsStructured = child.IsStructured;
						m_Current = child;
						m_Current.ModuleOriginRef = m_ModuleOriginRef;

						m_Current.Role = fieldRole;

						m_Current.RaisePropertyChanged(string.Empty);
						if (oldIsStructured ^ m_Current.IsStructured)
						{
							m_Current.RaisePropertyChanged(nameof(VariableModel.IsStructured));
						}

						ProcessType(item.Type);
					}
					else
					{
						newI++;
						m_Current = new VariableModel
						{
							Role = fieldRole,
							ModuleOriginRef = m_ModuleOriginRef
						};
						parent.AddChild(m_Current);
					}

					m_Current.BuildId = m_BuildId;
				}

				while (m_UseCached && parent.Count > newI)
				{
					parent.RemoveAt(newI);
				}

				m_Current = parent;
			}

			/// <summary>
			/// Arrays show at most 150 elements as real children and fold the rest into one
			/// trailing ArraySegmentRole node. When called on a segment, the requested chunk is
			/// inserted into the segment's parent. Elements before the chunk stay in the shrunken
			/// segment, and a new segment covers those after it.
			/// </summary>
			private void ProcessCompoundType(ArrayType type)
			{
				var segmented = m_Current.Role is VariableModel.ArraySegmentRole;
				var segment = m_Current.Role as VariableModel.ArraySegmentRole;

				var firstIndex = segmented ? segment.StartIndex : 0;
				// length is an exclusive end index, not a count. A segment with StartIndex 150 and
				// Length 350 gives 500.
				var length = segmented ? segment.StartIndex + segment.Length : type.OverallElementCount;

				var target = segmented ? m_Current.Parent : m_Current;

				const int c_ChunkSize = 150;
				// Chunks align to multiples of 150. Asking for element 437 gives startIndex 300
				// and builds 300 to 449, or to length if that is smaller.
				var startIndex = segmented && m_ChildToBuild >= 0 ? (m_ChildToBuild / c_ChunkSize) * c_ChunkSize : segmented ? segment.StartIndex : 0;
				var endIndex = Math.Min(startIndex + c_ChunkSize, length);

				// writeWhole holds for a plain array or for a segment that runs to the array's
				// last element.
				var writeWhole = !segmented || length == type.OverallElementCount;

				// Start position in target: 0 for a plain array, the last child for a segment that
				// reaches the array's end, otherwise the segment's own index.
				var newI = segmented && writeWhole ? target.Count - 1 : (segmented ? target.IndexOf(m_Current) : 0);

				// The requested chunk begins after the segment's start. The segment is kept,
				// shrunk to cover the gap before the chunk, marked unbuilt, and insertion starts
				// after it.
				if (segmented && firstIndex < startIndex)
				{
					segment.Length = startIndex - segment.StartIndex;
					newI++;
					m_Current.IsFullyRebuilt = false;
				}

				for (int i = startIndex; i < endIndex; i++)
				{
					// Reuses an existing child when rebuilding a whole array from cache. It also
					// does so for the first element when the segment starts inside this chunk, so
					// the segment node itself becomes that element.
					if ((writeWhole && m_UseCached) || i == startIndex && segmented && firstIndex >= startIndex)
					{
						if (target.Count > newI)
						{
							var child = target[newI++];
							var oldIsStructured = child.IsStructured;

							m_Current = child;
							m_Current.Role = new VariableModel.ArrayElementRole
							{
								Index = i,
								ArrayType = type
							};
							m_Current.ModuleOriginRef = m_ModuleOriginRef;

							m_Current.RaisePropertyChanged(string.Empty);
							if (oldIsStructured ^ m_Current.IsStructured)
							{
								m_Current.RaisePropertyChanged(nameof(VariableModel.IsStructured));
							}

							ProcessType(type.ElementType);
							m_Current.BuildId = m_BuildId;
							continue;
						}
					}

					// Otherwise a new, unbuilt element node is inserted at the running position.
					m_Current = new VariableModel
					{
						Role = new VariableModel.ArrayElementRole
						{
							Index = i,
							ArrayType = type
						},
						ModuleOriginRef = m_ModuleOriginRef
					};
					target.InsertChild(newI++, m_Current);

					m_Current.BuildId = m_BuildId;
				}

				// Elements past the chunk go into a single segment node. A whole-array rebuild
				// reuses the next old child for it and clears that child's children, since
				// segments are expanded later.
				if (length > endIndex)
				{
					if (writeWhole && m_UseCached && target.Count > newI)
					{
						var child = target[newI++];
						var oldIsStructured = child.IsStructured;
						m_Current = child;
						m_Current.ModuleOriginRef = m_ModuleOriginRef;

						m_Current.Role = new VariableModel.ArraySegmentRole
						{
							StartIndex = endIndex,
							Length = length - endIndex,
							Type = type
						};

						m_Current.RaisePropertyChanged(string.Empty);
						if (oldIsStructured ^ m_Current.IsStructured)
						{
							m_Current.RaisePropertyChanged(nameof(VariableModel.IsStructured));
						}
						m_Current.IsFullyRebuilt = false;
						m_Current.Clear();
					}
					else
					{
						m_Current = new VariableModel
						{
							Role = new VariableModel.ArraySegmentRole
							{
								StartIndex = endIndex,
								Length = length - endIndex,
								Type = type
							},
							ModuleOriginRef = m_ModuleOriginRef
						};
						target.InsertChild(newI++, m_Current);
					}

					m_Current.BuildId = m_BuildId;
				}

				// Old children beyond the new layout are removed only for whole-array rebuilds; a
				// partial segment expansion leaves later siblings in place.
				while (writeWhole && m_UseCached && target.Count > newI)
				{
					target.RemoveAt(newI);
				}

				m_Current = target;
			}
		}

		/// <summary>
		/// Returns every model in depth-first order. Concurrent first callers race on
		/// CompareExchange, and all of them use whichever snapshot was stored first.
		/// </summary>
		public VariableModel[] GetFlatSnapshot()
		{
			var snapshot = m_FlatSnapshot;
			if (snapshot == null)
			{
				snapshot = new Snapshot(this);
				snapshot = Interlocked.CompareExchange(ref m_FlatSnapshot, snapshot, null) ?? snapshot;
			}

			return snapshot.FlatVariables;
		}

		/// <summary>
		/// Appends each model and then its descendants, depth-first. Children are copied under the
		/// node's lock, then recursed into without it. One buffer per call level is reused across
		/// siblings, which works because each recursion finishes before the next sibling refills
		/// the buffer.
		/// </summary>
		private static void AppendFlatVariables(IReadOnlyList<object> variables, List<VariableModel> resultBuffer, VariableManager manager)
		{
			List<object> buffer = null;
			for (int i = 0; i < variables.Count; i++)
			{
				if (variables[i] is VariableModel vm)
				{
					resultBuffer.Add(vm);
					if (vm.IsStructured)
					{
						EnsureBuffer(ref buffer);
						
						using (CreateVariableModelReadLock(vm, manager))
						{
							buffer.AddRange(vm.Children);
						}
						AppendFlatVariables(buffer, resultBuffer, manager);
					}
				}
			}
		}

		/// <summary>
		/// The Lazy created here uses its default thread-safe mode, so the flat array is computed
		/// once, on first access.
		/// </summary>
		private class Snapshot
		{
			private VariableManager m_VariableManager;
			private Lazy<VariableModel[]> m_FlatVariables;

			public Snapshot(VariableManager variableManager)
			{
				m_VariableManager = variableManager;
				m_FlatVariables = new Lazy<VariableModel[]>(GetFlatVariables);
			}

			private VariableModel[] GetFlatVariables()
			{
				object[] children;
				// Only the root list is copied under the manager read lock; descendants are read
				// under per-node locks.
				using (m_VariableManager.LockRead())
				{
					children = m_VariableManager.Children.ToArray();
				}

				var flatVarModels = new List<VariableModel>(children.Length);

				AppendFlatVariables(children, flatVarModels, m_VariableManager);

				return flatVarModels.ToArray();
			}

			public VariableModel[] FlatVariables => m_FlatVariables.Value;
		}

		/// <summary>
		/// Finds every model built for a variable and throws on null. Globals and program variables
		/// have one root, found by name in their module. A member of a type can appear once per
		/// instance anywhere in the tree, so the tree is searched.
		/// </summary>
		public VariableModel[] GetVariableInstances(Variable variable)
		{
			if (variable == null)
			{
				throw new ArgumentNullException(nameof(variable));
			}

			if (variable.VarKind == Variable.Kind.Global || variable.ParentElement is Program)
			{
				var reference = VariableModelReference.Create(variable.FullNameIdentifier, string.Empty, variable.GetModuleName());

				// Uses the element already cached on the new reference if present, else the map.
				var model = reference.Element ?? Get(reference);

				if (model != null)
				{
					return new[] { model };
				}

				return Array.Empty<VariableModel>();
			}

			object[] root;
			using (LockRead())
			{
				root = Children.ToArray();
			}

			// Types whose subtree yielded no match are not searched again. The set is shared by
			// both search stages.
			var skippedTypes = new HashSet<LibraryElement>();

			IEnumerable<VariableModel> result;
			if (variable.ParentElement is RALROVO.SharkPLC.Compiler.STLib.Type parentType)
			{
				// First finds every instance of the declaring type, then searches only inside
				// those instances for the member.
				result = GetInstancesImpl(GetInstancesImpl(root, vm => vm.Type == parentType, skippedTypes, this).ToList(),
				                          vm => vm.Variable == variable,
				                          skippedTypes,
				                          this);
			}
			else
			{
				result = GetInstancesImpl(root, vm => vm.Variable == variable, skippedTypes, this);
			}


			return result.ToArray();
		}

		/// <summary>
		/// Lazy depth-first search. A match is yielded without searching inside it.
		/// </summary>
		private static IEnumerable<VariableModel> GetInstancesImpl(IReadOnlyList<object> variables, Func<VariableModel, bool> predicate, HashSet<LibraryElement> skippedTypes, VariableManager manager)
		{
			List<object> childrenBuffer = null;

			foreach (var element in variables)
			{
				if (element is VariableModel vm)
				{
					if (predicate(vm))
					{
						yield return vm;
					}
					else if (vm.IsStructured && !skippedTypes.Contains(vm.Type))
					{
						EnsureBuffer(ref childrenBuffer);

						using (CreateVariableModelReadLock(vm, manager))
						{
							childrenBuffer.AddRange(vm.Children);
						}

						var any = false;
						foreach (var result in GetInstancesImpl(childrenBuffer, predicate, skippedTypes, manager))
						{
							any = true;
							yield return result;
						}

						// A structured subtree without a match marks its type, so later nodes of
						// the same type are not searched.
						if (!any)
						{
							skippedTypes.Add(vm.Type);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies model's direct children under its per-node lock, so callers can iterate them
		/// without holding the lock.
		/// </summary>
		public VariableModel[] GetChildrenSnapshot(VariableModel model)
		{
			VariableModel[] result;
			using (CreateVariableModelReadLock(model, this))
			{
				result = model.Children.ToArray();
			}

			return result;
		}

		/// <summary>
		/// Returns all descendants depth-first, or the direct-children array itself when no child
		/// added descendants. Models that are not structured return an empty array.
		/// </summary>
		public VariableModel[] GetFlatChildrenSnapshot(VariableModel model)
		{
			if (!model.IsStructured)
			{
				return Array.Empty<VariableModel>();
			}

			VariableModel[] children;
			using (CreateVariableModelReadLock(model, this))
			{
				children = model.Children.ToArray();
			}

			var results = new List<VariableModel>(children.Length);
			AppendFlatVariables(children, results, this);

			if (results.Count != children.Length)
			{
				return results.ToArray();
			}

			return children;
		}

		/// <summary>
		/// Creates the buffer on first use and clears it on later calls, so it holds only the
		/// current node's children.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void EnsureBuffer<T>(ref List<T> buffer, int defaultCapacity = 4)
		{
			if (buffer == null)
			{
				buffer = new List<T>(defaultCapacity);
			}
			else
			{
				buffer.Clear();
			}
		}

		/// <summary>
		/// Nodes not yet rebuilt get an upgradeable lock, which only one thread can hold per node
		/// at a time. Rebuilt nodes get a shared read lock.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static VariableModelLockState CreateVariableModelReadLock(VariableModel variableModel, VariableManager manager)
		{
			if (variableModel == null)
			{
				throw new ArgumentNullException(nameof(variableModel));
			}

			if (manager == null)
			{
				throw new ArgumentNullException(nameof(manager));
			}

			if (variableModel.IsFullyRebuilt)
			{
				return manager.LockRead(variableModel);
			}
			else
			{
				return manager.LockUpgradeable(variableModel);
			}
		}

		/// <summary>
		/// ModuleReference is null for the module-less entry and then contributes 0 to the hash.
		/// FullNameIdentifier must be set, because its GetHashCode and Equals are called directly.
		/// </summary>
		[DebuggerDisplay("fn = {FullNameIdentifier.CanonicalForm.EscapedValue}, mod = {ModuleReference}")]
		struct Variable2ModelMapKey : IEquatable<Variable2ModelMapKey>
		{
			//Project or controller item
			public ItemReference ModuleReference;
			public IIdentifier FullNameIdentifier;

			public override int GetHashCode()
			{
				int fromMod = ModuleReference is not null ? ModuleReference.GetHashCode() : 0;
				int fromFn = FullNameIdentifier.GetHashCode();
				return fromMod ^ fromFn;
			}

			public bool Equals(Variable2ModelMapKey other)
			{
				return EqualityComparer<ItemReference>.Default.Equals(ModuleReference, other.ModuleReference) &&
				       FullNameIdentifier.Equals(other.FullNameIdentifier);
			}
		}
		
		
	}

}
