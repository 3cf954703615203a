/*
 * Keeps HMI links pointing at the right program elements when projects, code units, namespaces or
 * variables are refactored. A lazily created single instance holds weak references to registered
 * links, keyed by each link's runtime type, and GetVariableLinksForLinkType drops dead entries
 * while returning the live links. Static event subscriptions watch each added code unit's
 * namespace property. For FBD code units, a namespace change is turned into a synthetic code-unit
 * refactor chunk and passed to UpdateHmiLinks; closing the solution disposes those watchers and
 * clears the links. UpdateHmiLinks handles module renames first, then code-unit replacement, then
 * variable renames split into program-level and function-block-level variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Text.RegularExpressions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.LibraryElementPathLinkParts;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	using static CodeModelExtensions;
	using static RefactorChunkExtensions;

    /// <summary>
    /// State is guarded by two static locks: CodeUnitRegLock for the per-code-unit namespace
    /// watchers and LinkLock for the registered-link table.
    /// </summary>
    public class HmiLinkRefactorManager
	{
		/// <summary>
		/// The constructor is private, so this lazily built instance is the only one. Static
		/// handlers reach the link table through Current.
		/// </summary>
		private static readonly Lazy<HmiLinkRefactorManager> m_Current = new Lazy<HmiLinkRefactorManager>(() => new HmiLinkRefactorManager());

		public static HmiLinkRefactorManager Current => m_Current.Value;



		//code unit changing
        static readonly Lazy<Dictionary<ItemReference,IDisposable>> m_CodeUnits = new Lazy<Dictionary<ItemReference, IDisposable>>(() => new Dictionary<ItemReference, IDisposable>());
        /// <summary>
        /// Guards m_CodeUnits, which maps a code unit's reference to the subscription that watches
        /// its namespace property; one entry per reference.
        /// </summary>
        private static readonly object CodeUnitRegLock = new object();

        /// <summary>
        /// The subscription is created when the class's static fields are initialized, and it only
        /// fires for added items that are code units.
        /// </summary>
        [EventSubscription]
        static readonly IDisposable HmiTemplateManagerInvalidateAfterSolutionOpen = SolutionEvents.ItemAddedEvent.Subscribe(item => RegisterCodeUnit(item), matchPredicate: item => item.IsItem("codeunit"));

        [EventSubscription]
        static readonly IDisposable HmiTemplateManagerInvalidateAfterSolutionClose = SolutionEvents.SolutionClosedEvent.Subscribe(item =>
        {
            // Checking IsValueCreated means a close before any code unit was registered neither
            // builds the dictionary nor touches the singleton.
            if (m_CodeUnits.IsValueCreated)
            {
                lock (CodeUnitRegLock)
                {
                    foreach (var codeUnit in m_CodeUnits.Value.Values)
                        codeUnit.Dispose();
                    m_CodeUnits.Value.Clear();

                }
                // The IsValueCreated check stops a solution close from creating the manager just
                // to clear an empty table.
                if (m_Current.IsValueCreated)
                {
                    // LinkLock is taken only after CodeUnitRegLock has been released, so this
                    // handler never holds both locks at once.
                    lock (LinkLock)
                    {
                        Current.m_registredLinks.Clear();
                    }
                }
            }
        });

        /// <summary>
        /// The current namespace is captured in oldNs, and the closure updates it after each
        /// change. Example: namespace "A" becomes "B", so the handler calls
        /// UpdateHmiLinksFromNSChange with "A" and "B" and then stores "B". A later change to "C"
        /// is then reported as coming from "B".
        /// </summary>
        private static void RegisterCodeUnit(Item codeUnit)
        {
            var reference = codeUnit.GetRef();
            string oldNs = CodeUnitProperties.CodeUnitNamespaceProperty.Get(codeUnit);
            lock (CodeUnitRegLock)
            {
                IDisposable disp;
                // A code unit added again under the same reference has its earlier watcher
                // disposed first, so one namespace change never triggers two updates.
                if (m_CodeUnits.Value.TryGetValue(reference, out disp))
                {
                    disp.Dispose();
                }
                // The handler is limited to the namespace property by name, and it acts only when
                // the value really differs from the last one seen.
                m_CodeUnits.Value[reference] = codeUnit.AddPropertyChangedHandler(_codeUnit =>
                {
                    var currentNs = CodeUnitProperties.CodeUnitNamespaceProperty.Get(codeUnit);
                    if (oldNs != currentNs)
                    {
                        Current.UpdateHmiLinksFromNSChange(_codeUnit, oldNs, currentNs);
                        oldNs = currentNs;
                    }
                }, CodeUnitProperties.CodeUnitNamespaceProperty.Name);
            }
        }

        //registered links
        Dictionary<System.Type,List<WeakReference>> m_registredLinks;
        /// <summary>
        /// The lock is static while the table belongs to the instance; since only one instance
        /// exists, both static and instance code use the same guard.
        /// </summary>
        private static readonly object LinkLock = new object();

        private HmiLinkRefactorManager()
        {
            m_registredLinks = new Dictionary<System.Type, List<WeakReference>>();
        }

        /// <summary>
        /// A null link is ignored. Entries are filed under the link's exact runtime type, so a link
        /// is returned only when T is that same type, not a base type. Registering a link twice
        /// appends a second entry.
        /// </summary>
        public void RegisterLink(HmiLinkBase link)
        {
            if (link == null) return;
            lock (LinkLock) 
            {
                m_registredLinks.GetCreate(link.GetType(), () => new List<WeakReference>()).Add(KeyManager.GetCreateWeakRef(link));
            }
        }

        /// <summary>
        /// Returns a snapshot array. An unknown type gives an empty array, never null.
        /// </summary>
        public T[] GetVariableLinksForLinkType<T>() where T : HmiLinkBase
        {
            List<T> resultLinks = null;
            lock (LinkLock)
            {
                if (m_registredLinks.TryGetValue(typeof(T), out var varLinkList))
                {
                    int nums = varLinkList.Count;

                    resultLinks = new List<T>();
                    // A copy is iterated because dead entries are removed from the list during the
                    // loop.
                    foreach (var link in varLinkList.ToList())
                    {
                        // Entries whose target was collected, or is not an HmiLinkBase, are pruned
                        // so the list shrinks over time.
                        if (!link.IsAlive)
                        {
                            varLinkList.Remove(link);
                            continue;
                        }
                        if (!(link.Target is HmiLinkBase hmiLink))
                        {
                            varLinkList.Remove(link);
                            continue;
                        }
                        // The cast holds because entries are stored under the exact runtime type,
                        // and that type is typeof(T).
                        resultLinks.Add((T)hmiLink);
                    }
                    // Capacity is trimmed only when something was pruned, which avoids
                    // reallocating on every lookup.
                    if (varLinkList.Count != nums) varLinkList.TrimExcess();
                }
            }
            return resultLinks == null ? Array.Empty<T>() : resultLinks.ToArray();

        }


		//the function is used for following prupose: when the code unit renamed (in which the fbd was), it's necessary to
		//reflect a corresponding ref to an fb in hmi templates
		private bool HandleFbRename(LibraryElementReference oldRefer, LibraryElementReference newRefer)
		{
			if (oldRefer.Element is not FunctionBlockType refTypeFb)
			{
				return false;
			}

			bool somethingChanged = false;

			return somethingChanged;
		}

		/// <summary>
		/// Redirects links that point at a renamed program. Program-instance links get a new inner
		/// reference, while variable links only get a new program reference and keep their own
		/// variable reference. Returns true if any link matched the old reference.
		/// </summary>
		private bool HandleProgramRename(LibraryElementReference oldRefer, LibraryElementReference newRefer)
		{
			if (oldRefer.Element is not Program refTypeProg)
			{
				return false;
			}
			bool somethingChanged = false;

			//the porg instance link
			var progLinks = GetVariableLinksForLinkType<ProgramLink>();
			//resolve it
			if (progLinks.Length > 0)
			{
				foreach (var applicationVariableLink in progLinks)
				{
					// Matching uses the old reference's Equals, so only links whose
					// ProgramReference equals it are changed.
					if (oldRefer.Equals(applicationVariableLink.ProgramReference))
					{
						somethingChanged = true;
						applicationVariableLink.UpdateInnerReference(newRefer);
					}
				}
			}
			//var field
			var varLinks = GetVariableLinksForLinkType<VariableModelLink>();
			if (varLinks.Length > 0)
			{
				foreach (var applicationVariableLink in varLinks)
				{
					if (oldRefer.Equals(applicationVariableLink.ProgramReference))
					{
						somethingChanged = true;
						applicationVariableLink.UpdateInnerProgramReference(newRefer);
					}
				}
			}

			return somethingChanged;
		}


		/// <summary>
		/// Updates hmi links if they are refer to vars from refactored code unit.
		/// Supports usual rename of code unit and full replace of code unit deeclaration.
		/// </summary>
		/// <returns>True if one or more link were updated</returns>
		public bool UpdateHmiLinks(RefactorChunk rootChunk)
		{
			// Fetched lazily with ??= so the variable links are read at most once per call, even
			// though several stages use them.
			VariableModelLink[] varLinks = null;
            bool somethingChanged = false;
			// Project chunk: the module (project) name changed. Every reference that carries the
			// old module name is rebuilt with the new one. Example: a ProgramLink to identifier
			// Main in module "PrjA" becomes Create(Main, "PrjB"), and all links sharing that
			// reference receive the same new object.
			if (rootChunk is ProjectRefactorChunk chunk)
			{
				if (chunk.Original != null && !chunk.Original.Equals(chunk.Refactored))
				{
					string oldModuleName = chunk.OldName;
					string newModuleName = chunk.NewName;

					// Ordinal and case-sensitive comparison, so a rename that only changes case
					// still goes through the updates below.
					if (string.Equals(oldModuleName, newModuleName))
					{
						return false;
					}

					//resolve links for instance of code units
					var progLinks = GetVariableLinksForLinkType<ProgramLink>();
					if (progLinks.Length > 0)
					{
						// Grouping by reference means each distinct reference is rebuilt once and
						// shared by all links in its group. A group with a null key is skipped.
						foreach (var g in progLinks.GroupBy(l => l.ProgramReference))
						{
							var refer = g.Key;
							if (refer is not null && string.Equals(refer.ModuleName, oldModuleName))
							{
								var newReference = LibraryElementReference.Create(refer.FullNameIdentifier, newModuleName);
								if (!refer.Equals(newReference))
								{
                                    foreach (var applicationVariableLink in g)
                                    {
                                        applicationVariableLink.UpdateInnerReference(newReference);
                                    }
									somethingChanged = true;
                                }
                            }
                        }
					}
					//resolve links for var typed with an Fb type
					varLinks ??= GetVariableLinksForLinkType<VariableModelLink>();
					if (varLinks.Length > 0)
					{
                        foreach (var g in varLinks.GroupBy(l => l.ProgramReference))
                        {
                            var refer = g.Key;
                            if (refer != null && string.Equals(refer.ModuleName, oldModuleName))
                            {
								var newReference = LibraryElementReference.Create(refer.FullNameIdentifier, newModuleName);
								if (!refer.Equals(newReference))
								{
                                    foreach (var applicationVariableLink in g)
                                    {
                                        applicationVariableLink.UpdateInnerProgramReference(newReference);
                                    }
                                    somethingChanged = true;
                                }
                            }
                        }
                        
						// This selects by the link's own ModuleName rather than its reference's.
						// The enclosing identifier and field path are kept and only the module
						// changes. Unlike the blocks above, there is no equality check, so any
						// matching group counts as a change.
						var variableGroups = varLinks.Where(link => string.Equals(link.ModuleName, oldModuleName)).GroupBy(l => l.Reference).ToList();
						if (variableGroups.Count > 0)
						{

							foreach (var varGroup in variableGroups)
							{
								var varRef = varGroup.Key;
								if (varRef is not null)
								{
									var newRef = VariableModelReference.Create(varRef.EnclosingGlobalOrSelfIdentifier, varRef.FieldPath, newModuleName);
									foreach (var applicationVariableLink in varGroup)
									{
										applicationVariableLink.UpdateInnerReference(newRef);
                                    }
                                    somethingChanged = true;
                                }
							}
						}
					}
					//fb-localization
					var elementPaths = GetVariableLinksForLinkType<LibraryElementPathLink>();
					if (elementPaths.Length > 0)
					{
						//group by Fb ref
                        foreach (var g in elementPaths.SelectMany(link => link.Children)
												.Where(linkPart => linkPart is LibraryElementPart or ArrayIndexPart)
												.GroupBy(linkPart => linkPart is LibraryElementPart ? (linkPart as LibraryElementPart)!.TargetReference : (linkPart as ArrayIndexPart)!.ArrayReference))
						{
							var refer = g.Key;
							if (refer is not null && string.Equals(refer.ModuleName, oldModuleName))
							{
								var newReference = LibraryElementReference.Create(refer.FullNameIdentifier, newModuleName);
								foreach (var pathPart in g)
								{
									if (pathPart is LibraryElementPart)
										(pathPart as LibraryElementPart)!.UpdateInnerReference(newReference);
									else
										(pathPart as ArrayIndexPart)!.UpdateInnerReference(newReference);
								}
								somethingChanged = true;
							}
						}
						
					}
				}
				// A project chunk returns here and never reaches the code-unit or variable stages
				// below.
				return somethingChanged;
			}

            // Code-unit chunk: the declaration was replaced. Old and new element references are
            // built from the old and new full names under the outermost project's name, then sent
            // to the program or function-block handler according to what the old reference
            // resolves to.
            if (rootChunk is CodeUnitRefactorChunk codeUnitChunk)
			{
				//this type of refactoring happens witn an entire replacement of code unit declaration
				//possible scenarios:
				//1. prog definition was replcaced ,renamed
				//2. prog definition was replcaced, not renamed
				//3. fb definition ...

				//target prog/fb with old name and new name   
				if (codeUnitChunk.Original != null && !codeUnitChunk.Original.Equals(codeUnitChunk.Refactored))
				{
					//fetch project to check for names
					ProjectRefactorChunk prj = codeUnitChunk.ProjectChunk;

					// Climbs to the outermost project chunk so that the module name comes from the
					// top-level project.
					while (prj is not null && prj.ProjectChunk != null)
					{
						prj = prj.ProjectChunk;
					}

					// With no project chunk or no original project, this stage is skipped and the
					// code goes straight to the variable stage.
					if (prj is not null && prj.Original is not null)
					{
						var project = prj.Original.Element;
						if (project is not null)
						{
							string prjName = project.GetName();	
							var oldModel = IdentifierHelpers.Parse(codeUnitChunk.OldFullName).AsCompound();
							var newModel = IdentifierHelpers.Parse(codeUnitChunk.FullName).AsCompound();

							var oldElemRef = LibraryElementReference.Create(oldModel, prjName);	
							var newElemRef = LibraryElementReference.Create(newModel, prjName);

							if (oldElemRef.Element is Program)
							{
								somethingChanged |= HandleProgramRename(oldElemRef, newElemRef);
							}

							if (oldElemRef.Element is FunctionBlockType)
							{
								somethingChanged |= HandleFbRename(oldElemRef, newElemRef);
							}
						}
					}
				
				}
			}

			//now lookup fro variables (will care about variable and fields in one loop), as actually the resolvation happens before this point
			//so it doesn't matter whether the variable or its field has changed.
			var varChunks = rootChunk.DescendantsAndSelf().OfType<VariableRefactorChunk>().Where(rc => rc.Original != null && rc.Refactored != null && (!rc.Original.Equals(rc.Refactored)));
			// Changed variable chunks are sorted by their original element's parent. A parent that
			// is a Program or Namespace goes to progChunks, and a FunctionBlockType parent goes to
			// fbChunks. Variables with any other parent, or whose original does not resolve to a
			// LibraryElement, are ignored.
			List<VariableRefactorChunk> fbChunks = new List<VariableRefactorChunk>();
            List<VariableRefactorChunk> progChunks = new List<VariableRefactorChunk>();

            foreach (var varChunk in varChunks)
            {
				var libElement = varChunk.Original.Element as LibraryElement;
				if (libElement != null)
				{
					if (libElement.ParentElement is Program or Namespace)
					{
                        progChunks.Add(varChunk);
                    }
					if (libElement.ParentElement is FunctionBlockType)
					{
                        fbChunks.Add(varChunk);
                    }					
                }
            }

			// When no variable changes apply, this returns whatever the earlier stages reported.
			if (fbChunks.Count == 0 && progChunks.Count == 0)
			{
				return somethingChanged;
			}


			varLinks ??= GetVariableLinksForLinkType<VariableModelLink>();

            // Variable links are grouped by their reference, and null references are dropped. Both
            // the function-block and program stages work on these groups, so later code can read
            // g.Key without a null check.
            var vmLinkGroups = varLinks.GroupBy(l => l.Reference).Where(g => g.Key is not null).ToList();
            // Function-block variable stage. First, every path-link part whose target or array
            // reference equals a renamed variable's original reference is pointed at the
            // refactored reference.
            if (fbChunks.Count > 0)
			{
                //the more abstract reference used: fb type. This means that hwo ever global or self this var, 
                //it will work for end-points with consequential treatment waay. 

                var lib_Entities = GetVariableLinksForLinkType<LibraryElementPathLink>();
                if (lib_Entities.Length>0)
				{
					foreach (var fbChunk in fbChunks)
					{
						
						foreach (var elem in lib_Entities)
						{
							// A copy of Children is iterated so updating a part cannot disturb the
							// enumeration.
							foreach (var part in elem.Children.ToList())
							{
								if (part is LibraryElementPart loclib_element)
								{
									if (fbChunk.Original.Equals(loclib_element.TargetReference))
									{
                                        somethingChanged = true;
                                        loclib_element.UpdateInnerReference(fbChunk.Refactored);
									}

								}
								if (part is ArrayIndexPart arrayPart)
								{
									if (fbChunk.Original.Equals(arrayPart.ArrayReference))
									{
                                        somethingChanged = true;
                                        arrayPart.UpdateInnerReference(fbChunk.Refactored);
									}
								}
							}
						}	
					}
				}

				
				//We did an overall pass, but if the var refactoring is considered then (when called from variable list context menu, this handling should be treated 
				//in a specific manner
				if (!( rootChunk is CodeUnitRefactorChunk))
				{
					// Runs only when the root is not a code-unit chunk. Maps each nested variable
					// reference to the fb chunk that renamed it, with GetCreate caching the lookup
					// by reference across groups.
					Dictionary<LibraryElementReference, VariableRefactorChunk> localizedChunks = new Dictionary<LibraryElementReference, VariableRefactorChunk>();
					//variable links for typed inst
					foreach (var varLinkGService in vmLinkGroups)
					{
						var varModelRef = varLinkGService.Key;
						var varModel = varModelRef.Element;

						if (varModel is null) continue;
						// A chain of length 1 is a top-level variable, whose reference has no
						// field part to rewrite, so it is skipped.
						var collapseChain = VariableModel.GetParentsAndSelf(varModel);
						if (collapseChain.Length == 1)//the vriable has not parents, the only parent itself wich is indication of main variable which refers to the type.
						{
							//it makes no sense to go throug the variable which refers to the static var by itself.
							continue;
						}
						else
						{
							bool collChanged = false;
							var fieldsAndIdx = new List<string>() { };
							// Element 0 of the chain is skipped. Each later element adds its
							// FieldName, and if that element's variable was renamed, the name just
							// added is replaced with the last segment of the new full name.
							// Example: fields ["Speed"] with a chunk whose full name is
							// "FbMotor.Velocity" gives ["Velocity"].
							for (int i = 1; i < collapseChain.Length; i++)
							{
								var vv = collapseChain[i];
								fieldsAndIdx.Add(vv.FieldName);
								var innerLib = vv.Variable;
								if (innerLib is not null)
								{
									var varRef = innerLib.GetRef();
									var localized = localizedChunks.GetCreate(varRef, () => fbChunks.FirstOrDefault(ch => ch.Original.Equals(varRef)));
									if (localized is not null)
									{
										//combined identifier is used to prevent escaping of full line such as [1,2] -> recognized as indexers
										var iden = IdentifierHelpers.Parse(localized.FullName).AsCompound();
										fieldsAndIdx[fieldsAndIdx.Count - 1] = iden.Last().Value;
										collChanged = true;
									}
								}
							}
							if (collChanged)
							{
								// The rewritten names are joined into one field path, prefixed
								// with ".", and attached to the variable's full path under the
								// same module as before.
								var newPath = CombineFieldPath(fieldsAndIdx);
								var newVarModelRef = VariableModelReference.Create(varModel.GetFullPathIdent().AsCompound(), "."+ newPath.EscapedValue, varModelRef.ModuleName);
								foreach (var applicationVariableLink in varLinkGService)
								{
									applicationVariableLink.UpdateInnerReference(newVarModelRef);
								}
								somethingChanged = true;
							}
						}
					}
				}
			}


			// Program variable stage. For each renamed program-level variable, links are found by
			// the old reference's enclosing identifier and module name. An exact match takes the
			// whole new reference; any other reference in that group keeps its field path and
			// takes the new enclosing identifier and module.
			if (progChunks.Count > 0)
			{
				//group by (pair parent-moduleName) 
				var varGroups = vmLinkGroups.GroupBy(vmRef => new { Enclosing = vmRef.Key.EnclosingGlobalOrSelfIdentifier, vmRef.Key.ModuleName }).ToList();

				foreach (var prChunk in progChunks)
				{
					// The old reference is built from the escaped full name and module of the
					// original, and the new one from the refactored chunk's own escaped full name
					// and module.
					var oldVmRef = VariableModelReference.Create(prChunk.Original.GetFullNameEscaped(), prChunk.Original.GetModuleName());

					var resVmRef = VariableModelReference.Create(prChunk.Refactored.FullNameEscaped, prChunk.Refactored.ModuleName);

					//Relied on the fact, that parents of local variables of program are not escaped if they have no global nor module qualifiers
					//assure that at least a case access is the same!!

					var applVarGroup =	varGroups.FirstOrDefault(gr =>
					{
						var constKey = gr.Key;
						bool comp = constKey.ModuleName.Equals(oldVmRef.ModuleName) &&
						constKey.Enclosing.Equals(oldVmRef.EnclosingGlobalOrSelfIdentifier);
						return comp;
					});

					// A matching group is marked as changed even if it turns out that no reference
					// differs.
					if (applVarGroup is not null)
					{
						foreach (var g in applVarGroup)
						{

							//some var references in symbol table may remain the same due to sticky reference
							if (g.Key.Equals(oldVmRef))
							{
								foreach (var applicationVariableLink in g)
								{
									applicationVariableLink.UpdateInnerReference(resVmRef);
								}
							}
							else
							{
								//the only change in variable module reference occurs (prog def itself is renamed)
								var newVarModel = VariableModelReference.Create(resVmRef.EnclosingGlobalOrSelfIdentifier, g.Key.FieldPath, resVmRef.ModuleName);
								foreach (var applicationVariableLink in g)
								{
									applicationVariableLink.UpdateInnerReference(newVarModel);
								}
							}
						}
						somethingChanged = true;
					}
				}
			}

			return somethingChanged;
		}

		/// <summary>
		/// Builds a compound identifier from field names. Any entry in which the regex finds a
		/// bracketed index is not added as its own identifier: for i &gt; 0 the matched bracket
		/// text is appended to the previous identifier, and at i = 0 it is dropped. Example:
		/// ["Axis", "[3]", "Pos"] gives identifiers "Axis[3]" and "Pos".
		/// </summary>
		private IIdentifier CombineFieldPath(List<string> fieldPath)
		{
			StringBuilder sb = new StringBuilder();
            
			List<IIdentifier> identifiers = new List<IIdentifier>();
			for (int i = 0; i< fieldPath.Count; i++)
			{                
                var mm = m_ArrayRegex.Match(fieldPath[i]);
				if (mm.Success)
				{
					if (i != 0)
						identifiers[identifiers.Count - 1] = IdentifierHelpers.Parse($"${identifiers[identifiers.Count - 1].Value}{mm.Value}$");
					continue;
                }
				identifiers.Add(IdentifierHelpers.Parse($"${fieldPath[i]}$"));

            }

			return CasePreservingCompoundIdentifier.Create(identifiers, false);
		}



		/// <summary>
		/// Matches brackets holding one or more comma-separated unsigned integers, such as "[1]" or
		/// "[1,2]", but not "[i]" or "[ 1]".
		/// </summary>
		static Regex m_ArrayRegex = new Regex(@"\[(?:[0-9]+,)*[0-9]+\]");



		/// <summary>
		/// Wraps a code-unit chunk and derives the old and new library element references under one
		/// module name. Both references stay null when the chunk or its project cannot be resolved.
		/// </summary>
		public class HmiCodeUnitRefactorHelper
		{
			public LibraryElementReference oldReference;
			public LibraryElementReference newReference;

			private CodeUnitRefactorChunk sourceChunk;
			private string m_ModuleName;
			public string ModuleName => m_ModuleName;
			/// <summary>
			/// Undefined unless the old reference resolves to a Program or a FunctionBlockType.
			/// </summary>
			public HmiTemplateType AffectedTemplateType
			{
				get
				{
					if (oldReference != null && oldReference.IsResolved)
					{
						if (oldReference.Element is Program) return HmiTemplateType.Program;

						if (oldReference.Element is FunctionBlockType) return HmiTemplateType.FunctionBlock;
					}
                    return HmiTemplateType.Undefined;
				}
			}

            /// <summary>
            /// Recursively lists the ancestor project chunks, outermost first. Example: chunk → P1
            /// → P2 gives P2, P1, and a chunk with no project gives an empty sequence.
            /// </summary>
            public static IEnumerable<ProjectRefactorChunk> GrabProjectChunks(CompoundRefactorChunk chunk)
			{
				if (chunk.ProjectChunk is not null)
				{
					return GrabProjectChunks(chunk.ProjectChunk).Concat(new[] { chunk.ProjectChunk });
				}
				return Enumerable.Empty<ProjectRefactorChunk>();
			}
			public HmiCodeUnitRefactorHelper(CodeUnitRefactorChunk chunk)
			{
				sourceChunk = chunk;

				// FirstOrDefault picks the outermost project, which matches the upward climb in
				// UpdateHmiLinks.
				var prjChunk =  GrabProjectChunks(chunk).FirstOrDefault();

				if (sourceChunk.Original != null && sourceChunk.Original.IsResolved && prjChunk != null && prjChunk.Original != null && prjChunk.Original.IsResolved)
				{
					var codeVersion = prjChunk.Original.Element.Get(ProjectProperties.ProjectKind);
					string oldName = ProjectModelRules.DetermineCodeUnitDeclarationFullName(chunk.Original.Element,codeUnitProjectKind: codeVersion);
					// The module name is taken from the code unit's own property if it has one,
					// otherwise from the project name, and otherwise it is empty. This way the
					// references below always get a non-null module.
					m_ModuleName = chunk.Original.Element.Get(CompilationProperties.ModuleNameProperty);
					if (m_ModuleName == null)
					{
                        var projectItem = prjChunk.Original.Element;
						if (projectItem != null)
						{
							m_ModuleName = projectItem.GetName() ?? string.Empty;
                        }
						if (m_ModuleName == null)
							m_ModuleName = string.Empty;
                    }
					// The old name comes from the project-kind rules applied to the original
					// element, while the new name is the chunk's dotted full name. Both are split
					// on dots into compound identifiers.
					oldReference = LibraryElementReference.Create(oldName.SplitByDot().AsIdentifier() as ICompoundIdentifier, m_ModuleName);

					newReference = LibraryElementReference.Create(chunk.FullName.SplitByDot().AsIdentifier() as ICompoundIdentifier, m_ModuleName);

				}
			}

			/// <summary>
			/// OldName is unescaped, while NewName is returned exactly as the chunk holds it.
			/// </summary>
			public string OldName => sourceChunk.OldFullName.GetUnescaped();

			public string NewName => sourceChunk.FullName;
		}


		/// <summary>
		/// Wraps a variable chunk and lazily derives its names, references, type and
		/// classification. The nullable fields use null to mean "not computed yet", so each value
		/// is worked out once and then reused.
		/// </summary>
		public class HmiVariableRefactorHelper
		{
			VariableRefactorChunk sourceChunk;
			HmiCodeUnitRefactorHelper parentChunk;

			public HmiVariableRefactorHelper(VariableRefactorChunk chunk, HmiCodeUnitRefactorHelper parent = null)
			{
				sourceChunk = chunk;
				parentChunk = parent;
			}

			private bool? m_IsGlobVar;
			public bool IsGlobVar
			{
				get
				{
					if (m_IsGlobVar == null)
					{
						// A variable that is missing, or not a Variable, counts as not global.
						m_IsGlobVar = StVariable != null && StVariable.VarKind == Variable.Kind.Global;
                    }
					return (bool)m_IsGlobVar;
                }
			}

			private bool? m_IsProgramVar;

			public bool IsProgramVar
			{
				get
				{
                    if (m_IsProgramVar == null)
                    {
						var varr = StVariable;
						if (varr is null)
						{
							m_IsProgramVar = false;
						}
						else
						{
							// Classification looks at the furthest parent that is not a namespace,
							// so variables nested inside namespaces still count as program
							// variables.
							var globVar = varr.GetFurthestNonNamespaceParent();
							if (globVar is Program)
							{
								m_IsProgramVar = true;
							}
							else
							{
								m_IsProgramVar = false;
							}
						}
                    }
                    return (bool)m_IsProgramVar;
				}
			}

            private bool? m_IsFbVar;

            public bool IsFbVar
            {
                get
                {
                    if (m_IsFbVar == null)
                    {
						var varr = StVariable;
						if (varr is null)
						{
							m_IsFbVar = false;
						}
						else
						{
							// Same rule as IsProgramVar, but the outermost non-namespace parent
							// must be a function block type.
							var globVar = varr.GetFurthestNonNamespaceParent();
							if (globVar is FunctionBlockType)
							{
								m_IsFbVar = true;
							}
							else
							{
								m_IsFbVar = false;
							}
						}
                    }
                    return (bool)m_IsFbVar;
                }
            }




			string m_FullName;
			public string FullName
			{
				get
				{
					if (m_FullName == null)
					{
						// The chunk's own FullName is kept when its lowercase form equals the
						// dot-joined name array, which preserves the user's casing. Example:
						// "Prog.Speed" is kept when the array joins to "prog.speed"; otherwise the
						// joined array is used.
						if (sourceChunk.FullName != null && sourceChunk.FullName.ToLowerInvariant() == string.Join(".", sourceChunk.Refactored.GetFullNameArray()))
						{
							m_FullName = sourceChunk.FullName;
						}
						else
							m_FullName = string.Join(".", sourceChunk.Refactored.GetFullNameArray());
                    }
					return m_FullName;
				}
			}
            VariableModelReference m_newReference;
			public VariableModelReference NewReference
			{
				get
				{
					if (m_newReference == null)
					{
						m_newReference = VariableModelReference.Create(sourceChunk.Refactored.GetFullNameEscaped(), sourceChunk.Refactored.GetModuleScopedRef().ModuleName);
					}
					return m_newReference;
				}
			}

            VariableModelReference m_oldReference;
            public VariableModelReference OldReference
            {
                get
                {
                    if (m_oldReference == null)
                    {
                        // Requires Original to be a DeferredReference; if it is not, the cast
                        // throws.
                        m_oldReference = VariableModelReference.Create(((DeferredReference)sourceChunk.Original).GetFullNameEscaped(), sourceChunk.Original.GetModuleScopedRef().ModuleName);
                    }
                    return m_oldReference;
                }
            }

            private Variable m_variable;
			public Variable StVariable
			{
				get
				{
					if (m_variable == null)
					{
						// When Original does not resolve to a Variable, the null result is not
						// cached, so the lookup is repeated on each access.
						m_variable = sourceChunk.Original.Element as Variable;
					}
					return m_variable;
				}
			}

			RALROVO.SharkPLC.Compiler.STLib.Type m_NewType;

			public RALROVO.SharkPLC.Compiler.STLib.Type NewType
			{
				get
				{
					if (m_NewType == null && sourceChunk.Type != null)                    
					     m_NewType = sourceChunk.Type.Element as RALROVO.SharkPLC.Compiler.STLib.Type;

					return m_NewType; 						
				}
			}

            string m_ModuleName;
			public string ModuleName
			{
                get
                {
					if (m_ModuleName == null)
					{
                        m_ModuleName = sourceChunk.Original.GetModuleScopedRef().ModuleName;
                    }
                    return m_ModuleName;
                }
            }

            /// <summary>
            /// Leaves secondaryPath roots only if they are diverged from rootPath's
            /// </summary>
            public static IEnumerable<string> RemoveRoot(IEnumerable<string> rootPath, IEnumerable<string> secPath, StringComparison comp= StringComparison.InvariantCultureIgnoreCase)
			{
				bool fine = true;
				for (int i = 0; i < secPath.Count(); i++)
				{
					if (!fine)
						yield return secPath.ElementAt(i);
					//if at some point they start not being equal then just send the rest of the secPath identfiers. 
					else if (i>=rootPath.Count() ||!string.Equals(secPath.ElementAt(i), rootPath.ElementAt(i), comp))
					{
						fine = false;
						yield return secPath.ElementAt(i);
					}
				}
			}			
		}

		public void UpdateHmiLinksFromNSChange(Item codeUnit, string oldNs, string newNs)
		{
			
			// Acts only on code units whose parent is a project item, whose language is "fbd" and
			// whose document is an FbdGraph; all other cases return without changes.
			if (codeUnit is null || !codeUnit.IsItem("codeunit")) return;

			if (codeUnit.Parent is not Item prj || prj.TypeId != "project") return; 

			string lang = CodeUnitProperties.CodeUnitLanguageTypeProperty.Get(codeUnit);
			if (lang is null || lang != "fbd") return;


			if (codeUnit.GetDocument() is not FbdGraph fbd)
				return;

			var codeVer = prj.Get(ProjectProperties.ProjectKind);
			// The full name is computed after the namespace change, so it already carries the new
			// namespace.
			var newFullName = ProjectModelRules.DetermineCodeUnitDeclarationFullName(codeUnit, codeUnitProjectKind: codeVer);

			var coderRef = new CodeUnitRefactorChunk()
			{ Original = codeUnit.GetRef(), FullName = newFullName};

			// Adds one variable chunk for each FBD node that declares a local or IO variable. Each
			// chunk's new full name is the escaped code-unit full name followed by the node's
			// escaped name.
			coderRef.AddChildren(
				fbd.Nodes.Where(node => node.GetDeclaresLocalOrIo())
				.Select(node =>
				{
					var varRef = new VariableRefactorChunk();
					varRef.Original = LibraryElementReference.Create(node.GetFullNameAsIdentifier().AsCompound(), node.Project.Get(CompilationProperties.ModuleNameProperty));
					varRef.FullName = $"${coderRef.FullName}$."+ node.NameIdentifier.EscapedValue;
					return varRef;
				}).AsEnumerable());			
			// The root is a CodeUnitRefactorChunk, so UpdateHmiLinks runs its code-unit branch and
			// then the variable stage, and the field-path rewrite for function-block variables is
			// skipped.
			UpdateHmiLinks(coderRef);
        }
    }
}
