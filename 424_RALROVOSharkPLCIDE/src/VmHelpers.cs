using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using System;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ExecutableImage.Communications;

namespace RALROVO.SharkPLC.IDE
{
    public static class VmHelpers
    {
        #region VM Uids
        /// <summary>
        /// Maps an elementary type to its runtime type id; with throwException false, null,
        /// non-elementary and unlisted kinds all return None instead of throwing.
        /// </summary>
        [System.Obsolete]
        public static BuiltInTypeVmUids GetBuiltInTypeUid(LibraryElement type, bool throwException)
        {
            if (type == null)
            {
                if (throwException)
                    throw new ArgumentException("Not a elementary type");
                else
                    return BuiltInTypeVmUids.None;
            }

            ElementaryType pType = type as ElementaryType;

            if (pType == null)
            {
                if (throwException)
                    throw new ArgumentException("Not a elementary type");
                else
                    return BuiltInTypeVmUids.None;
            }

            // Signedness decides the id: Byte and Word share the unsigned ids with their "Uns"
            // kinds, and Bool is stored as an unsigned 8-bit value.
            switch (pType.Type)
            {
                case ElementaryType.Kind.Bool:
                case ElementaryType.Kind.ByteUns:
                case ElementaryType.Kind.Byte:
                    return BuiltInTypeVmUids.UnsInt8;
                case ElementaryType.Kind.ShortInt:
                    return BuiltInTypeVmUids.Int8;
                case ElementaryType.Kind.WordUns:
                case ElementaryType.Kind.Word:
                    return BuiltInTypeVmUids.UnsInt16;
                case ElementaryType.Kind.Int:
                    return BuiltInTypeVmUids.Int16;
                case ElementaryType.Kind.DWordUns:
                case ElementaryType.Kind.DWord:
                    return BuiltInTypeVmUids.UnsInt32;
                case ElementaryType.Kind.Dint:
                    return BuiltInTypeVmUids.Int32;
                case ElementaryType.Kind.LWord:
                case ElementaryType.Kind.LWordUns:
                    return BuiltInTypeVmUids.UnsInt64;
                // Time and date kinds share the signed 64-bit id with LInt.
                case ElementaryType.Kind.LInt:
                case ElementaryType.Kind.Time:
                case ElementaryType.Kind.Date:
                case ElementaryType.Kind.Tod:
                case ElementaryType.Kind.DateAndTime:
                    return BuiltInTypeVmUids.Int64;
                case ElementaryType.Kind.Real:
                    return BuiltInTypeVmUids.Real;
                case ElementaryType.Kind.LReal:
                    return BuiltInTypeVmUids.LReal;
                default:
                    if (throwException)
                        throw new ArgumentException("Not a direct built in type.");
                    else
                        return BuiltInTypeVmUids.None;
            }
        }

        /// <summary>
        /// Always throws for an unsupported element; a null libReference fails on the Element
        /// access before the lookup runs.
        /// </summary>
        [System.Obsolete]
        public static BuiltInTypeVmUids GetBuiltInTypeUid(LibraryElementReference libReference)
        {
            return GetBuiltInTypeUid(libReference.Element, true);
        }
        #endregion

        /// <summary>
        /// Builds the I/O transfer description for an elementary type: array length, element size
        /// in bytes and value category; other element types throw.
        /// </summary>
        public static IOTypeParameters GetElementaryTypeParameters(LibraryElementReference libReference, uint arraySize)
        {
            if (!(libReference.Element is ElementaryType elementaryType))
                throw new ArgumentException("libRefernce's type is not supported");

            IOTypeParameters param = new IOTypeParameters();
            param.ArraySize = arraySize;
            // GetTypeSize is taken to be in bits, so a 32-bit type gives TypeSize 4; the cast to
            // byte cuts anything from 2048 bits up.
            param.TypeSize = (byte)(BackendHelpers.GetTypeSize(elementaryType) / 8);

            switch (elementaryType.Type)
            {
                case ElementaryType.Kind.Bool:
                    param.Type = IOTypeParameters.VariableType.BitMask;
                    // Bool is sent as a bit mask and its size is forced to 1, overriding the size
                    // derived above (e.g. a 1-bit size divided by 8 would give 0).
                    param.TypeSize = 1;
                    break;

                case ElementaryType.Kind.ByteUns:
                case ElementaryType.Kind.WordUns:
                case ElementaryType.Kind.DWordUns:
                case ElementaryType.Kind.LWordUns:
                case ElementaryType.Kind.Byte:
                case ElementaryType.Kind.Word:
                case ElementaryType.Kind.DWord:
                case ElementaryType.Kind.LWord:
                    // Unsigned and bit-string kinds both take the Bit category; only the signed
                    // integer, time and date kinds take Int.
                    param.Type = IOTypeParameters.VariableType.Bit;
                    break;

                case ElementaryType.Kind.ShortInt:
                case ElementaryType.Kind.Int:
                case ElementaryType.Kind.Dint:
                case ElementaryType.Kind.LInt:
                case ElementaryType.Kind.Time:
                case ElementaryType.Kind.Date:
                case ElementaryType.Kind.Tod:
                case ElementaryType.Kind.DateAndTime:
                    param.Type = IOTypeParameters.VariableType.Int;
                    break;

                case ElementaryType.Kind.Real:
                case ElementaryType.Kind.LReal:
                    param.Type = IOTypeParameters.VariableType.Real;
                    break;

                default:
                    throw new ArgumentException("libRefernce's type is not supported");
            }

            return param;
        }
    }
}
