/*
 * Applies rules to code-unit items in the project model. It builds a code unit's declaration full
 * name from its namespace, version and name, according to the kind of its owning project. It
 * forces the version to zero in executable projects, and copies or removes declaration metadata.
 * Every metadata clone ends in the overload that takes a child-metadata getter: it deep-copies the
 * unit's metadata onto the target, then gives each target child the metadata the getter returns.
 * The other two overloads only build that getter, matching children by NameIdentifier. The copied
 * metadata can also be written into the metadata document of the project whose module name matches
 * the target's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.ApplicationModel.Infrastructure.Document.Factory;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Reference = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference;
using STLib = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules
{
    public static class ProjectModelRules
    {
        /// <summary>
        /// Each argument that is given overrides the stored value. Example: namespace "A.B", name
        /// "X" and a non-None version in a non-executable project give "A.B.&lt;version
        /// text&gt;.X". An executable project with namespace "A" gives "A.X", because the version
        /// is skipped. Without a namespace, an executable gives just "X", and a non-executable
        /// project gives "&lt;version text&gt;.X".
        /// </summary>
        public static string DetermineCodeUnitDeclarationFullName(Item codeUnit, string newName = null,
                                                                 string newNamespace = null,
                                                                 CodeVersion newVersion = null, ProjectKind? codeUnitProjectKind = null)
        {
            string name = newName ?? codeUnit.GetName(), nspace = newNamespace ?? codeUnit.Get<string>(CodeUnitProperties.CodeUnitNamespaceProperty);
            CodeVersion version = newVersion ?? codeUnit.Get<CodeVersion>(CodeUnitProperties.VersionProperty);
            ProjectKind projectKind;
            // An explicit project kind skips the ancestor lookup, which matters when the item is
            // not yet attached under a project.
            if (codeUnitProjectKind.HasValue)
            {
                projectKind = codeUnitProjectKind.Value;
            }
            else
            {
                Item project = codeUnit.ParentsAndSelfFirstOrDefault("project");
                // With no project ancestor the kind is unknown, so the bare name is returned
                // without namespace or version.
                if (project != null) projectKind = ProjectProperties.ProjectKind.Get(project);
                else return name;
            }
            //Full namespace chain = nspaces + version + declname
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(nspace)) sb.Append(nspace);
            else if (projectKind == ProjectKind.Executable) return name;
            if (projectKind != ProjectKind.Executable && !version.IsNone)
            {
                if (sb.Length > 0) sb.Append(".");
                sb.Append(version.ToString());
            }
            // The dot is added only when a namespace or version precedes the name, so the name
            // never starts with a separator.
            if (sb.Length > 0) sb.Append(".");
            sb.Append(name);
            return sb.ToString();
        }

		public static void CodeUnitResetVersionRule(Item codeUnit, ProjectKind? codeUnitProjectKind = null)
        {
            // When no kind is given, it comes from the nearest "project" item among the ancestors
            // or the item itself. Code units of other project kinds keep their version unchanged.
            if((codeUnitProjectKind ?? ProjectProperties.ProjectKind.Get(codeUnit.ParentsAndSelfFirstOrDefault("project"))) == ProjectKind.Executable)
			    codeUnit.Set(CodeUnitProperties.VersionProperty, CodeVersion.Zero);
        }

		/// <summary>
		/// Clone the metadata of the given code unit onto the new code unit. It does not copy element usage
		/// or record member metadata, and is not guaranteed to copy metadata that is inessential for previewing
		/// </summary>
		/// <returns>Whether a metadata copy was performed</returns>
		public static bool CodeUnitCloneMetadata(Item originalCu, Item targetCu, bool addToProjectMetadataDocument)
		{
			// The original's children are captured once so the getter can look up a target child's
			// counterpart by NameIdentifier. If the original has no element, the getter always
			// returns null and only the unit-level metadata is copied.
			IReadOnlyList<STLib.LibraryElement> cuChildren = null;
			IModuleScopedReference originalCuRef = originalCu.Get(CodeUnitProperties.DeclarationReference).GetModuleScopedRef();
			if (originalCuRef.Element != null)
				cuChildren = ((STLib.LibraryElement)originalCuRef.Element).Children;
			return CodeUnitCloneMetadata(originalCu.Get(CodeUnitProperties.DeclarationReference).GetModuleScopedRef().GetMetadata(), targetCu,
				               targetChild =>
				               {
					               if (cuChildren != null)
					               {
						               STLib.LibraryElement match = cuChildren.FirstOrDefault(c => c.NameIdentifier.Equals(targetChild.NameIdentifier));
						               if (match != null && match.TryGetExistingRef(out var matchRef))
							               return matchRef.GetMetadata();
					               }
					               return null;
				               }, addToProjectMetadataDocument);
		}

		/// <summary>
		/// Clone the metadata of the given code unit onto the new code unit. It uses the given metadata lists for the children
		/// It does not copy element usage or record member metadata, and is not guaranteed to copy metadata that is inessential for previewing
		/// </summary>
		/// <returns>Whether a metadata copy was performed</returns>
		public static bool CodeUnitCloneMetadata(Metadata originalCuMetadata, Item targetCu, List<Metadata> originalCuChildrenMetadata, bool addToProjectMetadataDocument)
		{
			// Metadata entries without a target or target element are skipped. When several
			// entries share a NameIdentifier, the first one wins.
			return CodeUnitCloneMetadata(originalCuMetadata, targetCu, targetCuChild => originalCuChildrenMetadata.FirstOrDefault(m => m.Target != null && m.Target.Element != null && ((STLib.LibraryElement)m.Target.Element).NameIdentifier.Equals(targetCuChild.NameIdentifier)), addToProjectMetadataDocument);
		}

		public static bool CodeUnitCloneMetadata(Metadata originalCuMetadata, Item targetCu, Func<STLib.LibraryElement, Metadata> originalCuChildMetadataGetter, bool addToProjectMetadataDocument)
		{
			IModuleScopedReference targetCuRef = targetCu.Get(CodeUnitProperties.DeclarationReference).GetModuleScopedRef();
			// Both the target's metadata and its element must exist. Otherwise nothing is changed
			// and false is returned.
			if (targetCuRef.GetMetadata() != null && targetCuRef.Element != null)
			{
				Factory.Current.DeepInto(originalCuMetadata, targetCuRef.GetMetadata());
				var targetCuChildren = ((STLib.LibraryElement)targetCuRef.Element).Children;
				foreach (STLib.LibraryElement child in targetCuChildren)
				{
					Metadata originalCuChildMetadata = originalCuChildMetadataGetter.Invoke(child);
					Metadata targetCuChildMetadata = null;
					if (child.TryGetExistingRef(out var lelRef)) targetCuChildMetadata = lelRef.GetMetadata();
					// A child with no counterpart metadata or no existing reference keeps its
					// current metadata.
					if (originalCuChildMetadata != null && targetCuChildMetadata != null)
						Factory.Current.DeepInto(originalCuChildMetadata, targetCuChildMetadata);
				}
				if (addToProjectMetadataDocument) CodeUnitCloneMetadata_AddToProjectMetadataDocument(targetCuRef, targetCuChildren);
				return true;
			}
			return false;
		}

		private static void CodeUnitCloneMetadata_AddToProjectMetadataDocument(IModuleScopedReference targetCuRef, IEnumerable<STLib.LibraryElement> targetCuChildren)
		{
			// The owning project is found among the project origins by comparing its module name
			// with the target reference's module name. If no project matches, the document is not
			// touched.
			var parentProject = TypeManager.Current.ModuleItemOrigins.WhereIsItem("project").FirstOrDefault(x => x.Element != null && x.Element.Get(CompilationProperties.ModuleNameProperty) == targetCuRef.ModuleName);
			if (parentProject != null)
			{
				var projectMetadataDoc = parentProject.Element.Get(LibraryModel.MetadataProperties.Metadata);
				var targetCuMetadata = targetCuRef.GetMetadata();
				// The document mirrors each reference's current state: null metadata removes the
				// entry, and anything else adds or replaces it.
				if (targetCuMetadata == null) projectMetadataDoc.Remove(targetCuRef);
				else projectMetadataDoc[targetCuRef] = targetCuMetadata;
				foreach (STLib.LibraryElement child in targetCuChildren)
				{
					if (child.TryGetExistingRef(out var childRef))
					{
						Metadata childMetadata = childRef.GetMetadata();
						if (childMetadata == null) projectMetadataDoc.Remove(childRef);
						else projectMetadataDoc[childRef] = childMetadata;
					}
				}
			}
		}
		/// <summary>
		/// Non-codeunit items are ignored. For a code unit, the metadata of both the declaration
		/// and each child that has an existing reference is removed.
		/// </summary>
		public static void CodeUnitRemoveMetadata(Item codeUnit)
		{
			if (codeUnit.IsItem("codeunit"))
			{
				IModuleScopedReference moduleRef = codeUnit.Get(CodeUnitProperties.DeclarationReference).GetModuleScopedRef();
                // This runs before the element check, so the unit's own metadata is removed even
                // when its element is null.
                LibraryManager.Current.RemoveMetadata(moduleRef);
				if (moduleRef.Element != null)
				{
					foreach (STLib.LibraryElement child in ((STLib.LibraryElement)moduleRef.Element).Children)
					{
						if (child.TryGetExistingRef(out var childRef))
							LibraryManager.Current.RemoveMetadata(childRef);
					}
				}
			}
		}
	}
}
