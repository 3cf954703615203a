/*
 * Converts compiler elementary types into the identifiers and parameter records used by the
 * executable image. Both obsolete GetBuiltInTypeUid overloads pick a VM type id by width and
 * signedness. GetElementaryTypeParameters builds an IOTypeParameters holding the array size, a
 * byte size and a coarse kind.
 */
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
        /// Rejects a null or non-elementary type the same way: it throws when throwException is
        /// true and otherwise returns BuiltInTypeVmUids.Invalid. Several kinds share one id, so the
        /// mapping cannot be reversed.
        /// </summary>
        [System.Obsolete]
        public static BuiltInTypeVmUids GetBuiltInTypeUid(LibraryElement type, bool throwException)
        {
            if (type == null)
            {
                if (throwException)
                    throw new ArgumentException("Not a elementary type");
                else
                    return BuiltInTypeVmUids.Invalid;
            }

            ElementaryType pType = type as ElementaryType;

            if (pType == null)
            {
                if (throwException)
                    throw new ArgumentException("Not a elementary type");
                else
                    return BuiltInTypeVmUids.Invalid;
            }

            switch (pType.Type)
            {
                // Bool has no id of its own and is stored in the same unsigned 8-bit id as USINT
                // and Byte.
                case ElementaryType.Kind.Bool:
                case ElementaryType.Kind.USINT:
                case ElementaryType.Kind.Byte:
                    return BuiltInTypeVmUids.UINT8;
                case ElementaryType.Kind.SINT:
                    return BuiltInTypeVmUids.SINT8;
                case ElementaryType.Kind.UINT:
                case ElementaryType.Kind.Word:
                    return BuiltInTypeVmUids.UINT16;
                case ElementaryType.Kind.Int:
                    return BuiltInTypeVmUids.SINT16;
                case ElementaryType.Kind.UDINT:
                case ElementaryType.Kind.DWORD:
                    return BuiltInTypeVmUids.UINT32;
                case ElementaryType.Kind.Dint:
                    return BuiltInTypeVmUids.SINT32;
                case ElementaryType.Kind.LWORD:
                case ElementaryType.Kind.ULINT:
                    return BuiltInTypeVmUids.UINT64;
                case ElementaryType.Kind.LINT:
                // The time and date kinds share the signed 64-bit id with LINT.
                case ElementaryType.Kind.Time:
                case ElementaryType.Kind.Date:
                case ElementaryType.Kind.Tod:
                case ElementaryType.Kind.DT:
                    return BuiltInTypeVmUids.SINT64;
                case ElementaryType.Kind.Real:
                    return BuiltInTypeVmUids.FLOAT32;
                case ElementaryType.Kind.LREAL:
                    return BuiltInTypeVmUids.FLOAT64;
                // An elementary kind not listed here follows the same throw-or-Invalid rule as a
                // non-elementary type.
                default:
                    if (throwException)
                        throw new ArgumentException("Not a direct built in type.");
                    else
                        return BuiltInTypeVmUids.Invalid;
            }
        }

        [System.Obsolete]
        public static BuiltInTypeVmUids GetBuiltInTypeUid(LibraryElementReference libReference)
        {
            // Passes true, so an unsupported type always throws here and Invalid is never
            // returned. A null libReference fails on the Element access before the call.
            return GetBuiltInTypeUid(libReference.Element, true);
        }
        #endregion

        public static IOTypeParameters GetElementaryTypeParameters(LibraryElementReference libReference, uint arraySize)
        {
            // A null Element also fails this type test, so it raises the same ArgumentException as
            // a non-elementary type.
            if (!(libReference.Element is ElementaryType elementaryType))
                throw new ArgumentException("libRefernce's type is not supported");

            IOTypeParameters param = new IOTypeParameters();
            param.ArraySize = arraySize;
            // The size from BackendHelpers.GetTypeSize is divided by 8 with integer division, then
            // cast to byte. If it returns 32, TypeSize becomes 4. A size below 8 would become 0.
            param.TypeSize = (byte)(BackendHelpers.GetTypeSize(elementaryType) / 8);

            switch (elementaryType.Type)
            {
                case ElementaryType.Kind.Bool:
                    param.Type = IOTypeParameters.VariableType.Bool;
                    // Overwrites the size computed above, so Bool always reports one byte.
                    param.TypeSize = 1;
                    break;

                case ElementaryType.Kind.USINT:
                case ElementaryType.Kind.UINT:
                case ElementaryType.Kind.UDINT:
                case ElementaryType.Kind.ULINT:
                case ElementaryType.Kind.Byte:
                case ElementaryType.Kind.Word:
                case ElementaryType.Kind.DWORD:
                case ElementaryType.Kind.LWORD:
                    param.Type = IOTypeParameters.VariableType.UnsignedInt;
                    break;

                case ElementaryType.Kind.SINT:
                case ElementaryType.Kind.Int:
                case ElementaryType.Kind.Dint:
                case ElementaryType.Kind.LINT:
                // The time and date kinds are reported as SignedInt, which matches their signed
                // 64-bit id in GetBuiltInTypeUid.
                case ElementaryType.Kind.Time:
                case ElementaryType.Kind.Date:
                case ElementaryType.Kind.Tod:
                case ElementaryType.Kind.DT:
                    param.Type = IOTypeParameters.VariableType.SignedInt;
                    break;

                case ElementaryType.Kind.Real:
                case ElementaryType.Kind.LREAL:
                    param.Type = IOTypeParameters.VariableType.Real;
                    break;

                // Because every other path sets Type, a returned record always carries one of the
                // four listed kinds.
                default:
                    throw new ArgumentException("libRefernce's type is not supported");
            }

            return param;
        }
    }
}
