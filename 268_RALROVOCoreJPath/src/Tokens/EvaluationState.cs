/*
 * Pairs the matcher state with a table of attribute names, so that a byte id picks a name and
 * fetches a JSON reader for that attribute of the node at the current depth.
 */
using System;
using System.Text.Json;
using RALROVO.Core.JPath.Utility;

namespace RALROVO.Core.JPath.Tokens
{
	public ref struct EvaluationState
	{
		public MatcherState MatcherState;
		
		public ReadOnlyMemory<byte>[] AttributeNames;

		public bool TryGetAttributeReader(byte attributeId, out Utf8JsonReader attributeReader) => MatcherState.Document.TryGetJsonAttribute(MatcherState.Stack[MatcherState.Depth].StartIndex, AttributeNames[attributeId].Span, out attributeReader);
	}
}
