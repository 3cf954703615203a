using System;
using System.Linq;
using Antlr.Runtime.Tree;
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.Ast;

namespace RALROVO.SharkPLC.Compiler
{
	public class TreeAdaptor : CommonTreeAdaptor
	{
		/// <summary>
		/// Parser rules and structure ensure that all AST nodes have a valid start token at least for the
		/// leftmost child node. However, some AST node types automatically lose the stop token, and need
		/// it to be recovered by calling SetUnknownTokenBoundaries (like the CommonTreeAdaptor does).
		/// </summary>
		public override void SetTokenBoundaries(object t, IToken startToken, IToken stopToken)
		{
			// The base adaptor sets the given boundaries first; the STNode pass then fills in only
			// the indices that are still missing and widens the rest.
			base.SetTokenBoundaries(t, startToken, stopToken);

			if (t is STNode)
			{
				SetUnknownTokenBoundaries(t as STNode);
			}
		}

		/// <summary>
		/// Calculates the minimum of the youngest children start token and the maximum of the eldest
		/// children stop token. It is  required that the structure of the tree guarantees that such
		/// is the proper start and end tokens.
		/// </summary>
		public virtual void SetUnknownTokenBoundaries(STNode node)
		{
			if (node.Children == null || node.ChildCount == 0)
			{
				// A leaf without a range takes the index of its own token, if it has one, for both
				// start and stop.
				if (node.TokenStartIndex < 0 || node.TokenStopIndex < 0)
				{
					if (node.Token != null) // end of parsing stream
					{
						node.TokenStartIndex = node.TokenStopIndex = node.Token.TokenIndex;
					}
				}
				return;
			}

			// If no child has a start index, start stays int.MaxValue. An existing start on the
			// node still wins through Min.
			int start = int.MaxValue;
			int stop = 0;

			foreach (STNode childNode in node.Children)
			{
				// NOTE: do not use node.IsNil - throws on half-nil trees, which are legal
				if (childNode is STNode child)
				{
					// A node with children whose start equals its stop most likely spans a single
					// token only because its stop was lost, so it is recomputed as well.
					if (child.TokenStartIndex < 0 || child.TokenStopIndex < 0 ||
					   (child.TokenStartIndex == child.TokenStopIndex && child.ChildCount > 0))
					{
						SetUnknownTokenBoundaries(child);
					}

					if (child.TokenStartIndex >= 0)
					{
						start = System.Math.Min(child.TokenStartIndex, start);
					}

					stop = System.Math.Max(child.TokenStopIndex,  stop);
				}
			}

			if (node.TokenStartIndex >= 0)
			{
				node.TokenStartIndex = System.Math.Min(node.TokenStartIndex, start);
			}
			else
			{
				node.TokenStartIndex = start;
			}


			// special case for field acc node - the .ident part is in the stop index
			if (node is FieldAccOperNode cast)
			{
				if (string.IsNullOrEmpty(cast.FieldName))
				{
					node.TokenStopIndex = stop + 1;
				}
				else
				{
					node.TokenStopIndex = stop + 2;
				}
				return;
			}

			if (node.TokenStopIndex >= 0)
			{
				node.TokenStopIndex = System.Math.Max(node.TokenStopIndex, stop);
			}
			else
			{
				node.TokenStopIndex = stop;
			}
		}


	}
}
