using System;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    [Flags]
    public enum PropertyFlags : ulong
    {
        Empty = 0,

        // atomic attributes

        Readonly = 1 << 4,
        ReadOnly = Readonly,
        SettableOnce = 1 << 5,
        Copyable = 1 << 6,
        Overridable = 1 << 7,
        Serializable = 1 << 8,

        // group attributes
        CategoryInternal = 1 << 1,
        /// <summary>
        /// Categories use bits 0 to 2, and atomic attributes use bits 4 to 8. Bit 3 is unused.
        /// </summary>
        CategoryNormal = 1 << 0,
        /// <summary>
        /// A property kept on the object at run time only (neither copied nor serialized); written
        /// from its callers (the shell's layout bindings, 147, 315).
        /// </summary>
        CategoryLocal = 1 << 2,

        // compound attributes
        Internal = CategoryInternal,
        Local = CategoryLocal,
        InternalCopyable = Internal | Copyable,
        /// <summary>
        /// Normal is 1 | 64 | 256, which is 321.
        /// </summary>
        Normal = CategoryNormal | Copyable | Serializable,
        NormalNotCopyable = CategoryNormal | Serializable,
        NormalOverridable = CategoryNormal | Copyable | Overridable | Serializable,

        // other names the modules (375, 419, 424) use for the same bits: "persistent" is what
        // Item.IsPersistentFlag calls the Serializable bit
        IsReadOnly = Readonly,
        IsInternal = Internal,
        IsSerializable = Serializable,
        Serialize = Serializable,
        IsPersistent = Serializable,
        Persistent = Serializable,
        Persistable = Serializable,
        PersistentProperty = Serializable,
        // The web editor's (393) device properties: saved (the persistency bits), the item's own category
        PersistencyMask = Serializable,
        OwnerScope = CategoryNormal,
        // the flags every Define* takes when none are given
        Default = Normal,

        // more names 419 uses for 352's bits: saved (written to the file, the settings or on save),
        // copied (cloned, pasted), the item's own category, overridable in the category, hidden
        // (the internal category), kept at run time only (the local category); an ordinary
        // property shown in the grid is a normal one (the settings service selects its saved user
        // settings with HasFlag(SavedProperty | UserSettings) among properties defined as Default)
        SavedProperty = Serializable,
        UserSettings = Serializable,
        PersistentValue = Serializable,
        SaveSerialization = Serializable,
        SaveProject = Serializable,
        SaveGraphLibrary = Serializable,
        SerializeUnconditional = Serializable,
        DuringSave = Serializable,
        ClonedProperty = Copyable,
        DuringPaste = Copyable,
        ItemProperty = CategoryNormal,
        CatProtectedOverride = Overridable,
        Browsable = Normal,
        Hidden = CategoryInternal,
        NonBrowsable = CategoryInternal,
        Transient = CategoryLocal,
        IsTransient = CategoryLocal,
        TemporaryObject = CategoryLocal,
        NoSerialization = CategoryLocal,
        DoNotSerialize = CategoryLocal,

        // 419's metadata properties (MetadataProperties: the item's metadata, neither edited nor
        // notified) are defined as 352's MetadataBaseProperties define theirs: internal; the shell's
        // layout bindings, held at run time only, are "Shared" in 221 and Local in 301
        NoEditorNoEvents = CategoryInternal,
        Shared = CategoryLocal,

        // property flags 419 gives its properties that no 352 bit means (none of its parts reads one yet)
        TransactedAccessMask = 1UL << 9,           // the compilation model's properties (modules, libraries, results) accessed in the compile's transaction
        ChangeMarkerMask = 1UL << 10,              // the compilation properties (persistent variable id maps) whose change marks the compilation changed
        AffectsDocumentState = 1UL << 11,          // the GSM/SMTP alarm-channel settings whose change changes the document's state
        NotifyOnSourcePath = 1UL << 12,            // the same alarm-channel settings: their change is notified along the source path
        Undoable = 1UL << 13,                      // the data points' settings (transform parameters…) whose edits are undone
        Locked = 1UL << 14,                        // the data points' transform parameters, locked
        Aggregable = 1UL << 15,                    // the device and terminal-definition properties whose values are aggregated
        NotificationChange = 1UL << 16,            // the device prototype's ids (saved and pasted) whose change is notified
        Searchable = 1UL << 17,                    // the connection properties searched
        Mandatory = 1UL << 18,                     // the connection properties that must have a value
        MetadataBased = 1UL << 19,                 // the terminal-definition properties taken from the metadata
        ExportWithInstance = 1UL << 20,            // the data source's properties exported with the instance
        Value = 1UL << 21,                         // the data source's properties that are values
        Style = 1UL << 22,                         // the data source's properties that are style
        CategoryConfiguration = 1UL << 23,         // the variable saving settings: the configuration category
        SweepModified = 1UL << 24,                 // the variable saving settings swept when modified
        SweepLoaded = 1UL << 25,                   // the variable saving settings swept when loaded
        SweepSaved = 1UL << 26,                    // the variable saving settings swept when saved
        ValueType = 1UL << 27,                     // the GSM commands editor's grid properties: a value-type value
        DirectEditor = 1UL << 28,                  // the GSM commands editor's grid properties: edited in place
        DisplayShortValue = 1UL << 29,             // the GSM commands editor's grid properties: shown as the short value
        ComandHandlersAreTransparent = 1UL << 30,  // the copy/paste tags and contents: the command handlers pass over them
        AffectsMetadata = 1UL << 31,               // the copy/paste tags and contents: their change affects the metadata
        AffectsDocumentSerialization = 1UL << 32,  // the copy/paste tags and contents: their change affects the document's serialization
        SemiTransient = 1UL << 33,                 // the clipboard content and the tree's expansion state: kept in memory only (with NoSerialization)
        Obsolete = 1UL << 34,                      // the controller settings no longer used (retain configuration, NVRAM backup)
        HiddenByDefault = 1UL << 35,               // the group settings hidden by default
        Get = 1UL << 36,                           // the library's metadata and resolver: got from their initializer
        Notify = 1UL << 37,                        // the library's metadata, resolver and image: their change is notified
        ExportAttribute = 1UL << 38,               // the OEM deploy properties exported as an attribute
        ExportUnconditional = 1UL << 39,           // the OEM deploy properties exported unconditionally
        UseDefaultValueWhenResetting = 1UL << 40,  // the controller's alarm channels: reset to the default value
        PersistentAssignedAggregation = 1UL << 41, // the controller's alarm channels: the assigned aggregation is persistent
        AutoCreateOnContainerDefinition = 1UL << 42, // the controller's alarm channels: created with the container's definition
        NoClone = 1UL << 43,                       // the alarm channel's owner: left out of clones
        InaccessibleFromScript = 1UL << 44,        // the alarm channel's owner: out of script access

        // (282): the flags the TPG editor gives the single values it edits in its grid
        // (SimplePropertyGrid.GenerateSingle's property flags; nothing reads them yet)
        Editable = 1UL << 45,                      // the schedule's state and minute cells: edited in place
        Visible = 1UL << 46,                       // the same cells: shown
        Inline = 1UL << 47,                        // the same cells: shown inline in the editor
        DefaultView = 1UL << 48,                   // the TPG editor's state descriptions and default value: the default view

        // (424): the names the hardware definitions give their properties. Those naming a 352 bit
        // join it: saved but not shown in the grid (the internal category, saved), "persisent" (sic),
        // project-persistent, permanent and JSON-saved properties are saved ones, attribute-ignored and
        // non-serializable ones local, browsable/editable/read-write/simple ones ordinary, a change that
        // modifies the document changes its state, one that needs a rebuild marks the compilation changed,
        // auto-event ones are notified, exportable ones exported with the instance, properties with an
        // editor of their own and no designer are of the internal category, the deploy pair of item and
        // address the compiler takes is local (it can't be saved); the others name bits no code reads
        SerializeNotBrowsable = CategoryInternal | Serializable,
        AttrPersisent = Serializable,
        ProjectPersistent = Serializable,
        Permanent = Serializable,
        CanSaveToJson = Serializable,
        EditorSaveIfNotDefault = Serializable,
        AttrIgnored = CategoryLocal,
        NonSerializable = CategoryLocal,
        AllForCompilerFlags = CategoryLocal,
        IsBrowsable = Normal,
        EditableFlags = Normal,
        ReadWrite = Normal,
        Simple = Normal,
        IsEditable = Editable,
        ModifyDocument = AffectsDocumentState,
        NeedsRebuild = ChangeMarkerMask,
        AutoEvent = Notify,
        Exportable = ExportWithInstance,
        InternalEditor = CategoryInternal,
        NoDesigner = CategoryInternal,
        CustomSortIndex = 1UL << 49,               // the generic parser's settings: sorted by an index of their own
        CustomCategory = 1UL << 50,                // the same settings: in a category of their own
        PublicAccess = 1UL << 51,                  // the controller's and device's settings open to public access
        ControllerIndependent = 1UL << 52,         // the same settings: independent of the controller
        StoreDefault = 1UL << 53,                  // the address view's settings: saved also when default
        DesignerState = 1UL << 54,                 // the same settings: the designer's state
        Prototyped = 1UL << 55,                    // the TCP link's settings: taken from the device prototype
        RefreshOnItemPropertyChange = 1UL << 56,   // read-only views refreshed when the item's properties change
        ProjectLocalMutable = 1UL << 57,           // the project-local settings changed in the project
        NoUndo = 1UL << 58,                        // read-only values whose change is not undone
        SortedListItem = 1UL << 59,                // the communication target's list: sorted
        Meaningful = 1UL << 60,                    // the assigned properties' required values
        HasStandardValuesExclusive = 1UL << 61,    // the communication target's list: only its standard values
        UpstreamFromView = 1UL << 62,              // the processor template group's parameters: taken from the view
        IsReferenced = 1UL << 63,                  // the Modbus server's element address: referenced
        // (340): the build engine's settings (build warnings: an ordinary setting, saved
        // with the user settings); its other names (NoUidChange, WideColumn…) have no bit left and nothing reads them
        Available = CategoryNormal,
        Changeable = Serializable,
        // (369): the FBD editor's names. Graphical data kept with the document, saved-always ones and the
        // copy/paste tags (copied as a reference) are saved and copied bits; the generator's results, values never
        // read back from the document and the editor's recent lists are kept in memory only (the internal category:
        // neither saved nor copied); the others name no bit that any code reads: declared empty, granting nothing
        GraphicalServerSideData = Serializable,
        SaveAlways = Serializable,
        ExplicitlyCopiedAsReference = Copyable,
        NotSaved = CategoryInternal,
        CanNotBeReadFromDocument = CategoryInternal,
        Loading = CategoryInternal,
        AffectsParentArrangement = Empty,
        ApplyToLinks = Empty,
        Invalidate = Empty,
        Scalar = Empty,
        // (371): the debug engine's runtime values (channel, state, alarms, stamps, port-monitor settings)
        // are not saved: the local category; its NonRuntime, RuntimeReadOnly and Parcel name no bit that any code
        // reads (no bit is left): declared empty, granting nothing
        NotSerialized = CategoryLocal,
        NonSerialized = CategoryLocal,
        DoNotSave = CategoryLocal,
        NonRuntime = Empty,
        RuntimeReadOnly = Empty,
        Parcel = Empty,
        // (284): the terminal's settings, saved and copied with their item; its SSCP terminal's connection
        // settings (Hidden | Publish | Bound | Display) are saved (published to the file), copied with the item (bound
        // to it) and shown (282's Visible)
        IsPersistable = Serializable,
        CanBeSerialized = Serializable,
        CanBeCopied = Copyable,
        Publish = Serializable,
        Bound = Copyable,
        Display = Visible,
        // 149/150 (CAN): the CAN device's settings (Scoped | Dependency | Visible) are its own ordinary ones, saved and
        // copied; the link's exported configuration (Export | Configuration | ReadWrite) is exported with the instance in
        // the configuration category; the variables' CAN metadata (NonEditing | Serialize | Virtual) is not edited in
        // the grid (the internal category, as the metadata properties); Dependency and Virtual name no bit any code reads
        Scoped = Normal,
        Export = ExportWithInstance,
        Configuration = CategoryConfiguration,
        NonEditing = CategoryInternal,
        Dependency = Empty,
        Virtual = Empty,
        // 152 (EnOcean): its settings (NeverDefault | UsedAtRuntime | Mandatory) are ordinary ones the deploy reads
        // (saved, copied), saved also when default
        NeverDefault = Serializable | StoreDefault,
        UsedAtRuntime = Normal,
        // 154 (simple parser): its command editor's single values are required (Obligatory, as Mandatory); SuppressNull
        // names no bit any code reads
        Obligatory = Mandatory,
        SuppressNull = Empty,
        // 294 (AlvoTix Link): its settings (IdeAssignable | VariantSpecific | PersistentProperty | WriteableParameter)
        // are ordinary ones assigned in the IDE; VariantSpecific and WriteableParameter name no bit any code reads
        IdeAssignable = Normal,
        VariantSpecific = Empty,
        WriteableParameter = Empty,
        // 404 (PlatformIO): its settings (Configurable | ImageSupport; the groups' ItemSourceProperty | NotSerialized |
        // Collectable | Generable | ChannelSourceProperty) are the item's own ordinary ones (saved, copied); its metadata
        // (NonConfigurable) the internal category as the metadata properties; its assigned-properties editor's rows are
        // shown (IsVisible) and refreshed when the item's properties change (AutoRefresh); the others name no bit any
        // code reads (Configurable is 315's, below)
        ItemSourceProperty = Normal,
        NonConfigurable = CategoryInternal,
        IsVisible = Visible,
        AutoRefresh = RefreshOnItemPropertyChange,
        ImageSupport = Empty,
        Collectable = Empty,
        Generable = Empty,
        ChannelSourceProperty = Empty,
        // (255): the BACnet server point's properties: shown in the grid is the ordinary category, a
        // change needing a rebuild marks the compilation changed; StronglyIndexed and ShowInValueBrowser name no
        // bit any code reads: declared empty, granting nothing
        ShowInPropertyGrid = CategoryNormal,
        RequiresRebuild = NeedsRebuild,
        StronglyIndexed = Empty,
        ShowInValueBrowser = Empty,
        // (147): the cloud access settings of a controller and of a device's cloud access link are saved but not
        // copied with their item (the ordinary category, saved, not copied), public-read and public-write ones open to
        // public access (its required ones are mandatory, as 330's below); Validatable, LocalConfigurationDependent and
        // HardwareTargetDependent name no bit any code reads: declared empty, granting nothing
        NoCopy = NormalNotCopyable,
        NonCopyable = NormalNotCopyable,
        PublicRead = PublicAccess,
        PublicWrite = PublicAccess,
        Validatable = Empty,
        LocalConfigurationDependent = Empty,
        HardwareTargetDependent = Empty,
        // (337): the ST editor's settings are saved ones (Persistent); their Optional and Result name no
        // bit any code reads: declared empty, granting nothing
        Optional = Empty,
        Result = Empty,
        // (330): the history engine's names. The history id fixture is run-time only (Volatile, the local
        // category), the persistent history id map's change is not undone (NoUndo), the probes' settings (metadata,
        // state map, sampling rate, decimal places) are ordinary saved ones (Writeable); the metadata and state-map
        // editors' cells are edited in place (EditAllowed) and must have a value (Required, Mandatory); the others name
        // no bit that any code reads: declared empty, granting nothing
        Volatile = CategoryLocal,
        NotUndoable = NoUndo,
        Writeable = Normal,
        EditAllowed = Editable,
        Required = Mandatory,
        EteLink = Empty,
        IsObjectProxy = Empty,
        AllowMultiSelect = Empty,
        IsProperty = Empty,
        IsDataPointAdapting = Empty,
        // (256): the Hauser data points' parameters (saved, IsPersistent); IsSemanticData and
        // DeferredParsingToInflatedObject name no bit that any code reads: declared empty, granting nothing
        IsSemanticData = Empty,
        DeferredParsingToInflatedObject = Empty,
        // (370): the LCD parameters, saved in design mode, affect the document's state (as ModifyDocument);
        // SaveAsSchedule names no bit that any code reads: declared empty, granting nothing
        SaveInDesignMode = Serializable,
        AffectState = AffectsDocumentState,
        SaveAsSchedule = Empty,
        // (160): the Moxa settings (saved, IsPersistent) start from None (no flags); NoProjectToController and
        // AssociatedBuildResult name no bit that any code reads: declared empty, granting nothing
        None = Empty,
        NoProjectToController = Empty,
        AssociatedBuildResult = Empty,
        // (375): the HW tools' settings: item-scoped, XML-saved and loaded ones are ordinary saved ones (the
        // item's category, saved), import/export ones exported with the instance, public ones open to public access,
        // strictly mandatory ones mandatory; DocumentNeutral, RuntimeLoad and NotLocalizable name no bit that any code
        // reads (no bit is left): declared empty, granting nothing
        Item = CategoryNormal,
        Xml = Serializable,
        Load = Serializable,
        ImportExport = ExportWithInstance,
        Public = PublicAccess,
        StrictlyMandatory = Mandatory,
        DocumentNeutral = Empty,
        RuntimeLoad = Empty,
        NotLocalizable = Empty,
        // (155): the SMA Net device and point settings the device search fills are saved ones
        // (RuntimeManaged an ordinary property, PersistentNotCached the saved bit); StoredInImage names no bit
        // any code reads: declared empty, granting nothing
        RuntimeManaged = Normal,
        PersistentNotCached = Serializable,
        StoredInImage = Empty,
        // (368): the K-bus settings the user edits are saved and copied (EditableByUser), their change marks
        // the compilation changed (AffectRebuild, as NeedsRebuild); IgnoreBuild names no bit any code reads: empty
        EditableByUser = Copyable | Serializable,
        AffectRebuild = ChangeMarkerMask,
        IgnoreBuild = Empty,
        // the K-bus assigned-property editor's single values: edited in place (EditLive, as 282's Editable) and
        // notified when changed (RaisePropertyChanged, as AutoEvent)
        EditLive = Editable,
        RaisePropertyChanged = Notify,
        // (315): the MQTT settings' names: a configurable one is ordinary (shown, copied, saved), one stored
        // in the document saved, an externalizable one exported with the instance, a layered or inheritable one
        // aggregated (its value taken through the prototype's layers)
        Configurable = Normal,
        StoreInDocument = Serializable,
        Externalizable = ExportWithInstance,
        Layered = Aggregable,
        Inheritable = Aggregable,
        // (417): the UPLC internal bus settings: selectable ones ordinary, attribute-saved ones saved; the
        // assigned-property editor's values edited in place (as 282's Editable); StrongReference, EnumFlags,
        // IntRangeFlags, IncludeErrors and SuppressTrivialValues name no bit any code reads: declared empty
        Selectable = Normal,
        PersistableAsAttribute = Serializable,
        EditInBrowser = Editable,
        StrongReference = Empty,
        EnumFlags = Empty,
        IntRangeFlags = Empty,
        IncludeErrors = Empty,
        // (156): the SCADA data point table's names: a data point gadget's own properties are ordinary ones
        // (MountingPropertyFlags); a history profile's name, URL and user must have a value (NotNull, as Required);
        // the table template's view state (visual tree key, hierarchy) is not saved with it (TransientByDefault, as Transient);
        // UniqueItem names no bit any code reads: declared empty, granting nothing
        MountingPropertyFlags = Normal,
        TransientByDefault = Transient,
        NotNull = Mandatory,
        UniqueItem = Empty,
        SuppressTrivialValues = Empty,
        // (151): the FenteVo settings. The server's protocol and device settings, held by any item type and
        // target (TypeConstrainedAny, TargetConstrainedAny), are ordinary ones, their values taken through the layers
        // (CommonInheritForFragments, as Inheritable); the MTU parameters and the variables' FenteVo metadata are always
        // carried with their item (AlwaysTransfer: copied and saved), the metadata shown (HasUiVisibility, as Visible);
        // ReverseReferenceCheck names no bit any code reads: declared empty, granting nothing
        TypeConstrainedAny = Normal,
        TargetConstrainedAny = Normal,
        CommonInheritForFragments = Aggregable,
        AlwaysTransfer = Copyable | Serializable,
        HasUiVisibility = Visible,
        ReverseReferenceCheck = Empty,
        // (312): the HMI base's names. Saved ones (serialized, persisted, saved with their context or in the
        // solution file) are the saved bit, cloned ones the copied bit; the shared and writable settings (public,
        // writable and serialized; common) ordinary ones; the view and runtime states, local settings and dynamic
        // (computed) values are kept at run time only (the local category); a change that affects the modification
        // changes the document's state; prototype settings are taken from the device prototype (selectable ones are 417's ordinary ones); the others name no
        // bit that any code reads: declared empty, granting nothing
        Serialized = Serializable,
        ShouldPersist = Serializable,
        ShouldSerialize = Serializable,
        AllowContextSerialization = Serializable,
        SOLUTION_FILE = Serializable,
        ShouldClone = Copyable,
        PublicWritableAndSerializable = Normal,
        Writable = Normal,
        COMMON = CategoryNormal,
        ViewState = CategoryLocal,
        LocalSetting = CategoryLocal,
        Category_Runtime = CategoryLocal,
        IsDynamicProperty = CategoryLocal,
        AffectsModification = AffectsDocumentState,
        Prototype = Prototyped,
        Collection = Empty,
        CollectionSelector = Empty,
        NeverModifies = Empty,
        AdjustBehavior = Empty,
        REGISTRY = Empty,
        // (357): the graphic editor's names. A gadget's own properties (Instance) are ordinary ones (saved,
        // copied with the gadget), as are user-assignable ones; saved-and-restored and storable ones are the saved bit,
        // clonable and deep-cloned ones the copied bit, copy-serializable ones both; hidden ones the internal
        // category, grid-displayed ones the ordinary category; a change that dirties the document changes its state;
        // the others name no bit that any code reads: declared empty, granting nothing
        Instance = Normal,
        UserAssignable = Normal,
        SupportsSaveRestore = Serializable,
        Storable = Serializable,
        Clonable = Copyable,
        DeepClone = Copyable,
        CopySerializable = Copyable | Serializable,
        HiddenAttribute = CategoryInternal,
        PropertyGridDisplayed = CategoryNormal,
        AffectsDirtying = AffectsDocumentState,
        LocalRootCoercion = Empty,
        DoNotCopy = Empty,
        ExcludeFromUnattendedProjectComparison = Empty,
        ModificationTrackingIgnored = Empty,
        Content = Empty,

    }
}
