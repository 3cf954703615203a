/*
 * Declares the properties through which library metadata is reached: a resolver that turns a
 * subpath into a stream, the metadata document, per-declaration metadata, writable and related
 * metadata, and the descriptive fields of call and parameter metadata. Each public field sets a
 * default getter under a definition key. The private fields register getters for specific item
 * types, such as Library, LibraryElement, VariableModel, views, runtime info and references. Most
 * of these getters reach the item's reference and ask it for metadata. Image is built on the
 * others: it takes the metadata's resolver, reads ImagePath, and loads the file from the "imgs"
 * subfolder.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel {

    public static class MetadataProperties {

        // The names of the metadata document's XML (read and written by MetadataDocument); no part gives
        // them, so a metadata file written by another build of the IDE would not be read back
        public const string MetadataElementsNamespaceUri = "http://dev.jalmedor.eu/shark-ide-2";
        public const string MetadataSectionElementName = "metadata";
        public const string MetadataSectionNamespaceUri = "http://dev.jalmedor.eu/shark-ide-2";
        public const string MetadataSectionNamespacePrefix = "md";

        /// <summary>
        /// For project items the value is a function that maps a subpath to an in-memory copy of a
        /// file under the item's definition stream directory, or null when the file can't be read.
        /// </summary>
        [ItemDefinition]
        [Definition("project")]
        public static readonly PropertyDefinitionBase<Func<string, Stream>> Resolver
            = PropertyDefinitions.DefineSimple<Func<string, Stream>>(
                "Library.Metadata.Resolver", null,
                x => {
                    // The returned function gets the item back only through wx.Target. Once that
                    // yields null, every later call returns null instead of touching the item.
                    var wx = DefferedExtensions.AsWeakKey((Item)x);
                    return (subpath => {
                        var dx = wx.Target;
                        if (dx == null)
                            return null;
                        var sd = ItemProperties.DefinitionStreamDirectoryProperty.Get(dx);
                        // Example: a directory of "defs" and a subpath of "imgs\a.png" give
                        // "defs\imgs\a.png". If the subpath is rooted, Path.Combine returns the
                        // subpath on its own.
                        var path = Path.Combine(sd, subpath);
                        MemoryStream ms = null;
                        // The callback checks fs for null, so ms stays null when no stream is
                        // handed in, and the caller then gets null. The whole file is copied into
                        // memory, so the result doesn't depend on the file stream once the action
                        // ends.
                        new FileInfo(path).PerformActionSafe(
                            fs => {
                                if (fs != null) {
                                    // The capacity is preset to the file length, so CopyTo fills
                                    // the buffer without regrowing it.
                                    ms = new MemoryStream((int)fs.Length);
                                    fs.CopyTo(ms);
                                    // Rewinds after the copy, since a reader of the returned
                                    // stream has to start at byte 0, not at the end.
                                    ms.Position = 0;
                                }
                            }, FileMode.Open, FileAccess.Read, FileShare.Read);
                        return ms;
                    });
                },
                PropertyFlags.Get | PropertyFlags.Notify
                );

        /// <summary>
        /// For Library items the resolver reads from Library.GetResource, not from a definition
        /// stream directory on disk.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Library))]
        static readonly PropertyDefinitionBase library_Resolver
            = PropertyDefinitions.OverrideGet(Resolver, x => ((Func<string, Stream>)(path => {
                if (x == null)
                    return null;
                return ((Library)x).GetResource(path);
            })));

        /// <summary>
        /// For project items the metadata is a new MetadataDocument built over that item.
        /// </summary>
        [ItemDefinition]
        [Definition("project")]
        public static readonly PropertyDefinitionBase<MetadataDocument> Metadata
            = PropertyDefinitions.DefineSimple(
                "Library.Metadata.Metadata", (MetadataDocument)null,
                x => new MetadataDocument((Item)x),
                PropertyFlags.Get | PropertyFlags.Notify
                );

        /// <summary>
        /// For Library items the document is the one the library already holds in its Metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Library))]
        static readonly PropertyDefinitionBase library_Metadata
            = PropertyDefinitions.OverrideGet(Metadata, x => ((Library)x).Metadata);


        /// <summary>
        /// For code units, the declaration reference is wrapped by MetadataReference.Create, and
        /// the metadata is that wrapper's Element.
        /// </summary>
        [ItemDefinition]
        [Definition("codeunit")]
        public static readonly PropertyDefinitionBase<Metadata> MetadataDecl
            = PropertyDefinitions.DefineGet(
                "Library.Metadata.CodeUnit.Metadata",
                x => MetadataReference.Create(x.Get(CodeUnitProperties.DeclarationReference)).Element
                );

        /// <summary>
        /// Library elements go through their reference's GetMetadata instead of a code unit
        /// declaration.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(LibraryElement))]
        static readonly PropertyDefinitionBase<Metadata> library_ElementMetadataDecl
            = PropertyDefinitions.OverrideGet(
                MetadataDecl, x => ((LibraryElement)x).GetRef().GetMetadata()
                );

        /// <summary>
        /// Writable metadata is null for any item unless one of the type-specific getters below
        /// applies.
        /// </summary>
        [ItemDefinition]
        [Definition]
        public static readonly PropertyDefinitionBase<Metadata> MetadataWritable
            = PropertyDefinitions.DefineGet(
                "Library.Metadata.MetadataWritable",
                x => (Metadata)null
                );

        /// <summary>
        /// Module-scoped references ask LibraryManager.Current to get, or create, the metadata for
        /// them.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(IModuleScopedReference))]
        static readonly PropertyDefinitionBase<Metadata> m_ModscpMetadataWritable
            = PropertyDefinitions.OverrideGet(
                MetadataWritable, x => LibraryManager.Current.TryGetCreateMetadataFor((IModuleScopedReference)x)
                );

        /// <summary>
        /// A deferred reference is first turned into its module-scoped reference and asks that for
        /// writable metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(DeferredReference))]
        static readonly PropertyDefinitionBase<Metadata> m_DefrefMetadataWritable
            = PropertyDefinitions.OverrideGet(
                MetadataWritable, x => ((DeferredReference)x).GetModuleScopedRef().GetMetadataWritable()
                );

        [ItemDefinition]
        [Definition(typeof(LibraryElement))]
        static readonly PropertyDefinitionBase<Metadata> m_ElementMetadataWritable
            = PropertyDefinitions.OverrideGet(
                MetadataWritable, x => ((LibraryElement)x).GetMetadataWritable()
                );

        /// <summary>
        /// Variable models, and views over them in the next getter via WrappedItem, ask their
        /// reference for writable metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableModel))]
        static readonly PropertyDefinitionBase<Metadata> m_VarmodMetadataWritable
            = PropertyDefinitions.OverrideGet(
                MetadataWritable, x => ((VariableModel)x).GetRef().GetMetadataWritable()
                );

        [ItemDefinition]
        [Definition(typeof(IVariableView))]
        static readonly PropertyDefinitionBase<Metadata> m_VarviewMetadataWritable
            = PropertyDefinitions.OverrideGet(
                MetadataWritable, x => ((IVariableView)x).WrappedItem.GetRef().GetMetadataWritable()
                );

        /// <summary>
        /// Runtime info has to be resolved to its variable model first. When that fails the result
        /// is null, so no writable metadata is offered.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableRuntimeInfo))]
        static readonly PropertyDefinitionBase<Metadata> m_ValmodMetadataWritable
            = PropertyDefinitions.OverrideGet(
                MetadataWritable, x => {
                    var vxm = ((VariableRuntimeInfo)x).ResolveVariableModel();
                    if (vxm == null)
                        return null;
                    return vxm.GetRef().GetMetadataWritable();
                });

        /// <summary>
        /// One shared empty array, so the default getter allocates nothing on each call.
        /// </summary>
        static readonly Metadata[] m_EmptyRelatedMetadata = new Metadata[0];

        /// <summary>
        /// Related metadata is empty for any item with no more specific getter.
        /// </summary>
        [ItemDefinition]
        [Definition]
        public static readonly PropertyDefinitionBase<IEnumerable<Metadata>> MetadataRelated
            = PropertyDefinitions.DefineGet(
                "Library.Metadata.MetadataRelated",
                x => (IEnumerable<Metadata>)m_EmptyRelatedMetadata
                );

        [ItemDefinition]
        [Definition(typeof(LibraryElement))]
        static readonly PropertyDefinitionBase<IEnumerable<Metadata>> element_MetadataRelated
            = PropertyDefinitions.OverrideGet(
                MetadataRelated, x => ((LibraryElement)x).GetRef().GetMetadataRelated()
                );

        [ItemDefinition]
        [Definition(typeof(VariableModel))]
        static readonly PropertyDefinitionBase<IEnumerable<Metadata>> variablemodel_MetadataRelated
            = PropertyDefinitions.OverrideGet(
                MetadataRelated, x => ((VariableModel)x).GetRef().GetMetadataRelated()
                );

        [ItemDefinition]
        [Definition(typeof(IVariableView))]
        static readonly PropertyDefinitionBase<IEnumerable<Metadata>> variableview_MetadataRelated
            = PropertyDefinitions.OverrideGet(
                MetadataRelated, x => ((IVariableView)x).WrappedItem.GetRef().GetMetadataRelated()
                );

        /// <summary>
        /// Unlike the default getter, this one returns null, not the shared empty array, when the
        /// variable model can't be resolved, so readers must handle null as well as empty.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableRuntimeInfo))]
        static readonly PropertyDefinitionBase<IEnumerable<Metadata>> valuemodel_MetadataRelated
            = PropertyDefinitions.OverrideGet(
                MetadataRelated, x => {
                    var vxm = ((VariableRuntimeInfo)x).ResolveVariableModel();
                    if (vxm == null)
                        return null;
                    return vxm.GetRef().GetMetadataRelated();
                });

        [ItemDefinition]
        [Definition(typeof(IModuleScopedReference))]
        static readonly PropertyDefinitionBase<IEnumerable<Metadata>> modscp_MetadataRelated
            = PropertyDefinitions.OverrideGet(
                MetadataRelated, x => ((IModuleScopedReference)x).GetMetadataRelated()
                );

        [ItemDefinition]
        [Definition(typeof(DeferredReference))]
        static readonly PropertyDefinitionBase<IEnumerable<Metadata>> defref_MetadataRelated
            = PropertyDefinitions.OverrideGet(
                MetadataRelated, x => ((DeferredReference)x).GetModuleScopedRef().GetMetadataRelated()
                );

        /// <summary>
        /// The descriptive call fields from here on have no computed value. They keep whatever is
        /// set on the metadata, or their default.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<string> HelpPath
            = PropertyDefinitions.DefineSimple<string>(
                "Library.Metadata.Call.HelpPath", null, null
                );

        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<string> HelpText
            = PropertyDefinitions.DefineSimple<string>(
                "Library.Metadata.Call.HelpText", null, null
                );

        /// <summary>
        /// The image is computed from the metadata's resolver and ImagePath, and any failure along
        /// the way yields null.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<BitmapSource> Image
            = PropertyDefinitions.DefineSimple<BitmapSource>(
                "Library.Metadata.Call.Image", null,
                m => {
                    // Without a resolver there is nowhere to load from, so there is no image.
                    var sr = ((Metadata)m).GetMetadataResolver();
                    if (sr == null)
                        return null;
                    var r = ImagePath.Get(m);
                    // A null or empty ImagePath means no image is set.
                    if (string.IsNullOrEmpty(r))
                        return null;
                    // Example: an ImagePath of "pump.png" becomes "imgs\pump.png" before it is
                    // handed to the resolver.
                    r = Path.Combine("imgs", r);
                    var s = sr(r);
                    if (s == null)
                        return null;
                    try {
                        var bi = new BitmapImage();
                        using (s) {
                            // The first decode reads only the pixel width. Images wider than 800
                            // pixels are decoded at 800 wide; for example, 1600 wide becomes 800,
                            // and WPF scales the height in proportion when only the width is set.
                            var bf = BitmapFrame.Create(s);
                            if (bf.PixelWidth > 800)
                                bi.DecodePixelWidth = 800;
                            // BitmapFrame.Create has already read from the stream, so it is
                            // rewound before BitmapImage reads it again.
                            s.Position = 0;
                            bi.BeginInit();
                            bi.CreateOptions = BitmapCreateOptions.None;
                            // OnLoad makes EndInit read all pixels at once, which the using block
                            // needs because it disposes the stream right after.
                            bi.CacheOption = BitmapCacheOption.OnLoad;
                            bi.StreamSource = s;
                            bi.EndInit();
                        }
                        // Drops the reference to the stream, which is already disposed.
                        bi.StreamSource = null;
                        return RALROVO.Controls.Wpf.BitmapHelpers.Bgra32BitmapSourceToOpacityAlpha(bi);
                    } catch (Exception) {
                        return null;
                    }
                },
                PropertyFlags.Notify
                );

        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<string> ImagePath
            = PropertyDefinitions.DefineSimple<string>(
                "Library.Metadata.Call.ImagePath", null, null
                );

        /// <summary>
        /// Parameters are shown unless their metadata sets this flag.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<bool> HideByDefault
            = PropertyDefinitions.DefineSimple(
                "Library.Metadata.Parameter.HideByDefault", false, null
                );

        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<string> Abbreviation
            = PropertyDefinitions.DefineSimple<string>(
                "Library.Metadata.Call.Abbreviation", null, null
                );

        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<string> CategoryPath
            = PropertyDefinitions.DefineSimple<string>(
                "Library.Metadata.Call.CategoryPath", null, null
                );

        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<string> DisplayName
            = PropertyDefinitions.DefineSimple<string>(
                "Library.Metadata.Call.DisplayName", null, null
                );

        /// <summary>
        /// Calls stay out of the explorer unless their metadata sets this flag.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<bool> ShowInExplorer
            = PropertyDefinitions.DefineSimple(
                "Library.Metadata.Call.ShowInExplorer", false, null
                );

        /// <summary>
        /// Calls with no status in their metadata count as Development.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<LibraryElementStatus> Status
            = PropertyDefinitions.DefineSimple(
                "Library.Metadata.Call.Status", LibraryElementStatus.Development, null
                );

        [ItemDefinition]
        [Definition("library.metadata.call")]
        public static readonly PropertyDefinitionBase<string> StatusInfo
            = PropertyDefinitions.DefineSimple<string>(
                "Library.Metadata.Call.StatusInfo", null, null
                );

        /// <summary>
        /// Unit is not a new definition. It reuses BaseProperties.UnitProperty and registers it for
        /// vmodel, call, common and parameter metadata alike.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.call")]
        [Definition("library.metadata.common")]
        [Definition("library.metadata.parameter")]
        public static readonly PropertyDefinitionBase<string> Unit
            = BaseProperties.UnitProperty;

    }

}
