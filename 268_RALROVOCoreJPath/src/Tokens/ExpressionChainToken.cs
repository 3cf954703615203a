/*
 * Matches a JSONPath filter built from several conditions by evaluating an EvaluationNode tree
 * against the current matcher state, and reads and writes that tree in a compact binary form. On
 * write, the tree is walked breadth first, and each node becomes a record of 16-bit entries that
 * pack a kind and a one-byte index. Expressions and nested paths are numbered once each and stored
 * in tables after the node records. On read, the tables are loaded first, then the root record is
 * resolved recursively into a fresh tree, and any index outside its table is rejected.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using RALROVO.Core.JPath.Expressions;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;

namespace RALROVO.Core.JPath.Tokens {
    public class ExpressionChainToken : JPathTokenBase {
        /// <summary>
        /// Kind tags live in the top two bits of each 16-bit entry. The writer shifts them left by
        /// 14, so the reader, after taking the high byte, sees them shifted left by 6 (1 gives
        /// 0x40, 2 gives 0x80, 3 gives 0xC0).
        /// </summary>
        private const int ReferenceKind = 1;
        private const int NestedKind = 2;
        private const int NestedPathKind = 3;

        /// <summary>
        /// Indexed by each attribute expression's AttributeId in GetDebugString, and passed to
        /// every evaluation through the evaluation state.
        /// </summary>
        public ReadOnlyMemory<byte>[] AttributeNames;
        public EvaluationNode RootNode;

        public override string DebugString => "[?(" + RootNode.GetDebugString(AttributeNames) + ")]";

        public ExpressionChainToken(EvaluationNode rootNode, ReadOnlyMemory<byte>[] attributeNames) {
            RootNode = rootNode;
            AttributeNames = attributeNames;
        }

        [Obsolete("Deserialization only")]
        public ExpressionChainToken() {
        }

        /// <summary>
        /// Builds a new EvaluationState on each call that carries the names and the matcher state,
        /// then returns the tree's short-circuited result.
        /// </summary>
        public override bool Match(MatcherState state) {
            var evaluationState = new EvaluationState {
                AttributeNames = AttributeNames,
                MatcherState = state
            };

            return RootNode.Evaluate(evaluationState);
        }

        /// <summary>
        /// Hashes only the name count and the root, which agrees with Equals because equal tokens
        /// have the same number of names and equal roots.
        /// </summary>
        public override int GetHashCode()
            => System.HashCode.Combine(AttributeNames.Length, RootNode);

        public override bool Equals(object obj) {
            if (obj == this)
                return true;

            if (obj is ExpressionChainToken other && other.RootNode.Equals(RootNode)) {
                var names = AttributeNames;
                var otherN = other.AttributeNames;

                if (names.Length == otherN.Length) {
                    int i = 0;
                    for (; i < names.Length && names[i].Span.SequenceEqual(otherN[i].Span); ++i) ;
                    return i == names.Length;
                }
            }

            return false;
        }

        /// <summary>
        /// A node record as read from the stream before its entries are resolved; Map holds the raw
        /// packed entries.
        /// </summary>
        struct UnresolvedEvaluationNode {
            public ushort[] Map;
            public EvaluationNodeType Type;
        }

        /// <summary>
        /// Reads in this order: the name count and names (each a length byte, then bytes), the node
        /// count and node records (type byte, entry count byte, 16-bit entries), the expression
        /// table, and then the nested path table, whose entries refer back to the expression table.
        /// Returns false as soon as an expression or nested path cannot be read or the root cannot
        /// be resolved.
        /// </summary>
        public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext) {
            var nameLength = GenericBitConverter.ReadUInt8(endian, br);
            var names = new ReadOnlyMemory<byte>[nameLength];

            for (int i = 0; i < nameLength; ++i) {
                var length = GenericBitConverter.ReadUInt8(endian, br);
                names[i] = length > 0 ? GenericBitConverter.ReadBytes(br, length) : ReadOnlyMemory<byte>.Empty;
            }

            AttributeNames = names;

            var evaluationNodesCount = GenericBitConverter.ReadUInt8(endian, br);
            var evaluationNodes = new UnresolvedEvaluationNode[evaluationNodesCount];

            for (int i = 0; i < evaluationNodesCount; ++i) {
                // Read type
                EvaluationNodeType type = (EvaluationNodeType) (GenericBitConverter.ReadUInt8(endian, br));

                // Read positions count
                int pathsCount = GenericBitConverter.ReadUInt8(endian, br);
                ushort[] paths = new ushort[pathsCount];

                // Read positions
                for (int j = 0; j < pathsCount; ++j)
                    paths[j] = GenericBitConverter.ReadUInt16(endian, br);

                evaluationNodes[i] = new UnresolvedEvaluationNode { Map = paths, Type = type };
            }

            var expressionsCount = GenericBitConverter.ReadUInt8(endian, br);
            var expressions = new AttributeExpressionBase[expressionsCount];

            for (int i = 0; i < expressionsCount; ++i) {
                if (!AttributeExpressionBase.TryReadExpression(endian, br, out var exprBase))
                    return false;

                expressions[i] = exprBase;
            }

            var nestedExpressionsCount = GenericBitConverter.ReadUInt8(endian, br);
            var nestedExpressions = new NestedPathExpression[nestedExpressionsCount];

            for (int i = 0; i < nestedExpressionsCount; ++i) {
                nestedExpressions[i] = new NestedPathExpression();
                if (!nestedExpressions[i].ReadContent(endian, br, expressions, serializerContext))
                    return false;
            }

            var root = new EvaluationNode();

            // Zero is always the root
            if (evaluationNodesCount > 0) {
                // Record 0 is the root because the writer emits records breadth first starting
                // from it. With zero records the root stays a default node.
                var map = evaluationNodes[0].Map;

                if (!ResolveNodeMap(map, evaluationNodes, expressions, nestedExpressions, out var rootNodes))
                    return false;

                root.NodesOrExpressions = rootNodes;
                root.Type = evaluationNodes[0].Type;
            }

            RootNode = root;

            return true;
        }

        /// <summary>
        /// Turns one record's packed entries into live objects: the high byte selects the kind and
        /// the low byte indexes the matching table. For example, 0x4003 has high byte 0x40
        /// (ReferenceKind) and index 3, so it becomes expressions[3], while 0x8002 resolves node
        /// record 2 recursively into a new EvaluationNode. An unknown kind or an index past its
        /// table returns false and aborts the whole read.
        /// </summary>
        private bool ResolveNodeMap(ushort[] map, UnresolvedEvaluationNode[] evaluationNodes, AttributeExpressionBase[] expressions, NestedPathExpression[] nestedExpressions, out object[] nodesOrExpressions) {
            nodesOrExpressions = new object[map.Length];

            for (int i = 0; i < map.Length; ++i) {
                int type = map[i] >> 8;
                int indexer = map[i] & 0xFF;

                switch (type) {
                    case ReferenceKind << 6: {
                        if (indexer >= expressions.Length)
                            return false;

                        nodesOrExpressions[i] = expressions[indexer];
                        break;
                    }

                    case NestedKind << 6: {
                        if (indexer >= evaluationNodes.Length)
                            return false;

                        var evaluationNode = evaluationNodes[indexer];

                        if (!ResolveNodeMap(evaluationNode.Map, evaluationNodes, expressions, nestedExpressions, out var nested))
                            return false;

                        nodesOrExpressions[i] = new EvaluationNode { Type = evaluationNode.Type, NodesOrExpressions = nested };
                        break;
                    }

                    case NestedPathKind << 6: {
                        if (indexer >= nestedExpressions.Length)
                            return false;

                        nodesOrExpressions[i] = nestedExpressions[indexer];
                        break;
                    }

                    default:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the same layout that ReadContent reads. The node count is not known until the
        /// tree has been walked, so a zero byte is written first and patched afterwards. Every
        /// table index must fit in one byte, so the writer throws once a table would exceed 255
        /// entries.
        /// </summary>
        public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext) {
            var names = AttributeNames;
            byte nameCount = (byte) Math.Min(byte.MaxValue, names.Length);

            // Name count
            GenericBitConverter.WriteUInt8(endian, nameCount, bw);

            // Name length and data
            for (var i = 0; i < nameCount; ++i) {
                var name = names[i];

                // A name longer than 255 bytes cannot be described by its one length byte, so
                // writing it throws.
                if (name.Length > byte.MaxValue)
                    throw new Exception();

                GenericBitConverter.WriteUInt8(endian, (byte) name.Length, bw);
                GenericBitConverter.WriteBytes(name, bw);
            }

            // Prepare structure

            var expressions = new Dictionary<AttributeExpressionBase, byte>();
            // Together with the expression dictionary above, this gives each distinct expression
            // and nested path one number, in order of first appearance, so a value shared by
            // several nodes is written only once. The Equals and GetHashCode of those types decide
            // what counts as the same value.
            var nestedExpressions = new Dictionary<NestedPathExpression, byte>();
            var queue = new Queue<EvaluationNode>();
            // Node indexes are handed out in enqueue order and records are written in dequeue
            // order, so the n-th record written is the node that received index n. The root takes
            // index 0, which is why the count starts at 1.
            int evaluationNodesCount = 1;

            queue.Enqueue(RootNode);

            // Write placeholder count
            int placeholderLocation = (int) bw.BaseStream.Position;
            GenericBitConverter.WriteUInt8(endian, (byte) 0, bw);

            do {
                // Enqueue vertices
                var current = queue.Dequeue();
                GenericBitConverter.WriteUInt8(endian, (byte) current.Type, bw);
                GenericBitConverter.WriteUInt8(endian, (byte) current.NodesOrExpressions.Length, bw);

                for (var i = 0; i < current.NodesOrExpressions.Length; ++i) {
                    var nodeOrExpr = current.NodesOrExpressions[i];
                    ushort toWrite;

                    switch (nodeOrExpr) {
                        case EvaluationNode node:
                            queue.Enqueue(node);

                            if (evaluationNodesCount >= byte.MaxValue)
                                throw new Exception();

                            toWrite = (ushort) (evaluationNodesCount++);
                            // NestedKind << 14 sets the top bits to binary 10, giving entries such
                            // as 0x8001 for node 1.
                            toWrite |= NestedKind << 14;
                            break;

                        case AttributeExpressionBase expression: {
                            if (!expressions.TryGetValue(expression, out var number)) {
                                if (expressions.Count >= byte.MaxValue)
                                    throw new Exception();

                                number = (byte) expressions.Count;
                                expressions[expression] = number;
                            }

                            toWrite = number;
                            toWrite |= ReferenceKind << 14;
                            break;
                        }

                        case NestedPathExpression nestedPath: {
                            if (!nestedExpressions.TryGetValue(nestedPath, out var number)) {
                                if (nestedExpressions.Count >= byte.MaxValue)
                                    throw new Exception();

                                number = (byte) nestedExpressions.Count;
                                nestedExpressions[nestedPath] = number;
                            }

                            toWrite = number;
                            toWrite |= NestedPathKind << 14;
                            break;
                        }

                        default:
                            throw new Exception();
                    }

                    GenericBitConverter.WriteUInt16(endian, toWrite, bw);
                }
            } while (queue.Count > 0);

            // Write actual placeholder count
            var previousPosition = (int) bw.BaseStream.Position;
            // Jumps back to the placeholder byte, stores the real node count, and returns to the
            // end so that the tables follow the node records.
            bw.Seek(placeholderLocation, SeekOrigin.Begin);
            GenericBitConverter.WriteUInt8(endian, (byte) evaluationNodesCount, bw);
            bw.Seek(previousPosition, SeekOrigin.Begin);

            // Each nested path refers to its base expression by its number in the expression
            // table, so any base expression not yet numbered is appended here, before that table
            // is written. indexMapping[k] holds the number for the k-th nested path.
            byte[] indexMapping = new byte[nestedExpressions.Count];
            int index = 0;

            foreach (var kv in nestedExpressions) {
                var baseExpr = kv.Key.Expression;

                if (!expressions.TryGetValue(baseExpr, out var number)) {
                    if (expressions.Count >= byte.MaxValue)
                        throw new Exception();

                    number = (byte) expressions.Count;
                    expressions[baseExpr] = number;
                }

                indexMapping[index++] = number;
            }

            // Expression count
            GenericBitConverter.WriteUInt8(endian, (byte) expressions.Count, bw);

            // Expression information
            foreach (var kv in expressions) {
                var baseExpr = kv.Key;
                AttributeExpressionBase.WriteExpression(endian, bw, baseExpr);
            }

            // Nested Expression count
            GenericBitConverter.WriteUInt8(endian, (byte) nestedExpressions.Count, bw);
            // indexMapping is read back by enumerating the same unchanged dictionary it was filled
            // from, so each nested path is written with its own base expression's number.
            index = 0;

            // Nested Expression information
            foreach (var nested in nestedExpressions) {
                var expr = nested.Key;
                expr.WriteContent(endian, bw, indexMapping[index++], serializerContext);
            }

            // Done!
        }
    }
}
