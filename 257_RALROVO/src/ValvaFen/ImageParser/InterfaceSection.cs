/*
 * Decodes an interface type section. Bits of the magic token mark which optional 4-byte fields
 * follow the type UID offset: parent UID, VMT UID and method count. Each field's offset moves by 4
 * when the one before it is present. SecondPass, run after every section has been added to the
 * image, resolves method names through the header's offset table, and resolves prototypes, parent
 * and VMT by UID. Decoding a value yields a zero placeholder, and encoding is not supported.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.ImageParser
{
    [DebuggerDisplay("INT, name = {Name}, meta = {Metadata}, flag = {Flag}")]
    public class InterfaceSection : DataTypeSection
    {
        List<MethodDescriptor> m_Methods;
        /// <summary>
        /// Read-only view of m_Methods, null until SecondPass builds both.
        /// </summary>
        IList<MethodDescriptor> m_MethodsRO;

        InterfaceSection m_Parent;
        VariableSection m_VMT;

        internal bool IsParentUidPresent
        {
            //(1 << IID | 1 << VMT | 1 << NrMethods | 1 << RefPrototype | 1 << RefParanetInterface ) 
            get { return (MagicToken & (1 << 4)) != 0; }
        }
        internal bool IsVmtUidPresent
        {
            get { return (MagicToken & (1 << 5)) != 0; }
        }
        internal bool IsNrMethodsPresent
        {

            get { return ((MagicToken & (1 << 7)) != 0); }
        }
        internal int ParentUidOffset
        {
            get { return TypeUidOffset; }
        }
        internal int VmtUidOffset
        {
            get
            {
                // For example, with TypeUidOffset 20 and a parent present, the VMT UID is at 24,
                // and with the VMT also present the method count is at 28.
                return ParentUidOffset + (IsParentUidPresent ? 4 : 0);
            }
        }
        internal int NrMethodsOffset
        {
            get { return VmtUidOffset + (IsVmtUidPresent ? 4 : 0); }
        }

        public IList<MethodDescriptor> Methods
        {
            get
            {
                return m_MethodsRO;
            }
        }

        public InterfaceSection Parent
        {
            get
            {
                return m_Parent;
            }
            private set
            {
                m_Parent = value;
            }
        }

        public VariableSection VMT
        {
            get
            {
                return m_VMT;
            }
            private set
            {
                m_VMT = value;
            }
        }

        internal override void SecondPass()
        {
            base.SecondPass();
            // Without bit 7 the count is 0, so no method entries are read. Entries start in the
            // word after the count field.
            var sint32 = GetSint32OrDefault(IsNrMethodsPresent, NrMethodsOffset, 0);
            var idx = NrMethodsOffset + 4;
            m_Methods = new List<MethodDescriptor>();
            for (uint i = 0; i < sint32; i++)
            {
                // Each method entry is 12 bytes long: a name offset at +0 and a prototype UID at
                // +4. The remaining 4 bytes are not read here.
                var methodName = Image.GetNameForOffset(GenericBitConverter.ReadUInt32(Endianness, ImageSection, idx));
                // An unknown or zero UID yields null, but a UID that resolves to another section
                // kind makes this cast throw.
                var proto = (MethodPrototypeSection)Image.GetSectionForUID(GenericBitConverter.ReadUInt32(Endianness, ImageSection, idx + 4));
                // The implementing ExecSection is left null, so the descriptor's Metadata reports
                // Virtual.
                var desc = new MethodDescriptor(methodName, proto, null);
                m_Methods.Add(desc);
                idx += 12;
            }
            m_MethodsRO = m_Methods.AsReadOnly();
            // An absent field gives UID 0, which GetSectionForUID maps to null, so Parent and VMT
            // stay null.
            Parent = (InterfaceSection)Image.GetSectionForUID(GetUint32OrDefault(IsParentUidPresent, ParentUidOffset, 0));
            VMT = (VariableSection)Image.GetSectionForUID(GetUint32OrDefault(IsVmtUidPresent, VmtUidOffset, 0));
        }
        internal override void ThirdPass()
        {
        }

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
        {
            value = Value.Create<long>( null, this, 0, valueOffset );
        }
        public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
        {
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
