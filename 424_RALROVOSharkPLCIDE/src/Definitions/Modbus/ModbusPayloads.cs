/*
 * Describes each common Modbus function code's payload (read coils, discrete inputs, holding and
 * input registers; write single and multiple coils and registers) as a request/response pair and
 * renders it as localized log text. Requests render through ToString. Read responses render
 * through GetFormattedText and need the matching request, since they carry only raw values and the
 * request supplies the start and quantity used to number them. Addresses are shown as the physical
 * wire value and that value plus one as logical, and coil bytes or register words become numbered
 * entries.
 */
using System;
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Modbus
{
    #region Common Payloads

    #region 01 (0x01) Read Coils

    /// <summary>
    /// Request for function 0x01: StartingElement is the zero-based wire address and ElementCount
    /// the number of coils asked for, which the matching response uses to label its bits.
    /// </summary>
    internal sealed class ReadCoilsRequest : IRequestPayload
    {
        /// <summary>
        /// Fixed per class, so the function code always matches the payload type.
        /// </summary>
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.ReadCoils; } }
        public ushort StartingElement { get; set; }
        public ushort ElementCount { get; set; }

        public override string ToString()
        {
            // Both operands are int, so this always yields StartingElement + 1 with no ushort
            // wraparound: physical 0x0000 shows as logical 1, and 0xFFFF as 65536.
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            // Passes the raw address as physical and the +1 value as logical, each in hex and
            // decimal, followed by the quantity.
            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Quantity 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                ElementCount.ToString("X4"), ElementCount);
        }
    }

    /// <summary>
    /// Response for function 0x01: DataBytes is the byte count shown in the text and Values the
    /// coil bytes, eight coils per byte, formatted one entry per array element.
    /// </summary>
    internal sealed class ReadCoilsResponse : IResponsePayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.ReadCoils; } }
        public byte DataBytes { get; set; }
        public byte[] Values { get; set; }

        public string GetFormattedText(IRequestPayload matchedRequest)
        {
            // Only a ReadCoilsRequest holds the start and quantity needed to number the bits; for
            // any other request type, or null, the result is an empty string rather than an
            // exception.
            if (matchedRequest is ReadCoilsRequest request)
            {
                return SH.Format(GT._("{0}, Byte count 0x{1} ({2}), {3}"),
                    FunctionCode.GetLocalized(), DataBytes.ToString("X2"), DataBytes, GetFormattedValues(request));
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists each byte of Values as a range of coil numbers from highest to lowest, followed by
        /// its bits. The bit string is written most significant bit first, and bit 0 of each byte
        /// holds the lowest coil. Numbering is one-based from StartingElement + 1, and the loop
        /// runs over Values.Length, not DataBytes or ElementCount.
        /// </summary>
        private string GetFormattedValues(ReadCoilsRequest request)
        {
            // Counts the unused high bits in the last byte: ElementCount 10 gives (8 - 2) % 8 = 6,
            // and for a multiple of eight the outer % 8 turns 8 into 0.
            var spaceHolder = (8 - (request.ElementCount % 8)) % 8;
            // Highest logical coil held by the first byte; for StartingElement 0 the first byte
            // covers coils 8 down to 1.
            var coilNumber = request.StartingElement + 7 + 1;

            var sb = new StringBuilder();

            // An empty Values array yields an empty string; a null one throws.
            for (var i = 0; i < Values.Length; i++)
            {
                // Binary text padded to eight digits with a space after the fourth, e.g. 5 becomes
                // 0000 0101.
                var byteBits = (Convert.ToString(Values[i], 2).PadLeft(8, '0')).Insert(4, " ");

                // Last byte
                if (i == Values.Length - 1)
                {
                    if (spaceHolder > 0)
                    {
                        // Moves the top of the last range down past the padding bits. Trace with
                        // StartingElement 0 and ElementCount 10: the first byte gives coils 8-1
                        // and coilNumber becomes 16; then 16 - 6 = 10, so the range shown is 10
                        // down to 10 - 7 + 6 = 9.
                        coilNumber -= spaceHolder;
                        sb.Append(SH.Format(GT._("{0} space holder(s) and coils {1}-{2} ({3})"), spaceHolder, coilNumber, coilNumber - 7 + spaceHolder, byteBits));
                    }
                    else
                    {
                        sb.Append(SH.Format(GT._("coils {0}-{1} ({2})"), coilNumber, coilNumber - 7, byteBits));
                    }
                }
                else
                {
                    // Every entry except the final one ends with a comma separator.
                    sb.Append(SH.Format(GT._("coils {0}-{1} ({2}), "), coilNumber, coilNumber - 7, byteBits));
                }

                // Each byte advances the range by eight coils.
                coilNumber += 8;
            }

            return sb.ToString();
        }
    }

    #endregion

    #region 02 (0x02) Read Discrete Inputs

    /// <summary>
    /// Function 0x02 request with the same fields and address display as the read coils request.
    /// </summary>
    internal sealed class ReadDiscreteInputsRequest : IRequestPayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.ReadDiscreteInputs; } }
        public ushort StartingElement { get; set; }
        public ushort ElementCount { get; set; }

        public override string ToString()
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Quantity 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                ElementCount.ToString("X4"), ElementCount);
        }
    }

    internal sealed class ReadDiscreteInputsResponse : IResponsePayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.ReadDiscreteInputs; } }
        public byte DataBytes { get; set; }
        public byte[] Values { get; set; }

        public string GetFormattedText(IRequestPayload matchedRequest)
        {
            // Returns an empty string unless the matched request is a ReadDiscreteInputsRequest.
            if (matchedRequest is ReadDiscreteInputsRequest request)
            {
                return SH.Format(GT._("{0}, Byte count 0x{1} ({2}), {3}"),
                    FunctionCode.GetLocalized(), DataBytes.ToString("X2"), DataBytes, GetFormattedValues(request));
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the same numbering and space holder arithmetic as the read coils response, labelled
        /// as discrete inputs. For example, StartingElement 4 and ElementCount 3 with one byte give
        /// spaceHolder 5 and coilNumber 12 - 5 = 7, shown as 5 space holder(s) and discrete inputs
        /// 7-5.
        /// </summary>
        private string GetFormattedValues(ReadDiscreteInputsRequest request)
        {
            var spaceHolder = (8 - (request.ElementCount % 8)) % 8;
            var coilNumber = request.StartingElement + 7 + 1;

            var sb = new StringBuilder();

            for (var i = 0; i < Values.Length; i++)
            {
                var byteBits = (Convert.ToString(Values[i], 2).PadLeft(8, '0')).Insert(4, " ");

                // Last byte
                if (i == Values.Length - 1)
                {
                    if (spaceHolder > 0)
                    {
                        coilNumber -= spaceHolder;
                        sb.Append(SH.Format(GT._("{0} space holder(s) and discrete inputs {1}-{2} ({3})"), spaceHolder, coilNumber, coilNumber - 7 + spaceHolder, byteBits));
                    }
                    else
                    {
                        sb.Append(SH.Format(GT._("discrete inputs {0}-{1} ({2})"), coilNumber, coilNumber - 7, byteBits));
                    }
                }
                else
                {
                    sb.Append(SH.Format(GT._("discrete inputs {0}-{1} ({2}), "), coilNumber, coilNumber - 7, byteBits));
                }

                coilNumber += 8;
            }

            return sb.ToString();
        }
    }

    #endregion

    #region 03 (0x03) Read Holding Registers

    /// <summary>
    /// Function 0x03 request: ElementCount is the number of 16-bit registers requested.
    /// </summary>
    internal sealed class ReadHoldingRegistersRequest : IRequestPayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.ReadHoldingRegisters; } }
        public ushort StartingElement { get; set; }
        public ushort ElementCount { get; set; }

        public override string ToString()
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Quantity 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                ElementCount.ToString("X4"), ElementCount);
        }
    }

    /// <summary>
    /// Values holds one ushort per register, while DataBytes is shown as stored, independent of
    /// Values.Length.
    /// </summary>
    internal sealed class ReadHoldingRegistersResponse : IResponsePayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.ReadHoldingRegisters; } }
        public byte DataBytes { get; set; }
        public ushort[] Values { get; set; }

        public string GetFormattedText(IRequestPayload matchedRequest)
        {
            if (matchedRequest is ReadHoldingRegistersRequest request)
            {
                return SH.Format(GT._("{0}, Byte count 0x{1} ({2}), {3}"),
                    FunctionCode.GetLocalized(), DataBytes.ToString("X2"), DataBytes, GetFormattedValues(request));
            }

            return string.Empty;
        }

        /// <summary>
        /// Numbers the registers one-based from the request's StartingElement + 1, one entry per
        /// element of Values, as N: hex (decimal) separated by commas. For StartingElement 9 and
        /// Values {0x0010, 0x00FF} the text reads Register values 10: 0x0010 (16), 11: 0x00FF
        /// (255).
        /// </summary>
        private string GetFormattedValues(ReadHoldingRegistersRequest request)
        {
            var sb = new StringBuilder(GT._("Register values "));
            // Same int arithmetic as the logical address, so numbering starts at StartingElement +
            // 1.
            var registerCount = Math.Max((int) request.StartingElement, request.StartingElement + 1);

            for (var i = 0; i < Values.Length; i++)
            {
                // The post-increment assigns consecutive register numbers; each value is printed
                // as four hex digits and again in decimal.
                sb.Append(string.Format("{0}: 0x{1:X4} ({2})", registerCount++, Values[i], Values[i]));

                if (i != Values.Length - 1)
                    sb.Append(", ");
            }
            return sb.ToString();
        }
    }

    #endregion

    #region 04 (0x04) Read Input Registers

    /// <summary>
    /// Function 0x04 request, formatted exactly like the holding register request.
    /// </summary>
    internal sealed class ReadInputRegistersRequest : IRequestPayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.ReadInputRegister; } }
        public ushort StartingElement { get; set; }
        public ushort ElementCount { get; set; }

        public override string ToString()
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Quantity 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                ElementCount.ToString("X4"), ElementCount);
        }
    }

    internal sealed class ReadInputRegistersResponse : IResponsePayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.ReadInputRegister; } }
        public byte DataBytes { get; set; }
        public ushort[] Values { get; set; }

        public string GetFormattedText(IRequestPayload matchedRequest)
        {
            // Returns an empty string unless matched with a ReadInputRegistersRequest.
            if (matchedRequest is ReadInputRegistersRequest request)
            {
                return SH.Format(GT._("{0}, Byte count 0x{1} ({2}), {3}"),
                    FunctionCode.GetLocalized(), DataBytes.ToString("X2"), DataBytes, GetFormattedValues(request));
            }

            return string.Empty;
        }

        /// <summary>
        /// Same register numbering as the holding register response; an empty Values array leaves
        /// only the Register values prefix.
        /// </summary>
        private string GetFormattedValues(ReadInputRegistersRequest request)
        {
            var sb = new StringBuilder(GT._("Register values "));
            var registerCount = Math.Max((int) request.StartingElement, request.StartingElement + 1);

            for (var i = 0; i < Values.Length; i++)
            {
                sb.Append(string.Format("{0}: 0x{1:X4} ({2})", registerCount++, Values[i], Values[i]));

                if (i != Values.Length - 1)
                    sb.Append(", ");
            }
            return sb.ToString();
        }
    }

    #endregion

    #region 05 (0x05) Write Single Coil

    /// <summary>
    /// Function 0x05 request writing one coil; Status is the raw 16-bit output value.
    /// </summary>
    internal sealed class WriteSingleCoilRequest : IRequestPayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.WriteSingleCoil; } }
        public ushort StartingElement { get; set; }
        public ushort Status { get; set; }

        public override string ToString()
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            // Status 0 is shown as OFF and any nonzero value as ON, next to its raw hex.
            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Status 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                Status.ToString("X4"), Status == 0 ? GT._("OFF") : GT._("ON"));
        }
    }

    /// <summary>
    /// Response for function 0x05 that formats only its own fields and ignores matchedRequest, so
    /// it works with any request, including null.
    /// </summary>
    internal sealed class WriteSingleCoilResponse : IResponsePayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.WriteSingleCoil; } }
        public ushort StartingElement { get; set; }
        public ushort Status { get; set; }

        public string GetFormattedText(IRequestPayload matchedRequest)
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Status 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                Status.ToString("X4"), Status == 0 ? GT._("OFF") : GT._("ON"));
        }
    }

    #endregion

    #region 06 (0x06) Write Single Register

    /// <summary>
    /// Function 0x06 request: Value is the 16-bit word to write, shown in hex and decimal.
    /// </summary>
    internal sealed class WriteSingleRegisterRequest : IRequestPayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.WriteSingleRegister; } }
        public ushort StartingElement { get; set; }
        public ushort Value { get; set; }

        public override string ToString()
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Value 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                Value.ToString("X4"), Value);
        }
    }

    internal sealed class WriteSingleRegisterResponse : IResponsePayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.WriteSingleRegister; } }
        public ushort StartingElement { get; set; }
        public ushort Value { get; set; }

        /// <summary>
        /// Formats its own address and value like the request and does not use matchedRequest.
        /// </summary>
        public string GetFormattedText(IRequestPayload matchedRequest)
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Value 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                Value.ToString("X4"), Value);
        }
    }

    #endregion

    #region 15 (0x0F) Write Multiple Coils

    /// <summary>
    /// Function 0x0F request that carries its own coil bytes, so it numbers them from its own
    /// StartingElement and ElementCount without a matched request.
    /// </summary>
    internal sealed class WriteMultipleCoilsRequest : IRequestPayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.WriteMultipleCoils; } }
        public ushort StartingElement { get; set; }
        public ushort ElementCount { get; set; }
        public byte DataBytes { get; set; }
        public byte[] Values { get; set; }

        public override string ToString()
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Quantity 0x{5} ({6}), Byte count 0x{7} ({8}), {9}"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                ElementCount.ToString("X4"), ElementCount, DataBytes.ToString("X2"), DataBytes, GetFormattedValues());
        }

        /// <summary>
        /// Builds the same byte-by-byte coil ranges as the read coils response from this request's
        /// fields. Here the last-byte subtraction runs before the branch, which changes nothing
        /// when spaceHolder is 0: StartingElement 0 and ElementCount 16 give coils 8-1, then 16-9.
        /// </summary>
        private string GetFormattedValues()
        {
            var spaceHolder = (8 - (ElementCount % 8)) % 8;
            var coilNumber = StartingElement + 7 + 1;

            var sb = new StringBuilder();

            for (var i = 0; i < Values.Length; i++)
            {
                var byteBits = (Convert.ToString(Values[i], 2).PadLeft(8, '0')).Insert(4, " ");

                // Last byte
                if (i == Values.Length - 1)
                {
                    coilNumber -= spaceHolder;

                    if (spaceHolder > 0)
                    {
                        sb.Append(SH.Format(GT._("{0} space holder(s) and coils {1}-{2} ({3})"), spaceHolder, coilNumber, coilNumber - 7 + spaceHolder, byteBits));
                    }
                    else
                    {
                        sb.Append(SH.Format(GT._("coils {0}-{1} ({2})"), coilNumber, coilNumber - 7, byteBits));
                    }
                }
                else
                {
                    sb.Append(SH.Format(GT._("coils {0}-{1} ({2}), "), coilNumber, coilNumber - 7, byteBits));
                }

                coilNumber += 8;
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Function 0x0F response reporting the start and quantity written; matchedRequest is not used.
    /// </summary>
    internal sealed class WriteMultipleCoilsResponse : IResponsePayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.WriteMultipleCoils; } }
        public ushort StartingElement { get; set; }
        public ushort ElementCount { get; set; }

        public string GetFormattedText(IRequestPayload matchedRequest)
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), quantity 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                ElementCount.ToString("X4"), ElementCount);
        }
    }

    #endregion

    #region 16 (0x10) Write Multiple Registers

    /// <summary>
    /// Function 0x10 request: Values holds the register words to write, and DataBytes the byte
    /// count shown in the text.
    /// </summary>
    internal sealed class WriteMultipleRegistersRequest : IRequestPayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.WriteMultipleRegisters; } }
        public ushort StartingElement { get; set; }
        public ushort ElementCount { get; set; }
        public byte DataBytes { get; set; }
        public ushort[] Values { get; set; }

        public override string ToString()
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, Starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), Quantity 0x{5} ({6}), Byte count 0x{7} ({8}), {9}"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                ElementCount.ToString("X4"), ElementCount, DataBytes.ToString("X2"), DataBytes, GetFormattedValues());
        }

        /// <summary>
        /// Numbers the words from StartingElement + 1, exactly as the read register responses do.
        /// </summary>
        private string GetFormattedValues()
        {
            var sb = new StringBuilder(GT._("Register values "));
            var registerCount = Math.Max((int) StartingElement, StartingElement + 1);

            for (var i = 0; i < Values.Length; i++)
            {
                sb.Append(string.Format("{0}: 0x{1:X4} ({2})", registerCount++, Values[i], Values[i]));

                if (i != Values.Length - 1)
                    sb.Append(", ");
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Function 0x10 response reporting the start and quantity; it formats without the matched
    /// request.
    /// </summary>
    internal sealed class WriteMultipleRegistersResponse : IResponsePayload
    {
        public ModbusFunctionCodeEnum FunctionCode { get { return ModbusFunctionCodeEnum.WriteMultipleRegisters; } }
        public ushort StartingElement { get; set; }
        public ushort ElementCount { get; set; }

        public string GetFormattedText(IRequestPayload matchedRequest)
        {
            var adjustedStartingElement = Math.Max((int) StartingElement, StartingElement + 1);

            return SH.Format(GT._("{0}, starting address physical 0x{1} ({2}) and logical 0x{3} ({4}), quantity 0x{5} ({6})"),
                FunctionCode.GetLocalized(), StartingElement.ToString("X4"), StartingElement, adjustedStartingElement.ToString("X4"), adjustedStartingElement,
                ElementCount.ToString("X4"), ElementCount);
        }
    }

    #endregion

    #endregion
}
