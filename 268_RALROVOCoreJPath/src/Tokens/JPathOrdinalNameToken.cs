/*
 * Matches a path step by comparing the current node's property name byte for byte with the stored
 * UTF-8 name, so "Id" and "id" differ.
 */
using System;

namespace RALROVO.Core.JPath.Tokens
{
    public class JPathOrdinalNameToken: JPathTokenBase
    {
         private readonly bool m_IsRecursive;
         public ReadOnlyMemory<Byte> Name;
         public override bool IsRecursive => m_IsRecursive;

         public JPathOrdinalNameToken(ReadOnlyMemory<Byte> name, bool isRecursive)
         {
              Name = name;
              m_IsRecursive = isRecursive;
         }

         public override bool Match(MatcherState state)
         {
             // The node under test is the one at the matcher's current depth; nodes that are not
             // of Property type never match.
             JNode obj = state.Stack[state.Depth];
             if (obj.Type == NameType.Property)
             {
                 ReadOnlySpan<byte> s = obj.GetPropertyName(state.Document);
                 return Name.Span.SequenceEqual(s);
             }
             return false;
         }

         public override int GetHashCode()
         {
             // Hashing only the length stays consistent with Equals, since byte-equal names always
             // have equal lengths.
             return HashCode.Combine(Name.Length, m_IsRecursive);
         }

         public override bool Equals(object obj)
         {
             JPathOrdinalNameToken t = obj as JPathOrdinalNameToken;
             return t != null && t.m_IsRecursive == m_IsRecursive && t.Name.Span.SequenceEqual(Name.Span);
         }
     }
}
