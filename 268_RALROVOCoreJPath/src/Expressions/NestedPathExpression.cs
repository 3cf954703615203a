/*
 * Matches a token path against the JSON subtree under the caller's current frame, and tests an
 * attribute expression on the primitive values it reaches. Match reads that subtree with a
 * Utf8JsonReader and keeps one stack-allocated JNode frame per depth. On each primitive value it
 * asks JPathRunner whether frames 0..depth satisfy the tokens. ReadContent and WriteContent must
 * keep the same field order: token count, flags, optional expression index, then one id byte per
 * token.
 */
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.Platforms;
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace RALROVO.Core.JPath.Expressions {
	public class NestedPathExpression    {
		/// <summary>
		/// Sets the size of the stack-allocated frame array in Match; tokens at or beyond this
		/// reader depth are skipped.
		/// </summary>
		public const Int32 MaxStackDepth = 8;

		/// <summary>
		/// Represents the path expression tokens
		/// </summary>
		public JPathTokenBase[]        Tokens;
		/// <summary>
		/// Passed to JPathRunner with the tokens; WriteContent stores it as a single byte.
		/// </summary>
		public BitStack64              IsRecursiveStack;
		public AttributeExpressionBase Expression;

		/// <summary>
		/// Concatenates the token debug strings after '@', leaving out the root token, then appends
		/// the expression's own debug string.
		/// </summary>
		public object DebugString => $"@{String.Join("", Tokens.Select(t => t is RootToken? "" : t.DebugString))}{Expression.GetDebugString(ReadOnlyMemory<Byte>.Empty)}";

		#region .ctors

		public NestedPathExpression(JPathTokenBase[] tokens, BitStack64 isRecursive) {
			Tokens           = tokens;
			IsRecursiveStack = isRecursive;
		}

		public NestedPathExpression() {
		}

		#endregion

		/// <summary>
		/// Returns true at the first primitive that matches the path and also satisfies Expression.
		/// If some value matched the path but none satisfied it, returns false. Only when no value
		/// matched the path does Expression.Match(false, default) decide.
		/// </summary>
		public Boolean Match(MatcherState state) {
			ReadOnlySpan<JPathTokenBase> tokens = this.Tokens;
			var recursiveFlags    = this.IsRecursiveStack;
			var parentSpecReader  = GetParentReader(state, out var documentSpan);
			Span<JNode> stack     = stackalloc JNode[MaxStackDepth];

			// Frame 0 is the root, so the reader's depths index the frames directly.
			stack[0].SetAsRoot();

			var updateExpression = false;

			while (parentSpecReader.ReadSafe()) {
				var depth = parentSpecReader.CurrentDepth;
				if (depth >= MaxStackDepth) {
					// SkipSafe also passes over the token's children, so no frame beyond the array
					// is ever written.
					parentSpecReader.SkipSafe();
					continue;
				}

				switch(parentSpecReader.TokenType) {
					case JsonTokenType.StartArray:
					case JsonTokenType.StartObject:
						// Arrays start their counter at 0 and objects at -1; IncrementArrayElement
						// reads these counters to yield an element index.
						stack[depth].ArrayCounter = parentSpecReader.TokenType == JsonTokenType.StartArray? 0: -1;
						stack[depth].StartIndex   = (Int32) parentSpecReader.TokenStartIndex;
						if (JNode.IncrementArrayElement(depth, stack, out var arrayItemInx)) {
							stack[depth].SetAsArrayItem(arrayItemInx);
						}
						break;
					case JsonTokenType.EndArray:
					case JsonTokenType.EndObject:
						stack[depth].Reset();
						break;
					case JsonTokenType.PropertyName:
						// The frame records the property name's location in documentSpan and its
						// length, not a copied string.
						stack[depth].SetAsProperty(parentSpecReader.FindEscapedString(documentSpan, out var lenx), lenx);
						break;
					case JsonTokenType.True:
					case JsonTokenType.False:
					case JsonTokenType.Null:
					case JsonTokenType.String:
					case JsonTokenType.Number:
						if (JNode.IncrementArrayElement(depth, stack, out var primitiveArrayItemInx)) {
							stack[depth].SetAsArrayItem(primitiveArrayItemInx);
						}
						// Only primitive tokens trigger evaluation, against the frames from root
						// down to the current depth.
						if (JPathRunner.EvaluateJPath(tokens, recursiveFlags, stack.Slice(0, depth+1), documentSpan)) {
							// Marks a path hit so the fallback at the end is not used.
							updateExpression = true;
							if (Expression.Match(true, parentSpecReader)) {
								return true;
							}
						}
						break;
				}
			}

			return !updateExpression && Expression.Match(false, default);
		}

		/// <summary>
		/// Reads in the order WriteContent writes. It returns false when the expression index is
		/// not below expressions.Length.
		/// </summary>
		public Boolean ReadContent(Endianness endian, BinaryReader br, AttributeExpressionBase[] expressions, JPathSerializerContext serializerContext) {
			#region Declarations
			BitStack64 flags          = default;
			Boolean    isResolved     = true;
			#endregion

			var tokenLength = GenericBitConverter.ReadUInt8(endian, br);
			flags.Value     = (Int64) GenericBitConverter.ReadUInt8(endian, br);

			if (expressions != null) {
				var expressionLen = GenericBitConverter.ReadUInt8(endian, br);
				if (expressionLen >= expressions.Length) {
					return false;
				}

				Expression = expressions[expressionLen];
			}

			var tokenMap = new Byte[tokenLength];
			var tokens   = new JPathTokenBase[tokenLength];

			for (Int32 i = 0; i < tokenLength; i++) {
				var token = GenericBitConverter.ReadUInt8(endian, br);
				tokenMap[i] = token;
				if (serializerContext.TryGetToken(token, out var tokenRef)) {
					tokens[i] = tokenRef;
				}
				else {
					isResolved = false;
				}
			}

			// Unresolved ids are retried by a load callback that fills the same tokens array,
			// which is already assigned to Tokens. An id still missing then throws
			// InvalidDataException.
			if (!isResolved) {
				serializerContext.RegisterLoadCallback(
					context => {
						for (Int32 i = 0; i < tokenMap.Length; i++) {
							if (!serializerContext.TryGetToken(tokenMap[i], out var tokenRef)) {
								throw new InvalidDataException();
							}

							tokens[i] = tokenRef;
						}
					});
			}

			IsRecursiveStack = flags;
			this.Tokens      = tokens;

			return true;
		}

		/// <summary>
		/// The expression id is written only when given, so the reader must pass expressions
		/// exactly when it was written.
		/// </summary>
		public void WriteContent(Endianness endian, BinaryWriter bw, Byte? innerExpressionId, JPathSerializerContext serializerContext) {
			#region Declarations
			var tokens  = Tokens;
			var flags   = IsRecursiveStack;
			#endregion

			GenericBitConverter.WriteUInt8(endian, (Byte) tokens.Length, bw);
			GenericBitConverter.WriteUInt8(endian, (Byte) flags.Value, bw);

			if (innerExpressionId != null) {
				GenericBitConverter.WriteUInt8(endian, innerExpressionId.Value, bw);
			}

			for (int i = 0; i < tokens.Length; i++) {
				// The serializer context assigns each token the byte id that is written.
				serializerContext.RegisterTokenSerialization(tokens[i], out var serialized);
				GenericBitConverter.WriteUInt8(endian, serialized, bw);
			}
		}

		private static Utf8JsonReader GetParentReader(MatcherState state, out ReadOnlySpan<byte> documentSpan) {
			var options = JsonExtensions.DefaultOptions;
			options.MaxDepth = MaxStackDepth;
			// The reader starts at the current frame's StartIndex, so its depths count from that
			// node rather than the document root.
			documentSpan = state.Document.Slice(state.Stack[state.Depth].StartIndex);
			return new Utf8JsonReader(documentSpan);
		}


		public override int GetHashCode() {
			// Hashes only the token count, not the tokens, which is consistent with Equals
			// requiring equal lengths.
			return HashCode.Combine(IsRecursiveStack.Value, Tokens.Length, Expression);
		}

		public override bool Equals(object obj) {
			if (obj == this) {
				return true;
			}

			// Equal when the flags, the expression and each token pair compare equal; any other
			// case falls back to base.Equals.
			if (obj is NestedPathExpression other && other.IsRecursiveStack.Value == IsRecursiveStack.Value && Object.Equals(other.Expression, Expression)) {
				var tokens  = Tokens;
				var oTokens = other.Tokens;
				if (tokens.Length == oTokens.Length) {
					int i = 0;
					for (; i < tokens.Length && Object.Equals(tokens[i], oTokens[i]); i++)
						;

					return i == tokens.Length;
				}
			}

			return base.Equals(obj);
		}
	}
}
