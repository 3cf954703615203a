/*
 * Maps a TypeKind to the singleton adapter that edits it. Struct, Enum, BitFlags and Transform
 * each get their own adapter, and every other kind falls back to DummyKindViewAdapter.
 */
using System;

using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    internal static class TypeKindAdapters
    {
        public static ITypeKindViewAdapter GetAdapter(TypeKind kind)
        {
            switch(kind)
            {
                case TypeKind.Struct: return StructKindViewAdapter.Instance;
                case TypeKind.Enum: return EnumKindViewAdapter.Instance;
                case TypeKind.BitFlags: return BitFlagKindViewAdapter.Instance;
                case TypeKind.Transform: return TransformKindViewAdapter.Instance;
                // Native and any unlisted kind land here, so this method never returns null.
                default: return DummyKindViewAdapter.Instance;
            }
        }
    }
}
