/*
 * Builds one descriptor per ST elementary type and exports each static field under both
 * IIdentifiableTypeDescriptor and IStTypeDescriptor, so the same instance appears in both of the
 * manager's imported arrays. Fifteen numeric types get a NumericElementaryTypeDescriptor with a
 * minimum, a maximum and an integer flag, with the bounds stored as double. The eight time and
 * date types get a plain ElementaryTypeDescriptor with no range. The class is static and never
 * instantiated; MEF reads the fields directly.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.Compiler.STLib;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	public static class ElementaryTypeDescriptors
	{
		/// <summary>
		/// BOOL is treated as an integer range from 0 to 1.
		/// </summary>
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_BoolDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Bool, 0, 1, true);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_SintDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Sint, sbyte.MinValue, sbyte.MaxValue, true);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_IntDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Int, short.MinValue, short.MaxValue, true);
		/// <summary>
		/// The DINT bounds, -2147483648 and 2147483647, are exactly representable as double.
		/// </summary>
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_DintDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Dint, int.MinValue, int.MaxValue, true);
		/// <summary>
		/// Converted to double, long.MaxValue becomes 9223372036854775808 (2^63), so the stored
		/// LINT maximum is one above the real limit.
		/// </summary>
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_LintDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Lint, long.MinValue, long.MaxValue, true);
		/// <summary>
		/// BYTE and USINT share the range 0 to 255 but stay separate descriptors, because each
		/// carries its own type identifier.
		/// </summary>
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_ByteDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Byte, byte.MinValue, byte.MaxValue, true);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_UsintDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Usint, byte.MinValue, byte.MaxValue, true);
		/// <summary>
		/// WORD and UINT pair up the same way, as do DWORD and UDINT and LWORD and ULINT below.
		/// </summary>
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_WordDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Word, ushort.MinValue, ushort.MaxValue, true);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_UintDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Uint, ushort.MinValue, ushort.MaxValue, true);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_DwordDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Dword, uint.MinValue, uint.MaxValue, true);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_UdintDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Udint, uint.MinValue, uint.MaxValue, true);
		/// <summary>
		/// As a double, ulong.MaxValue rounds to 18446744073709551616 (2^64), which becomes the
		/// stored maximum for LWORD and ULINT.
		/// </summary>
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_LwordDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Lword, ulong.MinValue, ulong.MaxValue, true);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_UlintDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Ulint, ulong.MinValue, ulong.MaxValue, true);
		/// <summary>
		/// float.MinValue is the most negative finite float, about -3.4E+38, not the smallest
		/// positive one. The false flag marks REAL and LREAL as non-integer.
		/// </summary>
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_RealDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Real, float.MinValue, float.MaxValue, false);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_LrealDescriptor = new NumericElementaryTypeDescriptor(ElementaryType.Lreal, double.MinValue, double.MaxValue, false);
		/// <summary>
		/// From here on the descriptors are plain ElementaryTypeDescriptor objects, so they have no
		/// Range, IsInteger or GetNumberRange members.
		/// </summary>
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_TimeDescriptor = new ElementaryTypeDescriptor(ElementaryType.Time);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_LtimeDescriptor = new ElementaryTypeDescriptor(ElementaryType.Ltime);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_DateDescriptor = new ElementaryTypeDescriptor(ElementaryType.Date);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_LdateDescriptor = new ElementaryTypeDescriptor(ElementaryType.Ldate);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_TodDescriptor = new ElementaryTypeDescriptor(ElementaryType.Tod);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_LtodDescriptor = new ElementaryTypeDescriptor(ElementaryType.Ltod);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_DtDescriptor = new ElementaryTypeDescriptor(ElementaryType.Dt);
		[Export(typeof(IIdentifiableTypeDescriptor))]
		[Export(typeof(IStTypeDescriptor))]
		static IElementaryTypeDescriptor m_LdtDescriptor = new ElementaryTypeDescriptor(ElementaryType.Ldt);
	}
}
