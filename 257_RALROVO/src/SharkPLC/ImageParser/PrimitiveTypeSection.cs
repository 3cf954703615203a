using RALROVO.SharkPLC.Compiler.Utilities;

using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Describes a parsed section containing a primitive type (int [8,16,32,64],
    /// uint [8,16,32,64], float [32,64]).
    /// </summary>
    public abstract class PrimitiveTypeSection : DataTypeSection
    {
        /// <summary>
        /// The configured type instance for the 16-bit unsigned integer type.
        /// </summary>
        public static readonly PrimitiveTypeSection Uint16 = new Uint16Section();

        /// <summary>
        /// The configured type instance for the 32-bit unsigned integer type.
        /// </summary>
        public static readonly PrimitiveTypeSection Uint32 = new Uint32Section();

        /// <summary>
        /// The configured type instance for the 64-bit unsigned integer type.
        /// </summary>
        public static readonly PrimitiveTypeSection Uint64 = new Uint64Section();

        /// <summary>
        /// The configured type instance for the 8-bit unsigned integer type.
        /// </summary>
        public static readonly PrimitiveTypeSection Uint8 = new Uint8Section();

        /// <summary>
        /// The configured type instance for the 16-bit signed integer type.
        /// </summary>
        public static readonly PrimitiveTypeSection Sint16 = new Sint16Section();

        /// <summary>
        /// The configured type instance for the 32-bit signed integer type.
        /// </summary>
        public static readonly PrimitiveTypeSection Sint32 = new Sint32Section();

        /// <summary>
        /// The configured type instance for the 64-bit signed integer type.
        /// </summary>
        public static readonly PrimitiveTypeSection Sint64 = new Sint64Section();

        /// <summary>
        /// The configured type instance for the 8-bit signed integer type.
        /// </summary>
        public static readonly PrimitiveTypeSection Sint8 = new Sint8Section();

        /// <summary>
        /// The configured type instance for the 32-bit floating-point type.
        /// </summary>
        public static readonly PrimitiveTypeSection Float32 = new Float32Section();

        /// <summary>
        /// The configured type instance for the 64-bit floating point type.
        /// </summary>
        public static readonly PrimitiveTypeSection Float64 = new Float64Section();

        /// <summary>
        /// The configured type instance for pointer-sized data of the target platform.
        /// </summary>
        public static readonly PrimitiveTypeSection Address = new AddressSection();

        /// <summary>
        /// The order here is the order PrimitiveTypes yields. It follows the static fields, not the
        /// UIDs, and the fields must be declared above so they are not still null.
        /// </summary>
        private static readonly PrimitiveTypeSection[] m_PrimitiveTypes = new PrimitiveTypeSection[]
        {
            Uint16, // UID = 3
            Uint32, // UID = 5
            Uint64, // UID = 7
            Uint8,  // UID = 1
            Sint16, // UID = 4
            Sint32, // UID = 6
            Sint64, // UID = 8
            Sint8,  // UID = 2
            Float32, // UID = 9
            Float64, // UID = 10
            Address
        };

        /// <summary>
        /// Address is left out, so its name is not reserved. Names are read from instances built by
        /// the field initializers above.
        /// </summary>
        private static readonly String[] s_ReservedNames = new String[]
        {
            Uint16.Name,
            Uint32.Name,
            Uint64.Name,
            Uint8.Name,
            Sint16.Name,
            Sint32.Name,
            Sint64.Name,
            Sint8.Name,
            Float32.Name,
            Float64.Name
        };

        /// <summary>
        /// Determines whether the specified identifier is that of a standard
        /// primitive type.
        /// </summary>
        /// <param name="stIdentifier">The qualified identifier.</param>
        /// <returns>True if the identifier is a standard primitive type identifier.</returns>
        public static Boolean IsReserved(IIdentifier stIdentifier)
        {
            // Matching is exact and case-sensitive, so "UINT8" is not reserved. A null identifier
            // throws when OptEscapedValue is read.
            for (Int32 i = 0; i < s_ReservedNames.Length; ++i)
            {
                if (String.Equals(s_ReservedNames[i],
                                 stIdentifier.OptEscapedValue,
                                 StringComparison.InvariantCulture))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified identifier is that of a standard
        /// primitive type.
        /// </summary>
        /// <param name="stIdentifier">The dollar-escaped identifier.</param>
        /// <returns>True if the identifier is a standard primitive type identifier.</returns>
        public static Boolean IsReserved(String[] stIdentifier)
        {
            // Only the first element is compared. An empty array throws IndexOutOfRangeException,
            // and a null array throws NullReferenceException.
            for (Int32 i = 0; i < s_ReservedNames.Length; ++i)
            {
                if (String.Equals(s_ReservedNames[i],
                                 stIdentifier[0],
                                 StringComparison.InvariantCulture))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Parses the specified data buffer for section information.
        /// </summary>
        /// <param name="imageSection">
        /// The image section containing information relevant for this type definition.
        /// </param>
        /// <param name="image">
        /// Contains useful methods for resolving
        /// and querying information while parsing the image.
        /// </param>
        /// <param name="context">
        /// Contains internal information needed while parsing.
        /// </param>
        internal sealed override void FirstPass(Byte[] imageSection,
                                                Image image,
                                                ImageParserContext context) { }

        /// <summary>
        /// Primitive types are built in and complete when constructed, so the parsing passes have
        /// nothing to do. The first two passes are sealed.
        /// </summary>
        internal sealed override void SecondPass() { }

        internal override void ThirdPass() { }

        /// <summary>
        /// Gets the enumeration of all value primitive types known to the
        /// image parser.
        /// </summary>
        public static IEnumerable<PrimitiveTypeSection> PrimitiveTypes => m_PrimitiveTypes;

        /// <summary>
        /// Formats a specific piece of data.
        /// </summary>
        /// <param name="val">
        /// The value to format.
        /// </param>
        /// <returns>
        /// Data formatted as string.
        /// </returns>
        public override String FormatData(Value val) => val.Data.ToString();

        /// <summary>
        /// Formats a specific piece of data into the provided character buffer.
        /// </summary>
        /// <param name="buffer">Character buffer to format into.</param>
        /// <param name="value">Data to format.</param>
        public override void FormatDataToBuffer(System.Text.StringBuilder buffer, Value value)
            => buffer.Append(FormatData(value));

        /// <summary>
        /// Protected so that only the concrete primitive types can be created.
        /// </summary>
        protected PrimitiveTypeSection()
            : base() { }
    } // End class PrimitiveTypeSection
} // End namespace RALROVO.SharkPLC.ImageParser
