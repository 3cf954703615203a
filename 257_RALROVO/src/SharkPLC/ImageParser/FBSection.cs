/*
 * Reads a function-block type section and turns it into a class-like composite type. After the
 * parent UID, which takes the type UID slot, come optional VMT UID and count fields for fields,
 * methods, interfaces and initializers. The tables follow: 20 bytes per field, 12 per method, 4
 * per interface and 8 per initializer, with the default value after them. SecondPass reads the
 * tables and resolves the parent and VMT, ThirdPass parses the default, and OnChildAdded adds exec
 * children as methods. A value is an array with the parent's value first, if there is a parent,
 * and then one entry per field. It is decoded and encoded at each field's offset and formatted as
 * "{base__=…,name=…}".
 */
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    ///  Proxies parsed FunctionBlock sections.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("FCB, name = {Name}, meta = {Metadata}, flag = {Flag}, init = {DefaultValue}")]
    public class FBSection : DataTypeSection, IClassTypeDefinition
    {
        #region IClassTypeDefinition Members

        /// <summary>
        /// A missing parent gives null; a parent that is not an IClassTypeDefinition makes the cast
        /// throw.
        /// </summary>
        IClassTypeDefinition IClassTypeDefinition.BaseClass => (IClassTypeDefinition)ParentFB;

        IEnumerable<FieldRecord> IClassTypeDefinition.Fields
        {
            get { return from @field in Fields select @field.FieldRecord; }
        }

        #endregion

        internal bool IsParentUidPresent
        {
            get
            {
                return IsTypeUidPresent;
            }
        }
        internal bool IsVmtUidPresent
        {
            get
            {
                return (this.MagicToken & 0x20) > 0;
            }
        }
        internal bool IsNrFieldsPresent
        {
            get
            {
                return (this.MagicToken & 64) > 0;
            }
        }
        internal bool IsNrMethodsPresent
        {
            get
            {
                return (this.MagicToken & 0x80) > 0;
            }
        }
        internal bool IsNrInterfacesPresent
        {
            get
            {
                return (this.MagicToken & 0x100) > 0;
            }
        }
        internal bool IsNrInitializersPresent
        {
            get
            {
                return (this.MagicToken & 0x200) > 0;
            }
        }
        internal int ParentUidOffset
        {
            get { return TypeUidOffset; }
        }
        internal int VmtUidOffset
        {
            get { return this.ParentUidOffset + (IsParentUidPresent ? 4 : 0); }
        }
        internal int NrFieldsOffset
        {
            get { return this.VmtUidOffset + (IsVmtUidPresent ? 4 : 0); }
        }
        internal int NrMethodsOffset
        {
            get { return this.NrFieldsOffset + (IsNrFieldsPresent ? 4 : 0); }
        }
        internal int NrInterfacesOffset
        {
            get { return this.NrMethodsOffset + (IsNrMethodsPresent ? 4 : 0); }
        }
        internal int NrInitializersOffset
        {
            get { return this.NrInterfacesOffset + (IsNrInterfacesPresent ? 4 : 0); }
        }
        internal override int DefaultValueOffset
        {
            get
            {
                // Example: 2 fields, 1 method, 0 interfaces and 3 initializers put the default at
                // NrInitializersOffset + 4 + 40 + 12 + 0 + 24 = NrInitializersOffset + 80.
                return this.NrInitializersOffset + 4
                + (GetSint32OrDefault(IsNrFieldsPresent, NrFieldsOffset, 0) * 20)
                + (GetSint32OrDefault(IsNrMethodsPresent, NrMethodsOffset, 0) * 12)
                + (GetSint32OrDefault(IsNrInterfacesPresent, NrInterfacesOffset, 0) * 4)
                + (GetSint32OrDefault(IsNrInitializersPresent, NrInitializersOffset, 0) * 8);
            }
        }

        public IList<FieldDescriptor> Fields
        {
            get { return m_Fields; }
            private set { m_Fields = value; }
        }

        IList<FieldDescriptor> m_Fields;

        List<MethodDescriptor> m_Methods = new List<MethodDescriptor>();
        List<ExecSection> m_MethodsImpl = new List<ExecSection>();

        IList<MethodDescriptor> m_MethodsRO;

        public IList<MethodDescriptor> Methods => m_MethodsRO;

        IList<ExecSection> m_MethodsImplRO;

        public IList<ExecSection> MethodsImpl => m_MethodsImplRO;

        IList<InterfaceSection> m_Interfaces;

        public IList<InterfaceSection> Interfaces
        {
            get { return m_Interfaces; }
            private set { m_Interfaces = value; }
        }

        DataTypeSection m_ParentFB;

        public DataTypeSection ParentFB
        {
            get { return m_ParentFB; }
            private set { m_ParentFB = value; }
        }

        VariableSection m_VMT;

        public VariableSection VMT
        {
            get { return m_VMT; }
            private set { m_VMT = value; }
        }

        internal override void SecondPass()
        {
            base.SecondPass();

            var nrFields = GetSint32OrDefault(IsNrFieldsPresent, NrFieldsOffset, 0);
            var nrMethods = GetSint32OrDefault(IsNrMethodsPresent, NrMethodsOffset, 0);
            var nrInterfaces = GetSint32OrDefault(IsNrInterfacesPresent, NrInterfacesOffset, 0);

            // The tables start 4 bytes after the initializer count slot, whether or not that count
            // is present.
            var methodsOffs = this.NrInitializersOffset + 4;
            var fields = new List<FieldDescriptor>();
            for (var i = 0; i < nrFields; i++)
            {
                // Field record layout: name offset at +0, type UID at +4, byte offset at +8, flags
                // at +12 and metadata at +16.
                var name = Image.GetNameForOffset(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, methodsOffs));
                var type = (DataTypeSection)Image.GetSectionForUID(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, methodsOffs + 4));
                var offs = GenericBitConverter.ReadInt32(this.Endianness, this.ImageSection, methodsOffs + 8);
                var flags = Section.ParseFlags(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, methodsOffs + 12));
                var metadata = (Metadata)(uint)GenericBitConverter.ReadInt32(this.Endianness, this.ImageSection, methodsOffs + 16);
                var descr = new FieldDescriptor(name, offs, type, flags, metadata);

                fields.Add(descr);

                methodsOffs += 20;
            }
            for (var i = 0; i < nrMethods; i++)
            {
                var name = Image.GetNameForOffset(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, methodsOffs + 0));
                var type = (MethodPrototypeSection)Image.GetSectionForUID(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, methodsOffs + 4));
                var exec = (ExecSection)Image.GetSectionForUID(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, methodsOffs + 8));

                // A method whose prototype is the same object as one already listed is skipped, so
                // the first descriptor for a prototype stays.
                var found = false;
                foreach (var method in m_Methods)
                {
                    if (type == method.Prototype)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    m_Methods.Add(new MethodDescriptor(name, type, exec));
                }

                methodsOffs += 12;
            }

            var interfaces = new List<InterfaceSection>();
            for (var i = 0; i < nrInterfaces; i++)
            {
                // Each interface entry is a single 4-byte section UID.
                var curInterface = (InterfaceSection)Image.GetSectionForUID(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, methodsOffs));
                interfaces.Add(curInterface);

                methodsOffs += 4;
            }

            // These read-only views wrap the live lists, so later additions from OnChildAdded are
            // visible.
            this.m_MethodsImplRO = m_MethodsImpl.AsReadOnly();
            this.m_MethodsRO = m_Methods.AsReadOnly();

            this.Interfaces = interfaces.AsReadOnly();
            this.Fields = fields.AsReadOnly();

            // UID 0 is used for an absent parent or VMT.
            this.ParentFB = (DataTypeSection)Image.GetSectionForUID(GetUint32OrDefault(this.IsParentUidPresent, ParentUidOffset, 0));
            this.VMT = (VariableSection)Image.GetSectionForUID(GetUint32OrDefault(this.IsVmtUidPresent, VmtUidOffset, 0));
        }

        internal override void ThirdPass()
        {
            if (IsDefaultValuePresent)
            {
                Value value;
                // DefaultValueOffset depends on the table counts, so the layout read in the header
                // decides where the default is parsed.
                ParseData(this.Endianness, this.ImageSection, this.DefaultValueOffset, out value);

                DefaultValue = value;
            }
        }

        /// <summary>
        /// Every exec child goes into MethodsImpl; a descriptor is added only when none already
        /// points to that same exec section.
        /// </summary>
        internal override void OnChildAdded(ProgramPartSection child)
        {
            base.OnChildAdded(child);

            if (child is ExecSection)
            {
                var execution = (ExecSection)child;
                this.m_MethodsImpl.Add(execution);

                foreach (var method in this.m_Methods)
                {
                    if (method.Exec == execution)
                        return;
                }
                this.m_Methods.Add(new MethodDescriptor(execution.Name, (MethodPrototypeSection)execution.Prototype, execution));
            }
        }

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
        {
            var parent = ParentFB;
            var fields = Fields;
            // One slot per field plus one for the parent; with 3 fields and a parent the array has
            // 4 entries, and the parent's is at index 0.
            var fieldValues = new Value[fields.Count + (parent == null ? 0 : 1)];
            var fieldIndex = 0;

            if (parent != null)
                parent.DecodeData(kind, buffer, valueOffset, out fieldValues[fieldIndex++]);

            for (int i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                var type = field.Type;

                // Each field is decoded from a slice at its offset; its absolute position is
                // valueOffset + field.Offset.
                type.DecodeData(kind, buffer.Slice(field.Offset), valueOffset + field.Offset, out fieldValues[fieldIndex++]);
            }

            value = Value.Create(fieldValues, this, null, valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
        {
            var parent = ParentFB;
            var fields = Fields;
            // SubData must have the layout DecodeData builds: the parent's value first, if there
            // is a parent, then the fields in order.
            var fieldValues = (Value[])value.SubData;
            var index = 0;

            if (parent != null)
            {
                var val = fieldValues[index++];
                // The parent part is encoded through the stored value's own type, from the start
                // of the buffer.
                val.Type.EncodeData(kind, buffer, val);
            }


            for (int i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                var val = fieldValues[index++];
                val.Type.EncodeData(kind, buffer.Slice(field.Offset), val);
            }
        }

        public override string FormatData(Value val)
        {
            var buff = new StringBuilder();
            FormatDataToBuffer(buff, val);
            return buff.ToString();
        }

        public override void FormatDataToBuffer(StringBuilder buffer, Value value)
        {
            // Example output: "{base__={a=1},b=2}", with a comma only between entries.
            bool hasParent = ParentFB != null;

            var fieldIndex = 0;

            buffer.Append('{');
            if (hasParent)
            {
                buffer.Append("base__=");
                this.ParentFB.FormatDataToBuffer(buffer, value.SubData[fieldIndex]);
                if (this.Fields.Count > 0)
                {
                    buffer.Append(",");
                }
                fieldIndex++;
            }
            for (var i = 0; i < this.Fields.Count; i++)
            {
                if (i != 0)
                {
                    buffer.Append(",");
                }
                // Field names are written in lowercase.
                buffer.Append(this.Fields[i].Name.ToLowerInvariant());
                buffer.Append("=");
                this.Fields[i].Type.FormatDataToBuffer(buffer, value.SubData[fieldIndex]);
                fieldIndex++;
            }
            buffer.Append('}');
        }

        public override object Clone()
        {
            // The clone starts with empty method lists of its own.
            var clone = (FBSection)base.Clone();
            clone.m_Methods = new List<MethodDescriptor>();
            clone.m_MethodsImpl = new List<ExecSection>();

            return clone;
        }
    }
}
