/*
 * Implements the image type model for types built inside the IDE. RuntimeType holds the name,
 * declares the encode, decode and format operations each type must supply, and provides a helper
 * that decodes a value from bytes. NumericType adds a default value created once per instance,
 * signedness and integer flags, decimal conversions, and dispatch that hands a caller's struct the
 * type's CLR value type as a generic argument. The built-in instances are created during static
 * initialization and shared by every user.
 */
using System;
using System.Text;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
    /// <summary>
    /// The IDE's own implementation of the image type model: types made in the IDE (the built-in
    /// numeric types, enums, bit flags, transforms) rather than read from an image section.
    /// The static fields are the built-in native types, one instance each.
    /// </summary>
    public abstract class RuntimeType : ITypeDefinition<RuntimeType>
    {
        /// <summary>
        /// Static readonly fields, so each built-in type exists once and can be compared by
        /// reference.
        /// </summary>
        public static readonly UInt8Type UInt8 = new UInt8Type(CasePreservingIdentifier.Create("uint8"));
        public static readonly UInt16Type UInt16 = new UInt16Type(CasePreservingIdentifier.Create("uint16"));
        public static readonly UInt32Type UInt32 = new UInt32Type(CasePreservingIdentifier.Create("uint32"));
        public static readonly UInt64Type UInt64 = new UInt64Type(CasePreservingIdentifier.Create("uint64"));

        public static readonly Int8Type Int8 = new Int8Type(CasePreservingIdentifier.Create("int8"));
        public static readonly Int16Type Int16 = new Int16Type(CasePreservingIdentifier.Create("int16"));
        public static readonly Int32Type Int32 = new Int32Type(CasePreservingIdentifier.Create("int32"));
        public static readonly Int64Type Int64 = new Int64Type(CasePreservingIdentifier.Create("int64"));

        public static readonly Float32Type Float32 = new Float32Type(CasePreservingIdentifier.Create("float32"));
        public static readonly Float64Type Float64 = new Float64Type(CasePreservingIdentifier.Create("float64"));

        public static readonly BoolType Bool = new BoolType(CasePreservingIdentifier.Create("bool"));

        /// <summary>
        /// Only subclasses build instances, and each is fixed to the name it is given here.
        /// </summary>
        protected RuntimeType(IIdentifier name)
        {
            NameIdentifier = name;
        }

        public IIdentifier NameIdentifier { get; }

        public abstract int Size { get; }

        public abstract Value DefaultValue { get; }

        public abstract void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value);

        public abstract void EncodeData(Endianness kind, Span<byte> buffer, Value value);

        public abstract string FormatData(Value value);

        public abstract void FormatDataToBuffer(StringBuilder buffer, Value value);

        /// <summary>
        /// Explicit interface implementation: it returns this instance cast to the requested type,
        /// or null when this type is not one.
        /// </summary>
        TBaseImplementation ITypeDefinition.Unwrap<TBaseImplementation>() => this as TBaseImplementation;

        /// <summary>
        /// Null-safe: it yields null when no name identifier was given.
        /// </summary>
        public override string ToString() => NameIdentifier?.ToString();

        /// <summary>
        /// The value the type decodes from the given bytes; with no bytes, from Size zero bytes.
        /// </summary>
        protected static Value GetBlobValue(ITypeDefinition type, ReadOnlySpan<byte> data, Endianness kind)
        {
            // Empty input is replaced with Size zero bytes, so a type of Size 4 decodes from four
            // zero bytes. Decoding always starts at offset 0.
            if (data.IsEmpty)
                data = new byte[type.Size];
            type.DecodeData(kind, data, 0, out var value);
            return value;
        }
    }

    /// <summary>
    /// A built-in numeric type whose values are held as TClrType.
    /// </summary>
    public abstract class NumericType<TClrType> : RuntimeType, INumericType, IPrimitiveType<TClrType>
        where TClrType : unmanaged, IEquatable<TClrType>
    {
        private readonly Value m_DefaultValue;

        protected NumericType(IIdentifier name, TClrType defaultValue)
            : base(name)
        {
            // The default Value is built once in the constructor, and the same instance is
            // returned on every read.
            m_DefaultValue = Value.Create<TClrType>(null, this, defaultValue, 0);
        }

        public override Value DefaultValue => m_DefaultValue;

        public Type ClrType => typeof(TClrType);

        public abstract bool IsSigned { get; }

        public abstract bool IsInteger { get; }

        public abstract bool TryToDecimal(object typeValue, out decimal decimalValue);

        public abstract bool TryFromDecimal(decimal decimalValue, out object typeValue);

        /// <summary>
        /// The dispatcher receives TClrType as a generic argument, so its code is specialized per
        /// value type. Because it is passed by ref, any state it changes stays visible to the
        /// caller.
        /// </summary>
        public TResult DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher<TResult>
            => dispatcher.Dispatch<TClrType>(this);

        public void DispatchTo<TDispatcher>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher
            => dispatcher.Dispatch<TClrType>(this);
    }
}
