/*
 * Extension methods that turn references to library and code elements into their Metadata objects,
 * read and write typed properties on that metadata, and collect related metadata. Read paths use
 * MetadataReference.TryGetExisting and give null or default(T) when nothing exists. Write paths go
 * through LibraryManager.Current.TryGetCreateMetadataFor instead. Deferred references are first
 * narrowed to IModuleScopedReference by GetModuleScopedRef. Code-unit items reach their metadata
 * through the CodeUnitProperties.DeclarationReference property.
 */
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.Core.Extensions
{
    public static class MetadataExtensions
    {
        /// <summary>
        /// A reference that already implements IModuleScopedReference is returned as is, and an
        /// ExternalElementReference is unwrapped to its inner Reference; any other type, or null
        /// (where `is` fails), gives null.
        /// </summary>
        public static IModuleScopedReference GetModuleScopedRef(this DeferredReference reference)
        {
            if (reference is IModuleScopedReference)
                return (IModuleScopedReference)reference;
            if (reference is ExternalElementReference)
                return ((ExternalElementReference)reference).Reference;

            return null;
        }

        /// <summary>
        /// This is the read-only lookup: it only finds metadata that already exists and never asks
        /// the library manager to create any, so callers must handle null.
        /// </summary>
        public static Metadata GetMetadata(this IModuleScopedReference reference)
        {
            if (reference == null)
                return null;

            MetadataReference result;
            if (MetadataReference.TryGetExisting(reference, out result))
                return result.Element;

            return null;
        }

        /// <summary>
        /// Unlike GetMetadata, this goes through the library manager's TryGetCreateMetadataFor,
        /// passing metadataKey through unchanged (null by default); the setters below use this
        /// path.
        /// </summary>
        public static Metadata GetMetadataWritable(this IModuleScopedReference reference, string metadataKey = null)
        {
            if (reference == null)
                return null;
            return LibraryManager.Current.TryGetCreateMetadataFor(reference, metadataKey);
        }

        /// <summary>
        /// Same writable path as the overload above, always with a null key and with no null check
        /// on the element.
        /// </summary>
        public static Metadata GetMetadataWritable(this LibraryElement reference)
        {
            return LibraryManager.Current.TryGetCreateMetadataFor(reference.GetRef(), null);
        }

        public static MetadataReference GetMetadataRef(this IModuleScopedReference reference)
        {
            if (reference == null)
                return null;
            return MetadataReference.Create(reference);
        }

        /// <summary>
        /// Lazy iterator, so nothing runs until enumeration. Results are not filtered, so null
        /// entries can appear. For a resolved VariableModel whose variable and type both have
        /// existing references, it yields three entries: its own metadata, the Variable's and the
        /// Type's.
        /// </summary>
        public static IEnumerable<Metadata> GetMetadataRelated(this IModuleScopedReference reference)
        {
            if (reference == null)
            {
                yield break;
            }
            // The reference's own metadata is yielded first even when it is null or the reference
            // is unresolved.
            yield return GetMetadata(reference);
            if (reference.IsResolved)
            {
                object elem = reference.Element;
                if (elem is VariableModel)
                {
                    VariableModel vm = (VariableModel)elem;
                    LibraryElementReference ref0, typeRef;
                    // Variable may be null, so it is checked before use; Type is used without such
                    // a check.
                    if (vm.Variable != null && vm.Variable.TryGetExistingRef(out ref0))
                    {
                        yield return GetMetadata(ref0);
                    }
                    if (vm.Type.TryGetExistingRef(out typeRef))
                    {
                        yield return GetMetadata(typeRef);
                    }
                }
                else
                {
                    LibraryElementReference ref1;
                    // A plain Variable contributes only its Type's metadata, reached by casting
                    // Type to LibraryElement.
                    if (elem is Variable && ((LibraryElement)((Variable)elem).Type).TryGetExistingRef(out ref1))
                    {
                        yield return GetMetadata(ref1);
                    }
                }
            }
        }

        public static object GetMetadataSource(this MetadataReference metadataref)
        {
            // A reference whose Element is null gives null without calling the library manager.
            var element = metadataref.Element;
            if (element == null)
                return null;

            return LibraryManager.Current.TryGetMetadataSource(element);
        }

        public static object GetMetadataSource(this Metadata metadata)
        {
            if (metadata == null)
                return null;
            return LibraryManager.Current.TryGetMetadataSource(metadata);
        }

        /// <summary>
        /// The Resolver property is read from the metadata's source, not from the metadata itself.
        /// A null metadata also gives null here, because the extension call on null returns null.
        /// </summary>
        public static Func<string, System.IO.Stream> GetMetadataResolver(this Metadata metadata)
        {
            if (metadata.GetMetadataSource() == null) return null;
            return ItemPropertyExtensions.Get(metadata.GetMetadataSource(), RALROVO.SharkPLC.IDE.Definitions.LibraryModel.MetadataProperties.Resolver);
        }

        public static Tuple<Metadata, List<Metadata>> GetAllCodeUnitMetadata(this RALROVO.ApplicationModel.Infrastructure.Document.Item codeUnit)
        {
            // The code unit's DeclarationReference is narrowed with GetModuleScopedRef before
            // delegating to the overload below.
            return GetAllCodeUnitMetadata(ItemPropertyExtensions.Get(codeUnit, CodeUnitProperties.DeclarationReference).GetModuleScopedRef());
        }

        /// <summary>
        /// Item1 is the code unit's own metadata and may be null. Item2 lists the existing metadata
        /// of the element's direct Children, skipping children without metadata, so the list may be
        /// shorter than Children or empty.
        /// </summary>
        public static Tuple<Metadata, List<Metadata>> GetAllCodeUnitMetadata(this IModuleScopedReference codeUnitReference)
        {
            Metadata pouMetadata = GetMetadata(codeUnitReference);
            List<Metadata> declMetadata = new List<Metadata>();

            if (codeUnitReference.Element != null)
            {
                // The element is cast to LibraryElement to reach its Children.
                IReadOnlyList<LibraryElement> decl = ((LibraryElement)codeUnitReference.Element).Children;
                if (decl != null)
                {
                    foreach (var element in decl)
                    {
                        Metadata mtdata = GetMetadata(element.GetRef());
                        if (mtdata != null) declMetadata.Add(mtdata);
                    }
                }
            }


            return new Tuple<Metadata, List<Metadata>>(pouMetadata, declMetadata);
        }

        /// <summary>
        /// The read-only lookup is used, so reading never creates metadata; missing metadata yields
        /// default(T).
        /// </summary>
        public static T MetadataPropertyValueGetter<T>(this VariableModel variableModel, PropertyDefinitionBase<T> metadataProprety)
        {
            var deferredRef = variableModel.GetRef();
            Metadata mtdata = deferredRef.GetMetadata();
            if (mtdata == null) return default(T);

            return ItemPropertyExtensions.Get(mtdata, metadataProprety);
        }

        public static void MetadataPropertyValueSetter<T>(this VariableModel variableModel, PropertyDefinitionBase<T> metadataProprety, T value)
        {
            var deferredRef = variableModel.GetRef();
            // The writable path is used so the property can be stored even when no metadata
            // existed before.
            Metadata mtdata = deferredRef.GetMetadataWritable();
            ItemPropertyExtensions.Set(mtdata, metadataProprety, value);

        }

        public static T MetadataPropertyValueGetter<T>(this LibraryElement libraryElement, PropertyDefinitionBase<T> metadataProperty)
        {
            var deferredRef = libraryElement.GetRef();
            Metadata mtdata = deferredRef.GetMetadata();
            if (mtdata == null) return default(T);

            return ItemPropertyExtensions.Get(mtdata, metadataProperty);
        }

        public static void MetadataPropertyValueSetter<T>(this LibraryElement libraryElement, PropertyDefinitionBase<T> metadataProprety, T value)
        {
            var deferredRef = libraryElement.GetRef();
            Metadata mtdata = deferredRef.GetMetadataWritable();
            ItemPropertyExtensions.Set(mtdata, metadataProprety, value);

        }


        public static T MetadataPropertyValueGetter<T>(this RALROVO.ApplicationModel.Infrastructure.Document.Item item, PropertyDefinitionBase<T> metadataProprety)
        {
            // Only items whose TypeId is exactly "codeunit" are accepted; anything else throws
            // ArgumentException.
            if (item.TypeId != "codeunit")
            {
                throw new ArgumentException("Item TypeId has to be SolutionItemKeys.CodeUnit");
            }

            LibraryElement declElement = RALROVO.SharkPLC.IDE.Definitions.ProjectModel.CodeUnitProperties.DeclarationReference.Get(item).Element;
            // A declaration reference without an element, or an element without metadata, yields
            // default(T) rather than an error.
            if (declElement == null)
                return default(T);

            Metadata mtdata = declElement.GetRef().GetMetadata();
            if (mtdata == null) return default(T);
            return metadataProprety.Get(mtdata);
        }

        public static void MetadataPropertyValueSetter<T>(this RALROVO.ApplicationModel.Infrastructure.Document.Item item, PropertyDefinitionBase<T> metadataProprety, T value)
        {
            if (item.TypeId != "codeunit")
            {
                throw new ArgumentException("Item TypeId has to be SolutionItemKeys.CodeUnit");
            }

            // The element is reached with no null check and goes through the writable path, so
            // metadata can be created for it before Set.
            Metadata mtdata = RALROVO.SharkPLC.IDE.Definitions.ProjectModel.CodeUnitProperties.DeclarationReference.Get(item).Element.GetRef().GetMetadataWritable();
            metadataProprety.Set(mtdata, value);
        }
    }
}
