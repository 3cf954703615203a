/*
 * Builds dotted full names and single names for image sections and member descriptors. A full name
 * climbs ParentSection links up to the root section. The root's name is left out of the full name
 * and is what GetModuleName returns, and segments run root first. Plain names are Name as it
 * stands, and canonical names are its invariant lower-case form. The remaining methods test
 * Metadata bits.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Text;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.Utilities
{
	public static class NameHelper
	{
		[ThreadStatic]
		public static char[] m_FullNameBuffer;
		[ThreadStatic]
		private static string[] m_FullNameArrayBuffer;

		public static string GetStFullName(this ProgramPartSection section)
		{
			return GetStFullName(section, false);
		}

		public static string GetStFullNameEscaped(this ProgramPartSection section)
		{
			return GetStFullName(section, true);
		}

		public static string GetStFullName(this ProgramPartSection section, bool escape)
		{
			var names = GetStFullNameSegments(section, out var nameTextLength);

			// The segment list is empty when the section is the root itself.
			if (names.IsEmpty)
				return String.Empty;

			if (names.Length == 1 && !escape)
				return names[0];

			// The length is the segment text, plus two '$' per segment when escaping, plus one dot
			// between segments. For example, A and BC escaped give 3 + 4 + 1 = 8 characters,
			// written as $A$.$BC$.
			var totalLength = nameTextLength + (escape ? 2 * names.Length : 0) + names.Length - 1;

			char[] sharedArray = null;

			// Under 128 chars the stack is used; otherwise a pooled array, which may be larger, is
			// rented and then returned after the string is made.
			Span<char> buffer = totalLength < 128 ?
				stackalloc char[128] :
				(sharedArray = ArrayPool<char>.Shared.Rent(totalLength));

			var index = 0;
			for (var i = 0; i < names.Length; i++)
			{
				if (i > 0)
					buffer[index++] = '.';
				if (escape)
					buffer[index++] = '$';
				names[i].AsSpan().CopyTo(buffer.Slice(index));
				index += names[i].Length;
				if (escape)
					buffer[index++] = '$';
			}

			var slice = buffer.Slice(0, index);
			var result = slice.ToString();

			if (sharedArray != null)
				ArrayPool<char>.Shared.Return(sharedArray);

			return result;
		}

		/// <summary>
		/// Stores names from the end of the shared array backwards while climbing, so the returned
		/// tail reads root first. For example, for root, A, B started at B, B goes to slot 7 and A
		/// to slot 6, and slots 6 and 7 are returned.
		/// </summary>
		private static ReadOnlySpan<string> GetStFullNameSegments(ProgramPartSection section, out int textLength)
		{
			var buffer = m_FullNameArrayBuffer ?? (m_FullNameArrayBuffer = new string[8]);
			var filled = 0;
			textLength = 0;
			for (; ; section = section.ParentSection)
			{
				if (section.ParentSection == null)
					return buffer.AsSpan(buffer.Length - filled);

				// A full array holds only live entries, so copying it into the upper half of one
				// twice as long keeps them at the end in the same order.
				if (filled == buffer.Length)
				{
					var newBuffer = new string[filled * 2];
					buffer.CopyTo(newBuffer.AsSpan(filled));
					buffer = m_FullNameArrayBuffer = newBuffer;
				}

				var text = GetStName(section);
				buffer[buffer.Length - filled++ - 1] = text;
				textLength += text.Length;
			}
		}

		public static string[] GetStFullNameArray(this ProgramPartSection section)
		{
			// ToArray copies out of the shared array, so later calls on this thread can't change
			// the result.
			return GetStFullNameSegments(section, out _).ToArray();
		}

		public static string GetStCanonicalFullName(this ProgramPartSection section)
		{
			return GetStCanonicalFullName(section, false);
		}


		public static string GetStCanonicalFullNameEscaped(this ProgramPartSection section)
		{
			return GetStCanonicalFullName(section, true);
		}

		public static string GetStCanonicalFullName(this ProgramPartSection section, bool escape)
		{
			var sb = new StringBuilder();
			// Set once a segment is in the builder, so that a dot is prepended before the next,
			// outer segment goes in.
			var first = false;
			for (; ; section = section.ParentSection)
			{
				if (section.ParentSection == null)
					return sb.ToString();

				if (first)
					sb.Insert(0, ".");
				if (escape)
					sb.Insert(0, '$');
				sb.Insert(0, GetStCanonicalName(section));
				if (escape)
					sb.Insert(0, '$');
				first = true;
			}
		}

		public static string[] GetStCanonicalFullNameArray(this ProgramPartSection section)
		{
			var result = new List<string>(10);
			for (; ; section = section.ParentSection)
			{
				if (section.ParentSection == null)
					return result.ToArray();

				// Inserting at the front puts names root first; a root section gives an empty
				// array.
				result.Insert(0, GetStCanonicalName(section));
			}
		}

		public static string GetModuleName(this ProgramPartSection section)
		{
			for (; ; section = section.ParentSection)
			{
				if (section.ParentSection == null)
				{
					// An empty root name yields null instead of the empty string.
					if (section.Name == String.Empty)
						return null;
					return section.Name;
				}
			}
		}

		public static string GetStName(this ProgramPartSection section)
		{
			return GetStName(section.Name);
		}

		public static string GetStName(this FieldDescriptor desc)
		{
			return GetStName(desc.Name);
		}

		public static string GetStName(this MethodDescriptor desc)
		{
			return GetStName(desc.Name);
		}

		public static string GetStName(this ParameterDescriptor desc)
		{
			return GetStName(desc.Name);
		}

		public static string GetStName(this EnumSection.ValueName desc)
		{
			return GetStName(desc.Name);
		}

		public static string GetStCanonicalName(this ProgramPartSection section)
		{
			return GetStCanonicalName(section.Name);
		}

		public static string GetStCanonicalName(this FieldDescriptor desc)
		{
			return GetStCanonicalName(desc.Name);
		}

		public static string GetStCanonicalName(this MethodDescriptor desc)
		{
			return GetStCanonicalName(desc.Name);
		}

		public static string GetStCanonicalName(this ParameterDescriptor desc)
		{
			return GetStCanonicalName(desc.Name);
		}

		public static string GetStCanonicalName(this EnumSection.ValueName desc)
		{
			return GetStCanonicalName(desc.Name);
		}

		/// <summary>
		/// This overload and the field overload aren't extension methods; all four overloads test
		/// Metadata.Internal, which is bit 31.
		/// </summary>
		public static bool IsInternal(ProgramPartSection section)
		{
			return (section.Metadata & Metadata.Internal) != 0;
		}

		public static bool IsInternal(FieldDescriptor field)
		{
			return (field.Metadata & Metadata.Internal) != 0;
		}

		public static bool IsInternal(this MethodDescriptor method)
		{
			return (method.Metadata & Metadata.Internal) != 0;
		}

		public static bool IsInternal(this ParameterDescriptor field)
		{
			return (field.Metadata & Metadata.Internal) != 0;
		}

		public static bool IsUnnamed(this ProgramPartSection section)
		{
			return (section.Metadata & Metadata.Unnamed) != 0;
		}

		private static string GetStName(string sasmname)
		{
			return sasmname;
		}

		private static string GetStCanonicalName(string sasmname)
		{
			// Invariant lower-casing keeps canonical names independent of the current culture, so
			// names that differ only in case compare equal.
			return sasmname.ToLowerInvariant();
		}

		private static Boolean ContainsFlag(String name, Char flag)
		{
			return false;
		}
	}
} /* namespace RALROVO.SharkPLC.ImageParser.Utilities */
