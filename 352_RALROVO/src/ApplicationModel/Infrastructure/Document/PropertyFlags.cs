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

    }
}
