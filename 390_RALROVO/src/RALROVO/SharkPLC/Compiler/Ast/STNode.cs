using Antlr.Runtime;
using Antlr.Runtime.Tree;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.Compiler.Ast
{
    /// <summary>
    /// Represents ST code node.
    /// </summary>
    [DebuggerDisplay("type = {TextType}, start = {StartOffset}, end = {EndOffset}")]
    [DebuggerTypeProxy(typeof(STNodeReuseInfoDebuggerView))]
    public class STNode : CommonTree, ICloneable
    {
        #region Fields

        /// <summary>
        /// One key instance per thread is reused for every lookup, so lookups allocate nothing;
        /// anything stored in a dictionary must be a clone of it.
        /// </summary>
        [ThreadStatic]
        private static MetadataKey m_CommonKey;
        private static readonly object m_StaticObject = new object();
        private bool m_Ignore;
        private object m_Metadata;
        private static readonly IList<STNode> m_EmptyList = new List<STNode>().AsReadOnly();
        private CompilationUnitNode m_CompilationUnitNode;
        /// <summary>
        /// Starts null and is resolved lazily; once a compilation unit node is reachable, it points
        /// at that node's shared dictionary.
        /// </summary>
        private Dictionary<object, object> m_MetadataDictionary = null;

        /// <summary>
        /// Comparer of node metadata keys.
        /// </summary>
        private sealed class MetadataKey : IEquatable<MetadataKey>, ICloneable
        {
            /// <summary>
            /// Owner node.
            /// </summary>
            public STNode Node;
            /// <summary>
            /// Node's metadata key.
            /// </summary>
            public object SubKey;

            /// <summary>
            /// Returns hash code for key instance.
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                // Node and sub-key both go into the hash, so the same sub-key on two nodes yields
                // two separate entries in one shared dictionary.
                return Node.GetHashCode() ^ SubKey.GetHashCode();
            }

            /// <summary>
            /// Compares metadata keys.
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public override bool Equals(object obj)
            {
                return Equals(obj as MetadataKey);
            }

            /// <summary>
            /// Compares metadata keys.
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public bool Equals(MetadataKey other)
            {
                // Nodes are compared by reference and sub-keys by value, so a type key and a
                // string key never collide.
                return other != null && other.Node == Node && object.Equals(other.SubKey, SubKey);
            }

            /// <summary>
            /// Clones metadata keys.
            /// </summary>
            /// <returns></returns>
            public Object Clone()
            {
                // A shallow copy detaches the stored key from the reused thread-static instance,
                // which is overwritten on the next lookup.
                return this.MemberwiseClone();
            }

            /// <summary>
            /// Returns string representation of instance.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return (Node != null ? Node.ToString() : "NO_NODE") +
                       (SubKey != null ? " " + SubKey.ToString() : "");
            }
        }
        #endregion

        #region Node properties

        /// <summary>
        /// Gets the textual node type.
        /// </summary>
        /// <value>The textual node type.</value>
        public String TextType
        {
            get
            {
                if (this.IsNil)
                    return "nil";

                // Indexes the parser's token name table by token type, so the type must lie within
                // that table.
                return STgrammarParser.tokenNames[base.Type];
            }
        }

        /// <summary>
        /// Gets the textual value associated with the node.
        /// </summary>
        /// <value>The textual value of the node.</value>
        public String Text
        {
            get
            {
                var tokens = this.AssociatedInputStream;
                // Without a parser stream or with a start index out of range, the text is empty
                // rather than an exception.
                if(tokens != null && TokenStartIndex >= 0 && TokenStartIndex < tokens.Count)
                {
                    var sb = new StringBuilder();
                    // The stop index is inclusive and is not range-checked here; tokens are
                    // concatenated with no separators.
                    for (int i = this.TokenStartIndex; i <= TokenStopIndex; i++)
                    {
                        sb.Append(tokens.Get(i).Text);
                    }
                    return sb.ToString();
                }
                else
                    return String.Empty;
            }
        }

        /// <summary>
        /// Gets the textual representation of associated code.
        /// </summary>
        public string TextOrigin
        {
            get
            {
                if (CompilationUnit == null || CompilationUnit.Code == null)
                    return String.Empty;
                var start = StartOffset;
                // Offsets are inclusive character positions, so a node spanning offsets 4 through
                // 9 yields a length of 6.
                if (start >= 0 && EndOffset >= start)
                {
                    var len = EndOffset - start + 1;

                    // If the span runs past the end of the code, the result is empty rather than a
                    // truncated substring.
                    if ((start + len) <= CompilationUnit.Code.Length)
                        return CompilationUnit.Code.Substring(start, len);
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Gets the start offset of the node.
        /// </summary>
        public int StartOffset
        {
            get
            {
                var tokens = this.AssociatedInputStream;
                if (tokens != null && TokenStartIndex >= 0 && TokenStartIndex < tokens.Count)
                    return tokens.Get(TokenStartIndex).StartIndex;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Gets the end offset of the node.
        /// </summary>
        public int EndOffset
        {
            get
            {
                var tokens = this.AssociatedInputStream;
                if (tokens != null && TokenStopIndex >= 0 && TokenStopIndex < tokens.Count)
                    return tokens.Get(TokenStopIndex).StopIndex;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Gets the associated compilation results.
        /// </summary>
        public CompilationResults AssociatedResults
        {
            get
            {
                // Results are read from the compilation unit node when one exists, otherwise from
                // this node's own metadata.
                var cunode = this.CompilationUnitNode;
                if (cunode != null)
                    return cunode.TryGetMetadata<CompilationResults>();
                return this.TryGetMetadata<CompilationResults>();
            }
        }

        /// <summary>
        /// Gets the compilation unit associated with node.
        /// </summary>
        public CompilationUnit CompilationUnit
        {
            get
            {
                var cunode = this.CompilationUnitNode;
                if (cunode != null)
                    return cunode.TryGetMetadata<CompilationUnit>();
                return this.TryGetMetadata<CompilationUnit>();
            }
        }

        /// <summary>
        /// Gets closest compilation unit node.
        /// </summary>
        public CompilationUnitNode CompilationUnitNode
        {
            get
            {
                // The lookup is cached after the first non-null result; a node that is later moved
                // under another unit keeps the old one.
                if (m_CompilationUnitNode == null)
                    m_CompilationUnitNode = (this as CompilationUnitNode) ?? (CompilationUnitNode)this.GetAncestor(17);
                return m_CompilationUnitNode;
            }
        }

        /// <summary>
        /// Gets the input stream tokens component.
        /// </summary>
        public ITokenStream AssociatedInputStream
        {
            get
            {
                var cu = this.CompilationUnit;
                if (cu == null)
                    return null;
                return cu.Parser;
            }
        }

        /// <summary>
        /// Gets or sets the metadata assigned to this node.
        /// </summary>
        public Object Metadata
        {
            get { return m_Metadata; }
            set { m_Metadata = value; }
        }

        /// <summary>
        /// Gets flag indicated node should be ignored.
        /// </summary>
        public bool IgnoreNode
        {
            get { return m_Ignore; }
            internal set { m_Ignore = value; }
        }

        /// <summary>
        /// Gets the compilation phases in which this node is ignored.
        /// </summary>
        public CompilationPhases IgnoreIn { get; internal set; }

        /// <summary>
        /// Gets compilation unit node metadata dictionary.
        /// </summary>
        protected internal virtual Dictionary<object, object> MetadataDictionary
        {
            get
            {
                if (m_MetadataDictionary == null)
                {
                    var cunode = this.CompilationUnitNode;
                    // Nodes built before they are attached to a tree get a private dictionary;
                    // CopyUpMetadata merges it into the unit later.
                    if (cunode == null) 
                        // CU node not present, yet. Very likely the constructor context. A local storage only will be used.
                        m_MetadataDictionary = new Dictionary<object, object>(5);
                    else
                        // Use CU node's dictionary 
                        m_MetadataDictionary = cunode.MetadataDictionary; 
                }
                return m_MetadataDictionary;
            }
        }

        #endregion // Node properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the STNode class.
        /// </summary>
        public STNode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the STNode class.
        /// </summary>
        /// <param name="node"><see cref="STNode"/>The node to construct from.</param>
        public STNode(STNode node)
            : base(node)
        {
        }

        /// <summary>
        /// Initializes a new instance of the STNode class.
        /// </summary>
        /// <param name="ttype">The ttype.</param>
        /// <param name="t"><see cref="Antlr.Runtime.IToken"/>The token to create from.</param>
        public STNode(int ttype, IToken t)
        {
            this.Token = new CommonToken(t); this.Token.Type = ttype;
        }

        /// <summary>
        /// Initializes a new instance of the STNode class.
        /// </summary>
        /// <param name="ttype">The ttype.</param>
        public STNode(int ttype) : base()
        {
            this.Token = new CommonToken(ttype);
        }

        #endregion // Constructors

        #region Public API

        /// <summary>
        /// Gets the key for the metadata item for the given metadata type.
        /// </summary>
        /// <param name="key">The type of the metadata to use as a key.</param>
        private MetadataKey GetKey(Object key)
        {
            // Every call returns the same instance, so the result is valid only until the next
            // GetKey call on this thread.
            if (m_CommonKey == null)
                m_CommonKey = new MetadataKey();
            m_CommonKey.Node = this;
            m_CommonKey.SubKey = key;
            return m_CommonKey;
        }

        /// <summary>
        /// Determines whether the node has metadata with a particular key.
        /// </summary>
        /// <param name="key">The key.</param>
        public bool HasMetadata(String key)
        {
            return MetadataDictionary.ContainsKey(GetKey(key));
        }

        /// <summary>
        /// Removes the metadata with a particular key from the node.
        /// </summary>
        /// <param name="key">The key.</param>
        public bool RemoveMetadata(String key)
        {
            return MetadataDictionary.Remove(GetKey(key));
        }

        /// <summary>
        /// Retrieves metadata created by a visitor running over the syntax tree.
        /// </summary>
        /// <typeparam name="T">The type of metadata returned.</typeparam>
        /// <returns>The metadata object or null if no metadata of that type can be found.</returns>
        public T TryGetMetadata<T>() where T : class
        {
            Object metadata = null;
            MetadataDictionary.TryGetValue(GetKey(typeof(T)), out metadata);
            // Throws an invalid cast exception if the value stored under the type key is not a T.
            return (T)metadata;
        }

        /// <summary>
        /// Retrieves metadata associated to specified key and created by a visitor running over the syntax tree.
        /// </summary>
        /// <typeparam name="T">The type of metadata returned.</typeparam>
        /// <param name="key">The key of metadata.</param>
        /// <returns>The metadata object or null if no metadata with that key can be found.</returns>
        public T TryGetMetadata<T>(String key) where T : class
        {
            Object metadata = null;
            MetadataDictionary.TryGetValue(GetKey(key), out metadata);
            return (T)metadata;
        }

        /// <summary>
        /// Sets the metadata on this node.
        /// </summary>
        /// <typeparam name="T">The type of the metadata using the class type.</typeparam>
        /// <param name="metadata">The metadata.</param>
        public void SetMetadata<T>(T metadata)
        {
            // Metadata is keyed by the static type argument, so setting it as a base type does not
            // make it readable as the derived type.
            Object key = GetKey(typeof(T)).Clone();
            MetadataDictionary[key] = metadata;
        }

        /// <summary>
        /// Sets the specified key metadata on this node.
        /// </summary>
        /// <typeparam name="T">The type of a metadata.</typeparam>
        /// <param name="key">The metadata key.</param>
        /// <param name="metadata">The metadata.</param>
        public void SetMetadata<T>(String key, T metadata)
        {
            object mkey = GetKey(key).Clone();
            MetadataDictionary[mkey] = metadata;
        }

        /// <summary>
        /// Sets the specified key metadata on this node.
        /// </summary>
        /// <param name="key">The metadata key.</param>
        public void SetMetadata(String key)
        {
            object mkey = GetKey(key).Clone();
            // The shared sentinel marks presence only; HasMetadata is the intended reader for this
            // entry.
            MetadataDictionary[mkey] = m_StaticObject;
        }

        /// <summary>
        /// Copies up metadata from this node to the parent CU node if not using CU node's metadata dictionary.
        /// </summary>
        public void CopyUpMetadata()
        {
            var cunode = this.CompilationUnitNode;
            // Does nothing when the node already shares the unit's dictionary; otherwise entries
            // are copied, overwriting equal keys.
            if (cunode != null && MetadataDictionary != this.CompilationUnitNode.MetadataDictionary)
            {
                foreach (var pair in this.MetadataDictionary)
                    cunode.MetadataDictionary[pair.Key] = pair.Value;
                // Clearing the field makes the next access resolve to the unit's shared
                // dictionary.
                m_MetadataDictionary = null;
            }
        }

        /// <summary>
        /// For specified key, tries to produce new key that can be added to node's metadata collection.
        /// </summary>
        /// <param name="map">A table of node replications.</param>
        /// <param name="key">Original key to process.</param>
        /// <param name="okey">Resulting key.</param>
        /// <returns>True if key was processed otherwise false.</returns>
        internal static bool TryGenerateNewKey(Dictionary<STNode, STNode> map, Object key, out Object okey)
        {
            // The key must be a MetadataKey; any other key type throws an invalid cast exception.
            var mkey = (MetadataKey)key;
            STNode node = null;
            if (map.TryGetValue(mkey.Node, out node))
            {
                // The replica node's key is cloned, so the returned key is independent of the
                // reused thread-static instance.
                okey = node.GetKey(mkey.SubKey).Clone();
                return true;
            }
            okey = null;
            return false;
        }

        /// <summary>
        /// Gets a sequence of node's children.
        /// </summary>
        public IEnumerable<STNode> Children
        {
            get
            {
                if (base.Children != null)
                    foreach (var child in base.Children)
                        if(child is STNode)
                            yield return (STNode)child;
            }
        }

        /// <summary>
        /// Gets a child node with required type
        /// </summary>
        /// <typeparam name="T"><see cref="STNode"/>The concrete node type of the given node.</typeparam>
        public T GetChild<T>() where T : STNode
        {
            foreach (var child in Children)
                if (child is T && !child.IgnoreNode)
                    return (T)child;
            return null;
        }

        /// <summary>
        /// Gets a child node with requested type.
        /// </summary>
        /// <typeparam name="T"><see cref="STNode"/>The type of the node child.</typeparam>
        /// <param name="i"><see cref="int"/>The zero-based index of a node in this subgroup.</param>
        /// <returns>The child node with the matching type.</returns>
        public T GetChild<T>(int i) where T : STNode
        {
            var ci = 0;
            foreach (var child in Children)
                if (child is T && !child.IgnoreNode)
                {
                    // The index counts only non-ignored children of type T, not positions among
                    // all children.
                    if (i == ci)
                        return (T)child;
                    ++ci;
                }
            return null;
        }

        /// <summary>
        /// Gets the children nodes with required type, starting at the specified index.
        /// </summary>
        /// <typeparam name="T"><see cref="STNode"/>The concrete node type of the given node.</typeparam>
        /// <param name="i"><see cref="int"/>The zero based start index of a node subgroup.</param>
        public IEnumerable<T> GetChildren<T>(int i) where T : STNode
        {
            var ci = 0;
            foreach (var child in Children)
                if (child is T && !child.IgnoreNode)
                {
                    // Yields matching children from the i-th match onward; an index past the last
                    // match yields nothing.
                    if (i <= ci)
                        yield return (T)child;
                    ++ci;
                }
        }

        /// <summary>
        /// Gets a subgroup of the children nodes with requested type.
        /// </summary>
        /// <typeparam name="T"><see cref="STNode"/>The type of the node child.</typeparam>
        public IEnumerable<T> GetChildren<T>() where T : STNode
        {
            foreach (var child in Children)
                if (child is T && !child.IgnoreNode)
                    yield return (T)child;
        }

        /// <summary>
        /// Gets the nearest parent node with matching type. 
        /// </summary>
        /// <typeparam name="T">The type of the parent node you look for.</typeparam>
        /// <returns>The first parent node matching type.</returns>
        public T GetNearestParent<T>() where T : class
        {
            // Starts from this node's parent, so this node itself is never returned.
            for (var node = (STNode)this; node.Parent != null; node = (STNode)node.Parent)
            {
                if (node.Parent is T)
                    return (T)(node.Parent);
            }
            return null;
        }

        /// <summary>
        /// Gets the metadata of the first parent node matching by type and also holding the requested metadata.
        /// </summary>
        /// <typeparam name="Tparent">The type the parent node should have.</typeparam>
        /// <typeparam name="Tmeta">The type of the metadata.</typeparam>
        /// <returns>An instance of the metadata type or null.</returns>
        public Tmeta TryGetParentMetadata<Tparent, Tmeta>() where Tparent : STNode where Tmeta : class
        {
            for (var node = (STNode)this; node.Parent != null; node = (STNode)node.Parent)
            {
                if (node.Parent is Tparent)
                {
                    var meta = ((Tparent)node.Parent).TryGetMetadata<Tmeta>();
                    // A parent of the right type without this metadata is skipped, and the search
                    // continues upward.
                    if (meta is Tmeta)
                        return (Tmeta)meta;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the metadata assigned to the specified key of the first parent node matching by type and also holding the requested metadata.
        /// </summary>
        /// <typeparam name="Tparent">The type the parent node should have.</typeparam>
        /// <typeparam name="Tmeta">The type of the metadata.</typeparam>
        /// <param name="key">The metadata assignment key.</param>
        /// <returns>An instance of the metadata type or null.</returns>
        public Tmeta TryGetParentMetadata<Tparent, Tmeta>(String key) where Tparent : STNode where Tmeta : class
        {
            for (var node = (STNode)this; node.Parent != null; node = (STNode)node.Parent)
            {
                if (node.Parent is Tparent)
                {
                    var meta = ((Tparent)node.Parent).TryGetMetadata<Tmeta>(key);
                    if (meta is Tmeta)
                        return (Tmeta)meta;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets an enumerable of all of this parents.
        /// </summary>
        public IEnumerable<STNode> GetParents()
        {
            var node = this;
            while (node.Parent != null)
            {
                if (node.Parent is STNode)
                    yield return (STNode)node.Parent;
                // The cast throws if a non-STNode parent appears, even though the line above
                // tolerates one.
                node = (STNode)node.Parent;
            }
        }

        /// <summary>
        /// Sets the ignore in specified conditionally.
        /// </summary>
        /// <param name="condition"><c>true</c> if it is needed to set; otherwise, <c>false</c>.</param>
        /// <param name="phases">Indicates phases where node should be ignored.</param>
        public void SetIgnoreInIf(bool condition, CompilationPhases phases)
        {
            if (condition)
                IgnoreIn |= phases;
        }

        /// <summary>
        /// Sets the phases where node should be ignored.
        /// </summary>
        /// <param name="phases">Indicates phases where node should be ignored.</param>
        public void SetIgnoreIn(CompilationPhases phases)
        {
            IgnoreIn |= phases;
        }

        /// <summary>
        /// Checks whether the instance can be ignored by specified phases setting.
        /// </summary>
        /// <param name="phases">Indicates phases where node should be ignored.</param>
        /// <returns>True if specified phases are setup for node; otherwise false.</returns>
        public bool IsIgnored(CompilationPhases phases)
        {
            // True if any requested phase bit is set, not all of them.
            return (IgnoreIn & phases) > 0;
        }

        #endregion // Public API

        #region Object overrides and interfaces

        /// <summary>
        /// Returns a string representation of the instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (this.IsNil)
                return "nil";
            if (Token == null)
                return null;
            return STgrammarParser.tokenNames[base.Type];
        }

        /// <summary>
        /// Returns a hash code of the instance.
        /// </summary>
        /// <returns></returns>
        public sealed override int GetHashCode()
        {
            // Mixes the token type into the reference hash; it does not change equality.
            return base.GetHashCode() ^ base.Type;
        }

        /// <summary>
        /// Creates a copy of the instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // A shallow copy that shares children, token, metadata dictionary and cached unit node
            // with the original.
            return this.MemberwiseClone();
        }

        #endregion // Object overrides and interfaces

    }
}
