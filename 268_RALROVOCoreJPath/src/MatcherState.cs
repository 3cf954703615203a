using RALROVO.Core.JPath.Tokens;
using System;

namespace RALROVO.Core.JPath;

/// <summary>
/// Walk state handed to matchers: the frame stack, the full document, and the index of the current
/// frame.
/// </summary>
public ref struct MatcherState {
	public ReadOnlySpan<JNode>           Stack;             // State stack
	public ReadOnlySpan<Byte>            Document;          // Full document being matched against
        /// <summary>
        /// Index into Stack of the node currently being matched.
        /// </summary>
        public Int32                         Depth;             // Stack frame ptr
        public ReadOnlySpan<JPathTokenBase>  TokenMap;
        public Int64                         RecursiveFlags;
}
