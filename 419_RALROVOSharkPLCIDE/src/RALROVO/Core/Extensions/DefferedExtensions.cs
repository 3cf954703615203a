/*
 * Extension helpers that wrap items, library elements and variable models in reference objects,
 * and read deferred references without failing when they are null or unresolved. They also wrap
 * objects as weak references or weak keys through KeyManager, and unwrap them again. GetProjectFor
 * and GetCodeUnitFor guess where a library element is used. GetProjectFor scans the global
 * "codeproj" lookup for compiled projects whose module name equals the element's library name.
 * GetCodeUnitFor then searches one such project's code units for a symbol-table entry of the
 * element. Each gives null unless exactly one candidate matches, so the first's result can be
 * passed straight in as the second's projectRef.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Resources;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Utilities;
using STLib = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.Core.Extensions
{
    public static class DefferedExtensions
    {
        /// <summary>
        /// Gets the reference for the item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static SharkPLC.IDE.Definitions.SolutionModel.ItemReference GetRef(this Item item)
        {
            return SharkPLC.IDE.Definitions.SolutionModel.ItemReference.Create(item);
        }
        public static SharkPLC.IDE.Definitions.SolutionModel.ItemReference GetRefSafe(this Item item)
        {
            // A null item gives null here, while GetRef passes the item to Create unchecked.
            return item == null ? null : SharkPLC.IDE.Definitions.SolutionModel.ItemReference.Create(item);
        }

        /// <summary>
        /// Gets the reference for the item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference GetRef(this STLib.LibraryElement item)
        {
            return SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference.Create(item);
        }
        public static SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference GetRefSafe(this STLib.LibraryElement item)
        {
            return item == null ? null : SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference.Create(item);
        }
        public static bool TryGetExistingRef(this STLib.LibraryElement item, out SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference reference)
        {
            return SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference.TryGetExisting(item, out reference);
        }

        /// <summary>
        /// Gets the reference for the item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static SharkPLC.IDE.Definitions.CodeModel.VariableModelReference GetRef(this SharkPLC.IDE.Definitions.CodeModel.VariableModel item)
        {
            return SharkPLC.IDE.Definitions.CodeModel.VariableModelReference.Create(item, "");
        }
        public static SharkPLC.IDE.Definitions.CodeModel.VariableModelReference GetRefSafe(this SharkPLC.IDE.Definitions.CodeModel.VariableModel item)
        {
            return item == null ? null : SharkPLC.IDE.Definitions.CodeModel.VariableModelReference.Create(item, "");
        }
        public static bool TryGetExistingRef(this SharkPLC.IDE.Definitions.CodeModel.VariableModel item, out SharkPLC.IDE.Definitions.CodeModel.VariableModelReference reference)
        {
            return SharkPLC.IDE.Definitions.CodeModel.VariableModelReference.TryGetExisting(item, out reference);
        }

        public static T GetElementSafe<T>(this DeferredReference<T> item, T @default = default(T))
        {
            // Element is only read once the reference is resolved; a null or unresolved reference
            // yields @default, which is default(T) unless the caller supplies one.
            return (item != null && item.IsResolved) ? item.Element : @default;
        }
        public static bool GetIsResolvedSafe<T>(this DeferredReference<T> item)
        {
            // True only when the reference exists and is resolved, so callers can test before
            // reading Element.
            return (item != null && item.IsResolved) ? true : false;
        }

        public static T GetElementSafe<T>(this DeferredReferenceWeak<T> item, T @default = default(T)) 
            where T : class
        {
            // Same rule as the strong variant, but T is limited to reference types.
            return (item != null && item.IsResolved) ? item.Element : @default;
        }
        public static bool GetIsResolvedSafe<T>(this DeferredReferenceWeak<T> item) 
            where T : class
        {
            return (item != null && item.IsResolved) ? true : false;
        }

        public static Core.Collections.WeakReferenceKey<T> AsWeakKey<T>(this T o) 
            where T : class
        {
            return KeyManager.GetCreateWeakRefKey(o);
        }

        public static WeakReference AsWeakRef(this Object o)
        {
            return KeyManager.GetCreateWeakRef(o);
        }

        public static T TryWeakDeref<T>(this Object o) 
            where T : class
        {
            // A WeakReferenceKey<T> is checked first, then a plain WeakReference, whose target is
            // cast to T. Any other object is cast to T directly, so a plain T passes through and
            // null stays null. A non-T object, including a WeakReferenceKey of another type,
            // throws InvalidCastException.
            return o is Core.Collections.WeakReferenceKey<T> ? 
                ((Core.Collections.WeakReferenceKey<T>)o).Target : 
                (o is WeakReference ?
                    (T)((WeakReference)o).Target :
                    (T)o);
        }

        public static string GetUserDefinedName(this SharkPLC.IDE.Definitions.CodeModel.LibraryElementReference ler)
        {
            // The resolved element's identifier wins; the stored Name is only a fallback while the
            // element is unavailable.
            if (ler.Element != null)
                return ler.Element.NameIdentifier.Value;
            return ler.Name;
        }

        public static SharkPLC.IDE.Definitions.SolutionModel.ItemReference GetProjectFor(this SharkPLC.IDE.Definitions.CodeModel.DeferredReference elementRef)
        {
            // cant guess for element not available
            if (elementRef.Element == null)
                return null;

            // find the compiled projects whose module is the library of the element
            var projects = ((IEnumerable<object>)ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["codeproj"])
                .OfType<Item>()
                .Select(project => new { cr = SharkPLC.IDE.Definitions.CompilationModel.CompilationProperties.CompilationResultProperty.Get(project), project })
                .Where(t => t.cr != null && SharkPLC.IDE.Definitions.CompilationModel.CompilationProperties.ModuleNameProperty.Get(t.project) == elementRef.Element.Library.Name)
                .ToArray();
            // No match and an ambiguous match (two or more projects building the same library)
            // both give null rather than a guess.
            if (projects.Length != 1)
                return null;

            // if there is only one project, guess that the element is used from here
            return projects[0].project.GetRef();
        }

        public static SharkPLC.IDE.Definitions.SolutionModel.ItemReference GetCodeUnitFor(this SharkPLC.IDE.Definitions.CodeModel.DeferredReference elementRef, SharkPLC.IDE.Definitions.SolutionModel.ItemReference projectRef)
        {
            // cant guess for element not available
            STLib.LibraryElement element;
            Item project;
            // The assignments inside the condition capture element and project while null-checking
            // them. Short-circuiting means projectRef.Element is only read after projectRef itself
            // is known to be non-null.
            if ((element=elementRef.Element) == null || projectRef == null || (project=projectRef.Element) == null)
                return null;

            // only works on uniquely named elements
            CasePreservingIdentifier elementUniqIdent;
            // Without a name identifier there is nothing to look up in the symbol tables below.
            if ((elementUniqIdent=element.NameIdentifier) == null)
                return null;

            // we dont care about POUs, nor about high-level objects
            var parentElementRef = element.ParentElement;
            if (parentElementRef == null)
                return null;

            // this only works when the project's module is the library of the element
            if (SharkPLC.IDE.Definitions.CompilationModel.CompilationProperties.ModuleNameProperty.Get(project) != elementRef.Element.Library.Name)
                return null;

            // find units that have unique names in their symbol tables
            var codeUnits = project.Descendants().WhereIsItem("codeunit").OfType<Item>().Where(cu =>
            {
                // Units that have no compilation unit, or whose compilation unit has no table, are
                // skipped rather than causing a failure.
                var cr = SharkPLC.IDE.Definitions.CompilationModel.CompilationProperties.CompilationUnitProperty.Get(cu);
                if (cr == null) 
                    return false;
                var table = cr.Table;
                if (table == null) 
                    return false;
                // A unit counts as a match when FindAny returns an entry for the parent element
                // together with the element's identifier.
                var ent = table.FindAny(parentElementRef, elementUniqIdent);
                return ent != null;
            }).ToArray();
            
            // if there is only one unit, guess that the element is used from here
            if (codeUnits.Length != 1)
                return null;

            // Reached only when exactly one code unit matched; as with projects, two or more
            // matches give null.
            return codeUnits[0].GetRef();
        }
    }
}
