using System;
using System.Collections.Generic;
using System.Text;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
    /// <summary>
    /// Written from its callers (the user dataset's type composition): the type of a dataset node whose
    /// definition could not be resolved. It holds no bytes; its value is the invalid value. <see cref="Instance"/> is
    /// the shared placeholder the composition compares against.
    /// </summary>
    public sealed class UnresolvedTypeDefinition : RuntimeType
    {
        public static readonly UnresolvedTypeDefinition Instance = new(CasePreservingIdentifier.Create("unresolved"));

        public UnresolvedTypeDefinition(IIdentifier name) : base(name) { }

        public override int Size => 0;

        public override Value DefaultValue => Value.InvalidValue;

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value) => value = Value.InvalidValue;

        public override void EncodeData(Endianness kind, Span<byte> buffer, Value value) { }

        public override string FormatData(Value value) => "?";

        public override void FormatDataToBuffer(StringBuilder buffer, Value value) => buffer.Append('?');
    }

    /// <summary>
    /// Written from its caller (the dataset's derived type): a named type with the layout and values of its
    /// underlying type.
    /// </summary>
    public sealed class DerivedRuntimeType : RuntimeType, IDerivedTypeDefinition
    {
        public DerivedRuntimeType(IIdentifier name, ITypeDefinition baseType) : base(name)
        {
            BaseType = baseType ?? throw new ArgumentNullException(nameof(baseType));
        }

        public ITypeDefinition BaseType { get; }

        public override int Size => BaseType.Size;

        public override Value DefaultValue => BaseType.DefaultValue;

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value) => BaseType.DecodeData(kind, buffer, valueOffset, out value);

        public override void EncodeData(Endianness kind, Span<byte> buffer, Value value) => BaseType.EncodeData(kind, buffer, value);

        public override string FormatData(Value value) => BaseType.FormatData(value);

        public override void FormatDataToBuffer(StringBuilder buffer, Value value) => BaseType.FormatDataToBuffer(buffer, value);
    }

    /// <summary>
    /// Written from its caller (the dataset's struct type): a structure of fields at their byte offsets, its
    /// size the end of its last field; its value holds one sub-value per field in field order, read and written as the
    /// image's structure sections read and write theirs.
    /// </summary>
    public sealed class StructRuntimeType : RuntimeType, IStructTypeDefinition
    {
        private readonly FieldRecord[] m_Fields;
        private readonly Value m_DefaultValue;

        public StructRuntimeType(IIdentifier name, IEnumerable<FieldRecord> fields, ReadOnlySpan<byte> defaultValue, Endianness defaultValueKind)
            : base(name)
        {
            m_Fields = new List<FieldRecord>(fields).ToArray();
            foreach (var field in m_Fields)
                Size = Math.Max(Size, field.Offset + field.Type.Size);
            m_DefaultValue = GetBlobValue(this, defaultValue, defaultValueKind);
        }

        public IEnumerable<FieldRecord> Fields => m_Fields;

        public override int Size { get; }

        public override Value DefaultValue => m_DefaultValue;

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
        {
            var subValues = new Value[m_Fields.Length];
            for (var i = 0; i < m_Fields.Length; i++)
                m_Fields[i].Type.DecodeData(kind, buffer.Slice(m_Fields[i].Offset), valueOffset + m_Fields[i].Offset, out subValues[i]);
            value = Value.Create(subValues, this, null, valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
        {
            for (var i = 0; i < m_Fields.Length; i++)
                m_Fields[i].Type.EncodeData(kind, buffer.Slice(m_Fields[i].Offset), value.SubData[i]);
        }

        public override string FormatData(Value value)
        {
            var buffer = new StringBuilder();
            FormatDataToBuffer(buffer, value);
            return buffer.ToString();
        }

        public override void FormatDataToBuffer(StringBuilder buffer, Value value)
        {
            buffer.Append('(');
            for (var i = 0; i < m_Fields.Length; i++)
            {
                if (i != 0)
                    buffer.Append(',');
                buffer.Append(m_Fields[i].Name.ToLowerInvariant()).Append('=');
                m_Fields[i].Type.FormatDataToBuffer(buffer, value.SubData[i]);
            }
            buffer.Append(')');
        }
    }
}
