/*
 * Describes a bit-flags type as stored in the project and compiles it into a type definition.
 * BitFlag holds one flag's bit offset, bit length, name and type reference, written as three
 * attributes plus a nested object. BitFlagTypeParameters holds the flag list and an optional fixed
 * byte size, where -1 means none. ComposeType resolves each flag's type through the builder and
 * reports any mismatch as a diagnostic. It then sizes the type from the highest bit any flag
 * reaches and returns a BitFlagsType, or the unresolved placeholder if any error was raised.
 */
using System;
using System.Linq;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
	[SerializationGuid("DA16EABB-9C03-47CD-82C6-27AF86745A0C")]
	public struct BitFlag : IRalrovoSerializable
	{
		/// <summary>
		/// Chaining to this() clears Name and Type to their defaults before the offset and length
		/// are assigned, which a struct constructor needs.
		/// </summary>
		public BitFlag(int bitOffset, int bitLength) : this()
			=> (BitOffset, BitLength) = (bitOffset, bitLength);
		
		public int BitOffset;
		public int BitLength;
		public string Name;
		public TypeReference Type;

		public string DefaultName => "bitFlag";

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(typeof(BitFlag));

		public void ReadFrom(IReader reader)
		{
			// Reads the same namespace and attribute names that WriteTo writes, so the two methods
			// must be changed together.
			BitOffset = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/shark-ide-2", "BitOffset");
			BitLength = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/shark-ide-2", "BitLength");
			Name      = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "Name");
			Type      = reader.ReadObject<TypeReference>("http://dev.jalmedor.eu/shark-ide-2", "Type");
		}
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/shark-ide-2", "BitOffset", BitOffset);
			writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/shark-ide-2", "BitLength", BitLength);
			writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/shark-ide-2", "Name", Name);
			writer.WriteObject("http://dev.jalmedor.eu/shark-ide-2", "Type", Type);
		}
	}
	
	[SerializationGuid("8F0D1A12-2432-46C0-BB70-786AB3C0D10A")]
	public class BitFlagTypeParameters : TypeParametersBase
	{
		public int FixedSize;
		public BitFlag[] Flags;

		public override TypeKind Kind => TypeKind.BitFlags;
		public override string DefaultName => "bitRecordsTypeNode";
		
		public override ITypeDefinition ComposeType<TBuilder>(TypeNode owner, TBuilder builder)
		{
			var nameIdentifier = CasePreservingIdentifier.Create(owner.Name);
			var maxBit = 0;
			
			var flags = new BitFlagRecord[Flags.Length];
			var hasErrors = false;
			for (var i = 0; i < Flags.Length; i++)
			{
				var hasError = false;
				var flag = Flags[i];
				// maxBit holds the exclusive end bit, so offset 12 with length 4 gives 16. It is
				// updated before validation, so flags that fail still count toward the size.
				maxBit = Math.Max(flag.BitOffset + flag.BitLength, maxBit);
				
				// This is a guard against malformed input. We assert that the flag type is of primitive type,
				// that it exists and that it is large enough to contain all the bits from the flag.
				if (!(builder.TryResolveType(flag.Type, out ITypeDefinition flagTypeDef, out var typeSym)
				      && flagTypeDef.GetBaseType() is IPrimitiveType primitiveType))
				{
					flagTypeDef = UnresolvedTypeDefinition.Instance;
					builder.Error(DiagnosticTarget.Member(owner.Name, flag.Name), SH.Format(GT._("Cannot resolve primitive type for flag {0}."), flag.Name));
					hasErrors = hasError = true;
				}
				else
				{
					primitiveType = (IPrimitiveType)flagTypeDef.GetBaseType();
					// The primitive size is in bytes and is turned into bits, so a 2-byte type
					// gives 16. A shorter bit length only warns and the flag is still kept; a
					// longer one is an error.
					var flagTypeSize = primitiveType.Size * 8;

					if (flag.BitLength < flagTypeSize)
						builder.Warning(DiagnosticTarget.Member(owner.Name, flag.Name), SH.Format(GT._("Bit length of '{0}' is smaller than the size of type '{1}', (expected '{2}')."), flag.BitLength, primitiveType.NameIdentifier.OptEscapedValue, flagTypeSize));
					else if (flag.BitLength > flagTypeSize)
					{
						builder.Error(DiagnosticTarget.Member(owner.Name, flag.Name), SH.Format(GT._("Bit length of '{0}' is larger than is required to hold the type '{1}', (expected '{2}')."), flag.BitLength, primitiveType.NameIdentifier.OptEscapedValue, flagTypeSize));
						hasErrors = hasError = true;
					}
				}

				// A flag with an error leaves its slot unset. Because hasErrors is then true, the
				// whole array is discarded at the end.
				if (!hasError)
				{
					flags[i] = new BitFlagRecord(flag.BitOffset, flag.BitLength, flag.Name, flagTypeDef);
				}
			}

			// Rounds bits up to whole bytes: maxBit 9 gives (9+7)>>3 = 2, and maxBit 16 also gives
			// 2. An empty flag list gives 0.
			var calculatedSize = maxBit > 0
					? ((maxBit + 7) >> 3)
					: 0;
			
			var fixedSize      = FixedSize;
			// With -1 the computed size is used. Otherwise the fixed size may be larger than
			// needed, but it must not be smaller than the computed size.
			if (fixedSize == -1)
				fixedSize = calculatedSize;
			else
			{
				// Check that forced type fits actual mapped flags
				if (calculatedSize > fixedSize)
				{
					builder.Error(DiagnosticTarget.Type(owner.Name), GT._("Flags are mapped outside of the fixed bounds"));
					hasErrors = true;
				}
			}

			// One error anywhere, in a flag or in the bounds check, turns the whole type into the
			// unresolved placeholder.
			return hasErrors
				? UnresolvedTypeDefinition.Instance
				: new BitFlagsType(nameIdentifier, flags, fixedSize);
		}
		
		public override void ReadFrom(IReader reader)
		{
			// A missing FixedSize attribute reads as -1, which pairs with WriteTo leaving it out
			// when unset.
			FixedSize = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", nameof(FixedSize), -1);
			Flags     = reader.ReadListOfObjects<BitFlag>("http://dev.jalmedor.eu/shark-ide-2", nameof(Flags), "BitFlag").ToArray();
		}
		
		public override void WriteTo(IWriter writer)
		{
			writer.WriteListOfObjects<BitFlag>("http://dev.jalmedor.eu/shark-ide-2", nameof(Flags), "BitFlag", Flags);

			// Skipping -1 keeps the stored form minimal, and ReadFrom restores -1 from the missing
			// attribute.
			if (FixedSize != -1)
				writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/shark-ide-2", nameof(FixedSize), FixedSize);
		}
	}
}
