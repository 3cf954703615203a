/*
 * Describes where one I/O value sits in a raw process buffer, and converts it between that raw
 * form and a host-order value. TryDecodeValue and TryEncodeValue choose a path by Type: a single
 * bit, one multi-byte value, or an array of equal-sized elements. Each multi-byte element goes to
 * DecodeSingleValue or EncodeSingleValue, which reorder its bytes through a byteOrder table
 * supplied by the caller. Write and Read store the same descriptor in the image as a
 * variable-length record whose optional fields depend on Type. ValidateAgainstDataArea checks the
 * offsets and sizes against the data area.
 */
using RALROVO.Core.Platforms;
using System;
using System.IO;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public struct IOBinaryParsingBaseParameters
    {
        /// <summary>
        /// Each member's byte value is the first byte of the stored record. Only Bit (0) is stored
        /// without the length and sign fields.
        /// </summary>
        public enum VariableType : byte
        {
            Bit = 0x00,
            BuiltIn = 0x01,
            Array = 0x02,
            /// <summary>
            /// Both TryDecodeValue and TryEncodeValue return false for this code. Its masks take
            /// effect only when EncodeSingleValue is called directly with these parameters.
            /// </summary>
            BuiltInWIthMasks = 0x81,
            // the IDE's data points name these two (a timestamp point, the unset default); no part gives
            // their codes, and the image's I/O tables hold neither (decoding treats them as unknown)
            DateAndTime = 0x03,
            VarUnknown = 0xFF,
            // A text data point, which the text-parser deploy (320) refuses to map; no part gives its code
            // (the next free one; decoding treats it as unknown)
            StringAscii = 0x04,
            // the WattPrice driver's (251) name for a single value
            Scalar = BuiltIn
        }

        /// <summary>
        /// The bit offset the WattPrice driver (251) gives a value that is no bit: no part shows other members.
        /// </summary>
        public enum Attributes : byte
        {
            NONE = 0
        }

        /// <summary>
        /// Selects the decode and encode path, and which optional fields the stored record carries.
        /// </summary>
        public VariableType Type;
        /// <summary>
        /// Byte position of the value, or of the first array element, in the raw buffer. For Bit
        /// entries it is the byte that holds the bit.
        /// </summary>
        public UInt16 DataOffset;
        /// <summary>
        /// Bit position 0..7 within the byte at DataOffset. Only the Bit paths use it, as the mask
        /// 1 &lt;&lt; BitOffset.
        /// </summary>
        public byte BitOffset;
        /// <summary>
        /// Size in bytes of one value, or of one element for Array. It is also the length of each
        /// mask.
        /// </summary>
        public UInt16 MultiByteLen;        // n peut être 0 si n.x
        /// <summary>
        /// Element count. Only the Array paths use it, and only Array records store it.
        /// </summary>
        public UInt32 ArrayLength;       //Array Size equal to Length
        /// <summary>
        /// When set, decoding fills the bytes above a negative value with 0xFF.
        /// </summary>
        public bool Signed;
        /// <summary>
        /// Bits set here survive in each encoded byte even where AndMask would clear them. The
        /// array holds one byte per value byte.
        /// </summary>
        public byte[] OrMask;
        /// <summary>
        /// Bits set here are cleared from each encoded byte unless OrMask also has them.
        /// </summary>
        public byte[] AndMask;
        /// <summary>
        /// The real-time net channel's (424) swap of a multi-byte value's bytes; the image layout has no
        /// field for it, so it is not written.
        /// </summary>
        public bool SwapVariables;

        /// <summary>
        /// The masks start zero-filled at MultiByteLen bytes, and zero masks leave the mask step of
        /// EncodeSingleValue without effect. SwapVariables stays false.
        /// </summary>
        public IOBinaryParsingBaseParameters(VariableType type, UInt16 dataOffset, byte bitOffset, UInt16 multiByteLen, UInt32 arrayLength, bool signed)
        {
            Type = type;
            DataOffset = dataOffset;
            BitOffset = bitOffset;
            MultiByteLen = multiByteLen;
            ArrayLength = arrayLength;
            Signed = signed;
            OrMask = new byte[MultiByteLen];
            AndMask = new byte[MultiByteLen];
        }

        /// <summary>
        /// Decode an non interpreted variable from a buffer according to parameters defined in this 
        /// parameters structure
        /// </summary>
        /// <param name="encodedValue">Source buffer for decoding</param>
        /// <param name="decodingBuffer">Destination buffer</param>
        /// <param name="bytesConsumed">Count of bytes consumed in the source buffer for decoding</param>
        /// <param name="bytesWritten">Count of bytes written to the destination buffer for containing the decoded value</param>
        public bool TryDecodeValue(ReadOnlySpan<byte> encodedValue, Span<byte> decodingBuffer, ReadOnlySpan<byte> byteOrder, out int bytesConsumed, out int bytesWritten)
        {
            // Both outputs are zeroed first, so every false return reports nothing consumed or
            // written.
            bytesConsumed = 0;
            bytesWritten = 0;

            switch (Type)
            {
                case VariableType.Bit:
                {
                    // Needs one destination byte and a source byte at DataOffset. Example: with
                    // BitOffset 3 and source byte 0x0C, 0x0C & 0x08 is nonzero, so 1 is written.
                    if ((decodingBuffer.Length == 0) || (encodedValue.Length <= DataOffset)) return false;
                    decodingBuffer[0] = ((encodedValue[DataOffset] & (1 << BitOffset)) != 0) ? (byte)1 : (byte)0;
                    // The consumed counts in this method are end positions in the source (offset
                    // plus length), not just the number of bytes read.
                    bytesConsumed = DataOffset + 1;
                    bytesWritten = 1;
                    return true;
                }
                case VariableType.BuiltIn:
                {
                    int byteLen = MultiByteLen;
                    bool isSigned = Signed;
                    int sourceOfs = DataOffset;
                    // The destination must hold byteLen bytes from its start, and the source must
                    // reach DataOffset + byteLen. For example, DataOffset 4 with MultiByteLen 2
                    // needs a source of at least 6 bytes.
                    if ((decodingBuffer.Length < byteLen) || (encodedValue.Length < sourceOfs + byteLen)) return false;
                    DecodeSingleValue(encodedValue.Slice(sourceOfs, byteLen), 
                                      decodingBuffer.Slice(0, byteLen), 
                                      byteOrder, 
                                      isSigned,
                                      byteLen);
                    
                    bytesConsumed = sourceOfs + byteLen;
                    bytesWritten = byteLen;

                    return true;
                }
                case VariableType.Array:
                {
                    int byteLen = MultiByteLen;
                    int arrayLen = (int)ArrayLength;
                    bool isSigned = Signed;
                    int destOfs = 0;
                    int sourceOfs = DataOffset;

                    // The whole array is checked at once. Example: MultiByteLen 2, ArrayLength 3
                    // and DataOffset 4 need 6 destination bytes and 10 source bytes, and the loop
                    // then leaves bytesConsumed 10 and bytesWritten 6.
                    if ((decodingBuffer.Length < (byteLen * arrayLen)) || (encodedValue.Length < sourceOfs + (byteLen * arrayLen))) return false;

                    for (int i = 0; i < arrayLen; i++)
                    {
                        DecodeSingleValue(encodedValue.Slice(sourceOfs,byteLen),
                                          decodingBuffer.Slice(destOfs, byteLen),
                                          byteOrder,
                                          isSigned,
                                          byteLen);
                        destOfs += byteLen;
                        sourceOfs += byteLen;
                    }

                    bytesConsumed = sourceOfs;
                    bytesWritten = destOfs;
                    return true;
                }
                // BuiltInWIthMasks, DateAndTime, VarUnknown and StringAscii land here and decode
                // nothing.
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Copies one element, placing source byte j at a position taken from byteOrder, then
        /// sign-extends when asked. byteOrder must hold at least byteLen indices, each within the
        /// destination.
        /// </summary>
        private static void DecodeSingleValue(ReadOnlySpan<byte> encodedValue, Span<byte> decodingBuffer, ReadOnlySpan<byte> byteOrder, bool isSigned, int byteLen)
        {
            if (!BitConverter.IsLittleEndian)
            {
                // On a big-endian host the element is right-aligned in the next native size of 1,
                // 2, 4 or 8 bytes, and l is the count of padding bytes in front of it. Example:
                // byteLen 3 gives l = 4 - 3 = 1.
                int l = (byteLen > 4) ? 8 : ((byteLen > 2) ? 4 : ((byteLen > 1) ? 2 : 1));
                l -= (int)byteLen;

                for (int j = 0; j < byteLen; j++)
                {
                    decodingBuffer[l + byteOrder[j]] = encodedValue[j];
                }

                // The top byte sits at index l. When its high bit is set, the l padding bytes
                // before it are filled with 0xFF.
                if (isSigned)
                {
                    //ensure to clear MSBs depending on sign
                    if ((decodingBuffer[l] >= (byte)0x80))
                    {
                        for (int j = 0; j < l; j++)
                        {
                            decodingBuffer[j] = 0xFF;
                        }
                    }
                    return;
                }

            }
            else
            {

                // byteOrder is read backwards, so source byte j goes to index
                // byteOrder[byteLen-1-j]. Example: with byteLen 2 and byteOrder {0,1}, source byte
                // 0 lands at index 1 and source byte 1 at index 0. This turns a
                // most-significant-first source into little-endian order.
                for (int j = 0; j < byteLen; j++)
                {
                    decodingBuffer[byteOrder[byteLen - j - 1]] = encodedValue[j];
                }
                
                // The most significant byte is the last one. If it is negative, bytes from index
                // byteLen up to index 7 are set to 0xFF, but only as far as the destination span
                // reaches.
                if (isSigned)
                {
                    //ensure to clear MSBs depending on sign
                    if (decodingBuffer[byteLen - 1] >= (byte)0x80)
                    {
                        for (int j = byteLen; (j < 8) && (j < decodingBuffer.Length); j++)
                        {
                            decodingBuffer[j] = 0xFF;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a host-order value into the raw buffer at DataOffset, mirroring TryDecodeValue.
        /// With doLogicalOr the new bits are ORed into what the buffer already holds, so several
        /// values can be merged into the same bytes; without it they replace the old bytes. The out
        /// counts swap roles compared with decoding: bytesWritten is the end position in the raw
        /// buffer, and bytesConsumed is the size taken from the value.
        /// </summary>
        public bool TryEncodeValue(ReadOnlySpan<byte> decodedValue, Span<byte> encodingBuffer, Span<byte> byteOrder, bool doLogicalOr, out int bytesWritten, out int bytesConsumed)
        {
            bytesWritten = 0;
            bytesConsumed = 0;
            switch (Type)
            {
                case VariableType.Bit:
                {
                    // Only the first value byte matters, and any nonzero byte sets the bit.
                    if ((decodedValue.Length == 0) || (encodingBuffer.Length <= DataOffset)) return false;
                    byte srvBit = decodedValue[0];
                    byte bit = (byte)(1 << BitOffset);
                    if (srvBit > 0)
                    {
                        encodingBuffer[DataOffset] |= bit;
                    }
                    else
                    {
                        // In OR mode a zero leaves the buffer bit as it was, so a bit set by an
                        // earlier value stays set.
                        if (!doLogicalOr)
                        {
                            encodingBuffer[DataOffset] &= (byte)~bit;
                        }
                    }
                    bytesWritten = DataOffset + 1;
                    bytesConsumed = 1;
                    return true;
                }
                case VariableType.BuiltIn:
                {
                    int byteLen = MultiByteLen;
                    int destOfs = DataOffset;
                    // Example: DataOffset 4 with MultiByteLen 2 needs 2 value bytes and a raw
                    // buffer of at least 6 bytes, and bytesWritten comes out as 6.
                    if ((decodedValue.Length < byteLen) || (encodingBuffer.Length < destOfs + byteLen)) return false;
                    // This struct is passed by reference so that EncodeSingleValue reads its
                    // length, type and masks from it.
                    EncodeSingleValue(encodingBuffer.Slice(destOfs, byteLen), decodedValue.Slice(0, byteLen), byteOrder, ref this, doLogicalOr);
                    bytesWritten = destOfs + byteLen;
                    bytesConsumed = byteLen;
                    return true;
                }
                case VariableType.Array:
                {
                    int byteLen = MultiByteLen;
                    int arrayLen = (int)ArrayLength;
                    int sourceOfs = 0;
                    int destOfs = DataOffset;
                    // Same size rule as decoding, with the roles of the two buffers swapped.
                    if ((decodedValue.Length < (byteLen * arrayLen)) || (encodingBuffer.Length < destOfs + (byteLen * arrayLen))) return false;
                    for (int i = 0; i < arrayLen; i++)
                    {
                        EncodeSingleValue(encodingBuffer.Slice(destOfs, byteLen), decodedValue.Slice(sourceOfs, byteLen), byteOrder, ref this, doLogicalOr);
                        sourceOfs += byteLen;
                        destOfs += byteLen;
                    }

                    bytesWritten = destOfs;
                    bytesConsumed = sourceOfs;
                    return true;
                }
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Reverses DecodeSingleValue for one element: raw byte j is taken from the value position
        /// that byteOrder gives, so one table round-trips a value. The length comes from
        /// parameters.MultiByteLen, so both spans must hold at least that many bytes.
        /// </summary>
        public static void EncodeSingleValue(Span<byte> encodingBuffer, ReadOnlySpan<byte> decodedValue, ReadOnlySpan<byte> byteOrder, ref IOBinaryParsingBaseParameters parameters, bool doLogicalOr)
        {
            int byteLen = parameters.MultiByteLen;
            if (!BitConverter.IsLittleEndian)
            {
                // Uses the same padding offset as decoding on a big-endian host, so the value is
                // read from its right-aligned place in a 1, 2, 4 or 8 byte slot.
                int l = (byteLen > 4) ? 8 : ((byteLen > 2) ? 4 : ((byteLen > 1) ? 2 : 1));
                l -= (int)byteLen;

                if (doLogicalOr)
                {
                    for (int j = 0; j < byteLen; j++)
                    {
                        encodingBuffer[j] |= decodedValue[l + byteOrder[j]];
                    }
                }
                else
                {
                    for (int j = 0; j < byteLen; j++)
                    {
                        encodingBuffer[j] = decodedValue[l + byteOrder[j]];
                    }
                }
            }
            else
            {

                // Reads byteOrder backwards, matching the little-endian decode. Example: with
                // byteLen 2 and byteOrder {0,1}, raw byte 0 takes value byte 1.
                if (doLogicalOr)
                {
                    for (int j = 0; j < byteLen; j++)
                    {
                        encodingBuffer[j] |= decodedValue[byteOrder[byteLen - j - 1]];
                    }

                }
                else
                {
                    for (int j = 0; j < byteLen; j++)
                    {
                        encodingBuffer[j] = decodedValue[byteOrder[byteLen - j - 1]];
                    }
                }
            }

            // The mask step runs only for BuiltInWIthMasks with both masks present, and each mask
            // needs at least byteLen bytes. The non-short-circuit & evaluates all three tests.
            if (((parameters.Type == VariableType.BuiltInWIthMasks) &
                  (parameters.OrMask != null) &
                  (parameters.AndMask != null)))
            {

                for (int j = 0; j < byteLen; j++)
                {
                    byte BFbyte = encodingBuffer[j];
                    // The net result per byte is (b & ~AndMask) | (b & OrMask): AndMask bits are
                    // cleared unless OrMask also has them. Example: b 0xFF with AndMask 0x0F and
                    // OrMask 0x03 gives 0xF0 | 0x03 = 0xF3. Only bits already set in b can remain.
                    byte notAndByte = (byte)(~(BFbyte & parameters.AndMask[j]));
                    byte orByte = (byte)(BFbyte & parameters.OrMask[j]);
                    encodingBuffer[j] = (byte)((BFbyte & notAndByte) | orByte);
                }
            }
        }

        /// <summary>
        /// Record layout: type byte, UInt16 DataOffset, then the bit-offset byte. Any type other
        /// than Bit adds a UInt16 MultiByteLen, a UInt32 ArrayLength for Array only, and the Signed
        /// flag. BuiltInWIthMasks then adds MultiByteLen OrMask bytes followed by as many AndMask
        /// bytes. Read follows the same order.
        /// </summary>
        public void Write(Endianness endian, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt8(endian, (byte)Type, bw);
            GenericBitConverter.WriteUInt16(endian, DataOffset, bw);
            GenericBitConverter.WriteUInt8(endian, BitOffset, bw);
            if ((byte)Type != 0) //multi byte
            {
                GenericBitConverter.WriteUInt16(endian, MultiByteLen, bw);
                if (Type == VariableType.Array) //Bug fix: ARRAY_SIZE can be different of 1 if (aType == T_Array)
                    GenericBitConverter.WriteUInt32(endian, ArrayLength, bw);
                GenericBitConverter.WriteBool(endian, Signed, bw);
            }
            // Masks are written only when both exist, while Read always expects them for this
            // type. A BuiltInWIthMasks entry therefore needs both masks set before it is written.
            if ((Type == VariableType.BuiltInWIthMasks) & (OrMask != null) & (AndMask != null))
            {
                for (int i = 0; i < MultiByteLen; i++)
                    GenericBitConverter.WriteUInt8(endian, OrMask[i], bw);
                for (int i = 0; i < MultiByteLen; i++)
                    GenericBitConverter.WriteUInt8(endian, AndMask[i], bw);
            }
        }

        /// <summary>
        /// Fills this struct from a record in the Write layout. Fields the record lacks keep their
        /// previous values: a Bit entry leaves MultiByteLen, ArrayLength and Signed untouched, and
        /// any non-array entry leaves ArrayLength untouched.
        /// </summary>
        public void Read(Endianness endian, BinaryReader br)
        {
            Type = (VariableType)GenericBitConverter.ReadUInt8(endian, br);
            DataOffset = GenericBitConverter.ReadUInt16(endian, br);
            BitOffset = GenericBitConverter.ReadUInt8(endian, br);
            if ((byte)Type != 0) //multi byte
            {
                MultiByteLen = GenericBitConverter.ReadUInt16(endian, br);
                if (Type == VariableType.Array) //Bug fix: ARRAY_SIZE can be different of 1 if (aType == T_Array)
                    ArrayLength = GenericBitConverter.ReadUInt32(endian, br);
                Signed = GenericBitConverter.ReadBool(endian, br);
            }
            if ((Type == VariableType.BuiltInWIthMasks))
            {
                // New masks, sized from the length just read, replace any earlier ones.
                OrMask = new byte[MultiByteLen];
                AndMask = new byte[MultiByteLen];

                for (int i = 0; i < MultiByteLen; i++)
                    OrMask[i] = GenericBitConverter.ReadUInt8(endian, br);
                for (int i = 0; i < MultiByteLen; i++)
                    AndMask[i] = GenericBitConverter.ReadUInt8(endian, br);
            }
        }
        /// <summary>
        /// Returns true only when no check fails. Each failing check overwrites errorMessage, so
        /// with several problems the reported message is from the last failing check in this order.
        /// The messages pass through GT._ for translation.
        /// </summary>
        public bool ValidateAgainstDataArea(uint workingAreaSize, uint mappedVariableSize, bool checkWriteGap, uint writeOffsetGap, out string errorMessage)
        {
            bool ret = false;
            errorMessage = "";
            // Only a non-bit entry needs a length greater than zero.
            if ((Type != VariableType.Bit) && (MultiByteLen <= 0))
                errorMessage = GT._("MultiByteLength have to be greater than zero");
            // This check also applies to Bit entries, whose MultiByteLen is added to the offset
            // too. Example: DataOffset 10, MultiByteLen 4 and a 12-byte area give 14 > 12, so the
            // check fails.
            if ((DataOffset + MultiByteLen) > workingAreaSize)
                errorMessage = GT._("DataOffset + MultiByteLength exceeds working area size");
            if (Type == VariableType.Bit)
            {
                if (BitOffset > 7)
                    errorMessage = GT._("BitOffset out of range (0..7)");
            }
            // The mapped variable must be at least as large as one element.
            if (MultiByteLen > mappedVariableSize)
                errorMessage = GT._("ST Type too small ( < MultiByteLength)");
            // With a write gap, the room between DataOffset and writeOffsetGap must fit a whole
            // mapped variable and a whole array, and the gap itself must lie within the area.
            // Example: gap 16 with DataOffset 10 leaves 6 bytes, so an 8-byte mapped variable
            // fails.
            if (checkWriteGap)
            {
                if ((writeOffsetGap - DataOffset) < mappedVariableSize)
                    errorMessage = GT._("ST Type too large ( > WriteOffsetGap - DataOffset)");
                if ((Type == VariableType.Array) && ((MultiByteLen * ArrayLength) > (writeOffsetGap - DataOffset)))
                    errorMessage = GT._("Array size exceeds WriteOffsetGap - DataOffset");
                if (writeOffsetGap > workingAreaSize)
                    errorMessage = GT._("WriteOffsetGap exceeds working area size");
            }
            // This array check compares the element total alone with the area, without adding
            // DataOffset.
            if ((Type == VariableType.Array) && ((MultiByteLen * ArrayLength) > workingAreaSize))
                errorMessage = GT._("Array size exceeds working area size");
            return ((errorMessage == "") | ret);
        }

        /// <summary>
        /// The text leaves out ArrayLength, Signed and the masks.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Type:{0}, DOfs:{1}, BOfs:{2}, MBLen:{3}", Type, DataOffset, BitOffset, MultiByteLen);
        }
    }
}
