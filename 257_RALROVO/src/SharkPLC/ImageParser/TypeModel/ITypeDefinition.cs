using System;
using System.Text;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	/// <summary>
	/// Описывает тип данных элемента программы
	/// </summary>
	public interface ITypeDefinition
	{
		IIdentifier NameIdentifier { get; }

		/// <summary>
		/// Size in the same units as the field offsets.
		/// </summary>
		Int32 Size { get; }

		Value DefaultValue { get; }

		/// <summary>
		/// The value is read at valueOffset inside the buffer, using the byte order given by kind.
		/// </summary>
		void DecodeData(Endianness kind, ReadOnlySpan<Byte> buffer, Int32 valueOffset, out Value value);

		void EncodeData(Endianness kind, Span<Byte> buffer, Value value);

		string FormatData(Value value);

		void FormatDataToBuffer(StringBuilder buffer, Value value);

		/// <summary>
		/// Casts to the given implementation type. The constraint ties the type model to one
		/// implementation.
		/// </summary>
		TBaseImplementation Unwrap<TBaseImplementation>() where TBaseImplementation : class, ITypeDefinition<TBaseImplementation>;
	}

	/// <summary>
	/// The type model over one implementation: TBaseImplementation is the class that implements it.
	/// </summary>
	public interface ITypeDefinition<TBaseImplementation> : ITypeDefinition where TBaseImplementation : ITypeDefinition<TBaseImplementation>
	{
	}
} /* namespace RALROVO.SharkPLC.ImageParser.TypeModel */
