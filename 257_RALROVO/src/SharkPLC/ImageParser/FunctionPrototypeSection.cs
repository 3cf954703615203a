/*
 * Reads a function or program prototype section: an optional return type UID, an optional flag, a
 * parameter count, 16-byte parameter records and then variable-length default-value blobs.
 * SecondPass builds the parameter list and resolves the return type. ThirdPass walks the records
 * again, parses a default for each parameter whose name word has its top bit set, and stores it
 * back into the same list, so it needs SecondPass first. As a data type, a prototype decodes to a
 * constant zero and formats as empty text.
 */
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Proxies parsed FunctionPrototype/ProgramPrototype sections.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("PRT, name = {Name}, meta = {Metadata}, flag = {Flag}")]
    public class FunctionPrototypeSection : DataTypeSection
    {
        DataTypeSection m_ReturnType;

        public DataTypeSection ReturnType
        {
            get
            {
                return m_ReturnType;
            }
            protected set { m_ReturnType = value; }
        }

        IList<ParameterDescriptor> m_Parameters;

        public IList<ParameterDescriptor> Parameters
        {
            get { return m_Parameters; }
            protected set { m_Parameters = value; }
        }

        public int Flags { get; protected set; }



        internal virtual bool IsReturnTypeUidPresent
        {
            get
            {
                return IsTypeUidPresent;
            }
        }
        internal virtual bool IsFlagPresent
        {
            get { return false; }
        }
        internal virtual bool IsNrParamPresent
        {
            get
            {
                // Bit 0x80 of the magic token marks the parameter count as present.
                return (this.MagicToken & 128) > 0;
            }
        }
        internal virtual int ReturnTypeUidOffset
        {
            get { return this.TypeUidOffset; }
        }
        internal virtual int FlagOffset
        {
            get { return this.ReturnTypeUidOffset + (IsReturnTypeUidPresent ? 4 : 0); }
        }
        internal int NrParamOffset
        {
            get { return this.FlagOffset + (IsFlagPresent ? 4 : 0); }
        }

        internal override void SecondPass()
        {
            base.SecondPass();

            var nrParameters = GetSint32OrDefault(IsNrParamPresent, NrParamOffset, 0);
            var paramOffs = NrParamOffset + 4;
            var parameters = new List<ParameterDescriptor>();
            for (var i = 0; i < nrParameters; i++)
            {
                // The low 28 bits of the first word are the name offset; the top bit flags a
                // default value.
                var dword = GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, paramOffs);
                var name = Image.GetNameForOffset(dword & 0x0fffffff);
                var type = (DataTypeSection)Image.GetSectionForUID(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, paramOffs + 4));
                var flags = Section.ParseFlags(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, paramOffs + 8));
                var metadata = (Metadata)(uint)(GenericBitConverter.ReadInt32(this.Endianness, this.ImageSection, paramOffs + 12));
                // Parameter record layout: name word at +0, type UID at +4, flags at +8 and
                // metadata at +12.
                var desc = new ParameterDescriptor(name, type, flags, metadata);
                parameters.Add(desc);

                if ((dword & 0x80000000) > 0) // contains default value
                {
                    var valSize = GenericBitConverter.ReadInt32(this.Endianness, this.ImageSection, this.NrParamOffset + 4 + (nrParameters * 4 * 4));

                }
                paramOffs += (4 * 4);
            }

            // Keeps a writable reference to the same list, so ThirdPass can replace entries while
            // Parameters stays a read-only view of it.
            m_ParametersWr = parameters;
            this.Parameters = parameters.AsReadOnly();
            // With no flag field present, Flags is 0.
            this.Flags = GetSint32OrDefault(IsFlagPresent, FlagOffset, 0);

            // The return type is resolved only when a type UID is referenced; otherwise it stays
            // null.
            if (ReferencedTypeUid != null)
                ReturnType = (DataTypeSection)Image.GetSectionForUID(ReferencedTypeUid.Value);
        }

        IList<ParameterDescriptor> m_ParametersWr;

        internal override void ThirdPass()
        {
            var nrParameters = GetSint32OrDefault(IsNrParamPresent, NrParamOffset, 0);
            var indexPoff = NrParamOffset + 4;
            // Defaults start after all the parameter records; with 3 parameters that is
            // NrParamOffset + 4 + 48.
            var filePoff = NrParamOffset + 4 + (nrParameters * 4 * 4);
            for (var i = 0; i < nrParameters; i++)
            {
                var dword = GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, indexPoff);

                if ((dword & 0x80000000) > 0) // contains default value
                {
                    var desc = Parameters[i];
                    // Each blob is a 4-byte size and then the data; a size of 2 moves filePoff
                    // forward by 6. Parameters without a default use no blob space.
                    var valSize = GenericBitConverter.ReadInt32(this.Endianness, this.ImageSection, filePoff);

                    Value val;
                    desc.Type.ParseData(this.Endianness, this.ImageSection, filePoff + 4, out val);

                    desc.InitVal = val;
                    // The updated descriptor is written back at the same index, so Parameters
                    // shows the InitVal.
                    m_ParametersWr[i] = desc;

                    filePoff += 4 + valSize;
                }
                indexPoff += (4 * 4);
            }
        }

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
        {
            // The buffer is not read; every value decodes as a long zero at the given offset.
            value = Value.Create<long>(null, this, 0, valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
        {
            // Prototype values cannot be encoded, so this always throws NotSupportedException.
            throw new NotSupportedException();
        }

        public override string FormatData(Value val)
        {
            return "";
        }

        public override void FormatDataToBuffer(StringBuilder buffer, Value value)
        {

        }
    }
}
