using System;
using System.Linq;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.ApplicationModel.Definitions
{
    /// <summary>
    /// Contains <see cref="IPropertyDefinition"/> fields that are required by the infrastructure.
    /// </summary>
    public static class BaseProperties
    {
        #region Flags
        /// <summary>
        /// If true, the instance cannot be changed (locked for editing, but should still "feel" normal).
        /// The property is set once by the <see cref="IDocumentFactory"/> before the instance is leaked
        /// and shall not change after that.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<bool> IsReadonlyProperty =
            new SimplePropertyDefinition<bool>("IsReadonly", false, null, false, false, PropertyFlags.SettableOnce | PropertyFlags.CategoryInternal);

        /// <summary>
        /// If true, the instance could be a part of document tree, but it's not.
        /// Docking anchors and menu groups (parents of menu items) use this instance.
        /// Internal items are invisible in UI unless special events are used.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<bool> IsInternalProperty =
            new SimplePropertyDefinition<bool>("IsInternal", false, null, false, false, PropertyFlags.SettableOnce | PropertyFlags.CategoryInternal);

        /// <summary>
        /// If true, the (document) instance cannot be removed from the structure. Harmless menu items, for example.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<bool> NotRemovableProperty =
            new SimplePropertyDefinition<bool>("NotRemovable", false, null, true, false, PropertyFlags.Normal);

        /// <summary>
        /// If true, the (document) instance can be pasted.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<bool> SupportsPasteProperty =
            new SimplePropertyDefinition<bool>("SupportsPaste", true, null, true, false, PropertyFlags.Normal);

        /// <summary>
        /// If true, the (document) instance can be copied.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<bool> SupportsCopyProperty =
            new SimplePropertyDefinition<bool>("SupportsCopy", true, null, true, false, PropertyFlags.Normal);

        /// <summary>
        /// If true, the (document) instance can be edited.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<bool> SupportsEditProperty =
            new SimplePropertyDefinition<bool>("SupportsEdit", false, null, true, false, PropertyFlags.Normal);

        /// <summary>
        /// Reference to the context that holds the document type definition and related resources.
        /// </summary>
        [ItemDefinition]
        public readonly static PropertyDefinitionBase<WeakReference> DocumentContextValue =
            new SimplePropertyDefinition<WeakReference>("DocumentContextValue", new WeakReference(null), null, false, false,
                PropertyFlags.SettableOnce | PropertyFlags.CategoryInternal);

        /// <summary>
        /// Reference to the context that holds the document type definition and related resources.
        /// </summary>
        [ItemDefinition]
        public readonly static PropertyDefinitionBase<IDocumentContext> DocumentContext =
            new GetSetPropertyDefinition<IDocumentContext, object>(
                "DocumentContext", 
                x => DocumentContextValue.Get(x).TryWeakDeref<IDocumentContext>(), 
                (x, value) => DocumentContextValue.Set(x, value.AsWeakRef()),
                PropertyFlags.CategoryInternal);
        #endregion

        /// <summary>
        /// <see langword="get" />: Returns the document instance so that it can be referenced by inner expressions.
        /// Defined as a get-only property whose value is the referenced object itself.
        /// </summary>
        [ItemDefinition]
        [Definition]
        public readonly static GetPropertyDefinition<object> SelfProperty =
            new GetPropertyDefinition<object>("Self", x => x, PropertyFlags.Normal);

        /// <summary>
        /// Gets or sets the name of the document item. Some document types may have a non-unique name or it may even be null.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<string> NameProperty =
            new SimplePropertyDefinition<string>("Name", null);

        /// <summary>
        /// Gets or sets the unit of the document item. Some document types may have a non-unique name or it may even be null.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<string> UnitProperty =
            new SimplePropertyDefinition<string>("Unit", null);

        /// <summary>
        /// Every (root) document holds this property (documents attached using the DocumentProperty do not have this set) -
        /// each herds a GUID.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<Guid> IdProperty =
            PropertyDefinitions.DefineSimple("Id", default(Guid), 
                item => Guid.NewGuid(), PropertyFlags.NormalNotCopyable);

        /// <summary>
        /// True if the document item shall be enabled, otherwise false.
        /// </summary>
        [ItemDefinition]
        public readonly static AggregablePropertyDefinition<bool> EnabledProperty =
            PropertyDefinitions.DefineAggregable("Enabled", defaultValue: true);

        /// <summary>
        /// Returns the relative path of definition stream. The path denotes a physical file in a physical directory.
        /// Even though InfoPath says "by default the file name portion of the path is: Relative path in its package
        /// in which the URI refers to a stream without file extension [...]",
        /// this is not the case since this information cannot be expected as already present after refer operation.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<string> DefinitionStreamPathProperty =
            PropertyDefinitions.DefineSimple<string>("DefinitionStreamPath", null, null, PropertyFlags.CategoryInternal);

        /// <summary>
        /// Returns the root directory of the definition stream.
        /// </summary>
        [ItemDefinition]
        public readonly static GetPropertyDefinition<string> DefinitionStreamDirectoryProperty =
            PropertyDefinitions.DefineGet("DefinitionStreamDirectory",
                x => DefinitionStreamPathProperty.Get(x) == null ? null : System.IO.Directory.GetParent(DefinitionStreamPathProperty.Get(x)).FullName);

        /// <summary>
        /// Returns the path of the document stream.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<string> DocumentStreamPathProperty =
            PropertyDefinitions.DefineSimple<string>("DocumentStreamPath");

        /// <summary>
        /// Stores the time stamp of the document's persistence.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<DateTime> PersistenceStampProperty =
            PropertyDefinitions.DefineSimple<DateTime>("PersistenceStamp");

        /// <summary>
        /// Stores the last time the document have been updated. Each document shall set this
        /// property immediately after the document have been changed via FinishEdit.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<DateTime> StateStampProperty =
            PropertyDefinitions.DefineSimple<DateTime>("StateStamp");

        /// <summary>
        /// Returns a document with a subtree being the actual repository. If it is present, that
        /// document is executed and its results are used as return value. This property is used
        /// for multi-stream, multi-document assemblies.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<Lazy<IDocument>> DocumentLazyProperty =
            new SimplePropertyDefinition<Lazy<IDocument>>("DocumentLazy", null, null, true, false, PropertyFlags.Normal);

        /// <summary>
        /// Returns the value of DocumentLazy, or null if it is not set.
        /// </summary>
        [ItemDefinition]
        public readonly static PropertyDefinitionBase<IDocument> DocumentProperty =
            new GetPropertyDefinition<IDocument>("Document", x => 
                DocumentLazyProperty.Get(x) != null ? DocumentLazyProperty.Get(x).Value : null);

        #region Diagnostics
        /// <summary>
        /// Stores the exception that was caught when load method was invoked.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(object))]
        public readonly static SimplePropertyDefinition<Exception> LoadExceptionProperty =
            PropertyDefinitions.DefineSimple<Exception>("Exception", null, null, PropertyFlags.CategoryInternal);

        /// <summary>
        /// Defines a document note that could be provided by any document structure element.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(object))]
        public readonly static SimplePropertyDefinition<string> NoteProperty =
            PropertyDefinitions.DefineSimple<string>("Note");
        #endregion
        #region Configurations

        /// <summary>
        /// Add this property to each <see cref="IDocumentNode"/> that is considered a configuration root. This parameter shall be true for all configuration roots,
        /// false for anything else. Configuration roots are first order nodes (which must have a name) under Configurations document.
        /// </summary>
        [ItemDefinition]
        public readonly static PropertyDefinitionBase<bool> IsActiveConfigurationProperty =
            PropertyDefinitions.DefineSimple<bool>("IsActiveConfiguration");

        /// <summary>
        /// Add this property to the root configuration node that is active.
        /// </summary>
        [ItemDefinition]
        public readonly static PropertyDefinitionBase<bool> IsActiveConfigurationRootProperty =
            PropertyDefinitions.DefineSimple<bool>("IsActiveConfigurationRoot");

        /// <summary>
        /// (internal use only) Backing store for configuration node root properties.
        /// </summary>
        [ItemDefinition]
        public readonly static SimplePropertyDefinition<PropertyDictionary> ConfigurationBackstore =
            new SimplePropertyDefinition<PropertyDictionary>("configbackstore", null, 
                x => new PropertyDictionary(NameProperty.Get(x)),
                true, false, PropertyFlags.Normal);
        #endregion
    }
}
