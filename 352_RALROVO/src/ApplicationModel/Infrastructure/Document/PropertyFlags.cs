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
        /// Categories use bits 0 and 1, and atomic attributes use bits 4 to 8. Bits 2 and 3 are
        /// unused.
        /// </summary>
        CategoryNormal = 1 << 0,

        // compound attributes
        Internal = CategoryInternal,
        InternalCopyable = Internal | Copyable,
        /// <summary>
        /// Normal is 1 | 64 | 256, which is 321.
        /// </summary>
        Normal = CategoryNormal | Copyable | Serializable,
        NormalNotCopyable = CategoryNormal | Serializable,
        NormalOverridable = CategoryNormal | Copyable | Overridable | Serializable,

    }
}
