/*
 * Matches a path step against the current node's property name regardless of case: the name's
 * UTF-8 bytes are decoded into a temporary char buffer and compared with the stored characters
 * using invariant-culture ignore-case rules.
 */
using System;
using System.Buffers;
using System.Text;

namespace RALROVO.Core.JPath.Tokens
{
    public class NameToken: JPathTokenBase
    {
         private readonly bool m_IsRecursive;
         private static UTF8Encoding m_Encoding = new UTF8Encoding(false, true);
         public ReadOnlyMemory<Char> Name;
         private StringComparison m_Comparison;
         public override bool IsRecursive => m_IsRecursive;

         public NameToken(ReadOnlyMemory<Char> name, bool isRecursive)
         {
              Name = name;
              m_IsRecursive = isRecursive;
              m_Comparison = StringComparison.InvariantCultureIgnoreCase;
         }

         public unsafe override bool Match(MatcherState state)
         {
             JNode obj = state.Stack[state.Depth];
             if (obj.Type == NameType.Property)
             {
                 ReadOnlySpan<byte> s = obj.GetPropertyName(state.Document);
                 // Decoding yields at most one char per byte, so a name with fewer bytes than the
                 // stored chars is rejected before any decoding.
                 if (s.Length < Name.Length)
                     return false;

                 char[] buffer = null;
                 // Names of up to 128 bytes decode into a stack buffer, and longer ones use a
                 // pooled array of at least s.Length chars, which is enough because decoding never
                 // yields more chars than bytes.
                 Span<char> ch = s.Length <= 128 ? stackalloc char[128] : (buffer = ArrayPool<char>.Shared.Rent(s.Length));
                 try
                 {
                     fixed (char* p = ch)
                     {
                         fixed (byte* cb = s)
                         {
                             int d = m_Encoding.GetChars(cb, s.Length, p, ch.Length);
                             return Name.Span.Equals(ch.Slice(0, d), this.m_Comparison);
                         }
                     }
                 }
                 finally
                 {
                     if (buffer != null)
                         ArrayPool<char>.Shared.Return(buffer);
                 }
             }
             return false;
         }
     }
}
