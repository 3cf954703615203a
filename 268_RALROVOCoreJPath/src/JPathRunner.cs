using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.Nt.Collections;
using System;
using System.Collections.Generic;

namespace RALROVO.Core.JPath
{
    /// <summary>
    /// Matches a compiled JPath against the chain of nodes leading to a document position. Index 0
    /// of both tokens and stack is the root side, and the last entry is the node being tested.
    /// </summary>
    public static class JPathRunner
    {
        public static bool EvaluateJPath(
            ReadOnlySpan<JPathTokenBase> tokens,
            BitStack64 isRecursiveStack,
            ReadOnlySpan<JNode> stack,
            ReadOnlySpan<byte> document)
        {
            // An empty path or an empty node chain can never match, so both return false up front.
            if (tokens.Length == 0 || stack.Length == 0)
                return false;

            // No JPath can be longer than a single Root From the stack
            if (stack.Length < tokens.Length)
                return false;

            var state = new MatcherState
            {
                Depth = 0,
                Document = document,
                Stack = stack
            };

            // Evaluate the last item in the stack against the last jpath token, this should always occur

            int tokenIndexer = tokens.Length - 1;
            // The last token is always checked against the deepest node, whatever recursion lies
            // between them.
            state.Depth = stack.Length - 1;
            if (!tokens[tokenIndexer].Match(state))
                return false;

            // A recursive last token lets the final step absorb extra depth. Several closing
            // checks accept a length mismatch only when this is set.
            bool lastTokenRecursive = isRecursiveStack.Get(tokenIndexer);

            // A single token becomes valid matching any single item / root object
            if (tokens.Length == 1)
                return stack.Length == 1 || lastTokenRecursive;

            // Evaluate each token against the stack until the first recursive identifier
            int firstRecursiveIndex = -1;

            // This forward pass assumes tokens and nodes line up one to one from the root, so
            // token i is checked at depth i. The last token is left out because it was already
            // matched.
            for (var tokenItr = 0; tokenItr < tokens.Length - 1; tokenItr++)
            {
                state.Depth = tokenItr;
                
                // Past a recursive token the depths no longer line up with token indexes, so the
                // fixed forward matching stops here.
                if (isRecursiveStack.Get(tokenItr))
                {
                    firstRecursiveIndex = tokenItr;
                    break;
                }

                if (!tokens[tokenItr].Match(state))
                    return false;
            }

            // JPath didn't contain any recursive items. 
            if (firstRecursiveIndex == -1)
                return tokens.Length == stack.Length || lastTokenRecursive;

            // Movement in the stack should always be equal to the jpath search itself as at least one of it's
            // items is optional e.g. a recursive check on root or an array with no objects
            if (lastTokenRecursive)
            {
                // With a recursive tail the deepest node is still included (stack.Length), so the
                // search covers every node from the first recursive index to the end.
                return SolveTokensRecursively(
                    firstRecursiveIndex,
                    tokens.Length,
                    tokens,
                    isRecursiveStack,
                    firstRecursiveIndex,
                    stack.Length,
                    stack,
                    document);
            }

            // .. Attempt to match backwards until we hit the first recursive find. 
            // This can technically result in more pointless recursion paths. Optimizations to this line would decrease instances of wasted tokenizing.
            tokenIndexer = firstRecursiveIndex;
            // Starts one node above the deepest node, because the last token has already consumed
            // that node.
            var stackIndexer = stack.Length - 2;

            // Walks backwards, pairing token and node from the deep end, until a recursive token
            // is reached. Everything past that token has a fixed node position.
            for (var tokenItr = tokens.Length - 2; tokenItr >= firstRecursiveIndex; tokenItr--)
            {
                state.Depth = stackIndexer;

                // No match, there is no possible solution 
                if (!tokens[tokenItr].Match(state))
                    return false;

                // The recursive token was matched at this depth but not consumed. The recursive
                // search then ends just after it, which leaves this node open to it.
                if (isRecursiveStack.Get(tokenItr))
                {
                    tokenIndexer = tokenItr;
                    break;
                }

                stackIndexer--;
            }

            // Only the span between the first and last recursive tokens is left, searched against
            // the nodes between those two fixed anchors.
            return SolveTokensRecursively(
                firstRecursiveIndex,
                tokenIndexer + 1,
                tokens,
                isRecursiveStack,
                firstRecursiveIndex,
                stackIndexer + 1,
                stack,
                document);
        }

        /// <summary>
        /// Searches tokens[tokenItr..tokenEndItr) over nodes[nodeItr..nodeEndItr) by backtracking.
        /// A recursive token may skip nodes that fail to match, while a non-recursive token must
        /// match the next node or this branch fails.
        /// </summary>
        private static bool SolveTokensRecursively(
            int tokenItr,
            int tokenEndItr,
            ReadOnlySpan<JPathTokenBase> tokens,
            BitStack64 isRecursive,
            int nodeItr,
            int nodeEndItr,
            ReadOnlySpan<JNode> nodes,
            ReadOnlySpan<byte> document)
        {
            int tokensRemaining = tokenEndItr - tokenItr;

            // Single remaining tokens require very little calculation & permit multiple assertions such as items 
            // being children of an array (.. without any objects)
            if (tokensRemaining == 1)
            {
                // Not permitted to assert without atleast one element to check
                var nodesRemaining = nodeEndItr - nodeItr;

                // One token that remains must use exactly one node. If it is recursive, it may use
                // any positive number of nodes. Zero nodes never succeed.
                if (nodesRemaining == 1 || (isRecursive.Get(tokenItr) && nodesRemaining > 0))
                    return true;

                return false;
            }

            var state = new MatcherState
            {
                Depth = -1,
                Document = document,
                Stack = nodes
            };
            
            // Each remaining token needs at least one node, so the loop stops once fewer nodes are
            // left than tokens. For example, 3 tokens over 5 nodes try start nodes 0, 1 and 2
            // only.
            var nodeCountRequired = tokensRemaining;

            while ((nodeEndItr - nodeItr) >= nodeCountRequired)
            {
                state.Depth = nodeItr;

                // On a match, try to solve the rest of the tokens from the next node. If that
                // fails, a recursive token falls through and tries the next node as the start.
                if (tokens[tokenItr].Match(state))
                {
                    if (SolveTokensRecursively(
                        tokenItr + 1,
                        tokenEndItr,
                        tokens,
                        isRecursive,
                        nodeItr + 1,
                        nodeEndItr,
                        nodes,
                        document))
                    {
                        return true;
                    }
                }

                if (!isRecursive.Get(tokenItr))
                    break;

                // A failed recursive token skips this node and tries the next one. A matched recursive
                // token that could not finish the rest also moves on and retries.
                nodeItr++;
            }

            return false;
        }
    }
}
