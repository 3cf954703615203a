/*
 * Loads, stores and composes a project's user-defined HMI data types and the instances built from
 * them. LoadFrom reads type nodes and instance models through the nested SerializationProxy inside
 * a DatasetSerializationContext, reports each deferred type reference that stays unresolved, and
 * then calls Compose. Compose runs a DatasetComposer, which resolves every type by name, caching
 * results and detecting cycles, and then rebuilds each instance into a tree of child models with
 * offsets, depths and value indices. Compose then publishes the types, the filtered nodes, the
 * rebuilt instances, the collected diagnostics and the error flag. StoreTo writes the current
 * TypeNodes and InstanceNodes back out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    /// <summary>
    /// Represents the data point dataset in a project.
    /// </summary>
    public partial class HmiUserDataset : PropertyChangedNotifierBase, IPersistentDocument
    {
        #region Diagnostics

        /// <summary>
        /// Backing field for HasErrors; it is set only at the end of Compose, from the tracking
        /// sink's error count.
        /// </summary>
        private bool m_HasErrors;

        /// <summary>
        /// Null until Compose first runs; afterwards it holds every diagnostic from the last
        /// composition, in the order they were reported.
        /// </summary>
        public IReadOnlyList<Diagnostic> Diagnostics { get; private set; }

        public bool HasErrors
        {
            get => m_HasErrors;
            private set => ChangeProperty(ref m_HasErrors, value);
        }

        #endregion

        #region Types

        /// <summary>
        /// Keyed by type name, and pairs each source node with its composed definition. Only
        /// Compose assigns it, so before Compose TypeNames, Types and non-native lookups in
        /// TryResolveType dereference null and throw.
        /// </summary>
        private IReadOnlyDictionary<string, (TypeNode Node, ITypeDefinition Type)> m_Types;

        public IEnumerable<string> TypeNames => m_Types.Keys;
        public IEnumerable<(TypeNode Node, ITypeDefinition Type)> Types => m_Types.Values;

        /// <summary>
        /// Resolve a <see cref="ITypeDefinition"/> by name.
        /// </summary>
        /// <param name="name">The type reference.</param>
        /// <param name="type">The <see cref="ITypeDefinition"/> which was resolved, or <c>null</c>.</param>
        /// <returns><c>True</c> if resolved successfully, otherwise <c>false</c>.</returns>
        public bool TryResolveType(string name, [MaybeNullWhen(false)] out ITypeDefinition type)
        {
            // Native types are checked first, so a user type that has the same name as a native
            // type is never returned here.
            if (NativeTypeNode.GetNativeTypeFromName(name, out var nativeType)) {
                type = nativeType.NativeType;
                return true;
            }

            if (m_Types.TryGetValue(name, out var result)) {
                type = result.Type;
                return true;
            }

            type = null;
            return false;
        }

        #endregion

        /// <summary>
        /// Build the ITypeDefinition objects from the nodes list.
        /// </summary>
        public void Compose(List<TypeNode> typeNodes, List<InstanceModel> instances, IDiagnosticSink sink = null)
        {
            // The tracking sink records every diagnostic and counts errors, and forwards to the
            // caller's sink when one is given; a null sink is allowed.
            var sink2 = new TrackingSink(sink);
            var composer = new DatasetComposer(typeNodes, instances, sink2);

            // Types are composed before instances are rebuilt, so instance lookups mostly hit the
            // composer's cache and all type diagnostics come before instance diagnostics.
            m_Types = composer.ComposeTypes();
            // TypeNodes is replaced by the composer's filtered set: nodes that are null, have a
            // blank name or repeat an earlier name are dropped. A later StoreTo therefore persists
            // only the kept nodes.
            TypeNodes = composer.TypeNodes.ToList();
            // InstanceNodes becomes the rebuilt list rather than the list that was passed in.
            InstanceNodes = composer.RebuildInstances();
            Diagnostics = sink2.Diagnostics;
            HasErrors = sink2.HasErrors;
        }

        private WeakReferenceKey<Item> m_ParentItemWeak;
        public Item ParentItem => m_ParentItemWeak.Target;

        /// <summary>
        /// A missing parent item yields null through the null-conditional call.
        /// </summary>
        public Item HmiProject => ParentItem?.ParentsFirstOrDefault("hmi_project");

        private List<TypeNode> m_TypeNodes;
        public List<TypeNode> TypeNodes
        {
            get => m_TypeNodes;
            set => ChangeProperty(ref m_TypeNodes, value);
        }

        private List<InstanceModel> m_InstanceNodes;
        public List<InstanceModel> InstanceNodes
        {
            get => m_InstanceNodes;
            set => ChangeProperty(ref m_InstanceNodes, value);
        }

        private bool m_IsDeleted;
        public bool IsDeleted
        {
            get => m_IsDeleted;
            set => ChangeProperty(ref m_IsDeleted, value);
        }

        /// <summary>
        /// The lists start empty so TypeNodes and InstanceNodes are not null before a load or a
        /// composition.
        /// </summary>
        public HmiUserDataset(Item parentItem)
        {
            m_ParentItemWeak = DefferedExtensions.AsWeakKey(parentItem);
            m_TypeNodes = [];
            m_InstanceNodes = [];
        }

        #region Serialization

        protected const string XML_DatasetKey = "hmiUserDataset";
        protected const string XML_TypeNodes = "typeNodes";
        protected const string XML_InstanceNodes = "instanceNodes";

        private sealed partial class SerializationProxy : IRalrovoSerializable
        {
            public readonly HmiUserDataset Dataset;
            /// <summary>
            /// StoreTo fills this with both kinds of node; WriteTo splits it again by runtime type,
            /// and an object that is neither kind is not written.
            /// </summary>
            public readonly List<IRalrovoSerializable> Objects;

            public SerializationProxy(HmiUserDataset dataset)
            {
                Dataset = dataset;
                Objects = [];
            }

            #region Serialization
            /// <summary>
            /// Set only by ReadFrom; LoadFrom reads both lists back from the proxy once ReadRoot
            /// returns.
            /// </summary>
            public List<TypeNode> TypeNodes { get; private set; }
            public List<InstanceModel> InstanceNodes { get; private set; }


            public string DefaultName => XML_DatasetKey;
            public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

            public void ReadFrom(IReader reader)
            {
                TypeNodes = reader.ReadListOfObjects<TypeNode>("http://dev.jalmedor.eu/shark-ide-2", XML_TypeNodes).ToList();
                InstanceNodes = reader.ReadListOfObjects<InstanceModel>("http://dev.jalmedor.eu/shark-ide-2", XML_InstanceNodes).ToList();
            }


            public void WriteTo(IWriter writer)
            {
                // Type nodes and instances go to two separate lists under the dataset element,
                // type nodes first, in the order they appear in Objects.
                writer.WriteListOfObjects("http://dev.jalmedor.eu/shark-ide-2", XML_TypeNodes, Objects.OfType<TypeNode>());
                writer.WriteListOfObjects("http://dev.jalmedor.eu/shark-ide-2", XML_InstanceNodes, Objects.OfType<InstanceModel>());
            }
            #endregion
        }

        /// <summary>
        /// Reading happens inside the serialization context. The deferred references are then
        /// resolved, and the context is disposed before Compose runs.
        /// </summary>
        public void LoadFrom(Stream documentData)
        {
            List<TypeNode> typeNodes;
            List<InstanceModel> instanceNodes;

            using (var ctx = new DatasetSerializationContext(sink: null)) {
                var reader = new RalrovoXmlSerializer(documentData);

                var proxy = reader.ReadRoot<SerializationProxy>("http://dev.jalmedor.eu/shark-ide-2", XML_DatasetKey, this);
                typeNodes = proxy.TypeNodes;
                instanceNodes = proxy.InstanceNodes;

                // Each name that ResolveDeferredReferences returns becomes an Error diagnostic on
                // that type. It is reported only if the context exposes a sink.
                foreach (var name in ctx.ResolveDeferredReferences()) {
                    var target = DiagnosticTarget.Type(name);
                    string message = SH.Format(GT._("Reference to an unknown type '{0}'."), name);
                    var d = new Diagnostic(DiagnosticSeverity.Error, target, message);
                    ctx.Sink?.Report(d);
                }
            }

            // No sink is passed, so composition diagnostics are kept only in Diagnostics and
            // HasErrors.
            Compose(typeNodes, instanceNodes);
        }

        /// <summary>
        /// Only the source nodes and instance models are written; composed types are rebuilt on the
        /// next load.
        /// </summary>
        public void StoreTo(Stream documentData)
        {
            var writer = new RalrovoXmlSerializer(documentData);

            var proxy = new SerializationProxy(this);

            proxy.Objects.AddRange(TypeNodes);
            proxy.Objects.AddRange(InstanceNodes);

            writer.WriteRoot("http://dev.jalmedor.eu/shark-ide-2", XML_DatasetKey, proxy);
        }

        /// <summary>
        /// Resolves type nodes into definitions on demand, with memoisation and cycle detection. As
        /// the ITypeBuilder handed to TypeNode.ComposeType, it is called back for each referenced
        /// type, so resolution recurses through dependencies.
        /// </summary>
        internal sealed class DatasetComposer : ITypeBuilder
        {
            private readonly List<InstanceModel> m_Instances;

            private readonly Dictionary<string, TypeNode> m_Nodes;
            private readonly Dictionary<string, (TypeNode Node, ITypeDefinition Type)> m_ResolvedTypes;

            /// <summary>
            /// Names being composed on the current recursion path; meeting one of them again means
            /// the definition refers to itself through a cycle.
            /// </summary>
            private readonly HashSet<string> m_InProgress;
            /// <summary>
            /// Names seen more than once among the input nodes; each is reported once, however many
            /// repeats it has.
            /// </summary>
            private readonly HashSet<string> m_DuplicateNames;

            /// <summary>
            /// The node being composed. It is saved and restored around each nested composition, so
            /// after a dependency finishes it points at the enclosing type again.
            /// </summary>
            private TypeNode m_Current;

            public DatasetComposer(IEnumerable<TypeNode> nodes, IEnumerable<InstanceModel> instances, IDiagnosticSink sink)
            {
                if (nodes is null) {
                    throw new ArgumentNullException(nameof(nodes));
                }

                // The instances argument must not be null, because LINQ's ToList throws
                // ArgumentNullException on a null source.
                m_Instances = instances.ToList();
                // The invariant-culture comparer is case-sensitive, so 'Motor' and 'motor' are
                // separate type names.
                m_Nodes = new(StringComparer.InvariantCulture);
                m_ResolvedTypes = new(StringComparer.InvariantCulture);
                m_InProgress = new(StringComparer.InvariantCulture);
                m_DuplicateNames = new(StringComparer.InvariantCulture);

                // The first definition wins. For input nodes A, B, A, m_Nodes keeps the first A
                // and B, and m_DuplicateNames holds A.
                foreach (var node in nodes) {
                    if (node is null || string.IsNullOrWhiteSpace(node.Name)) {
                        continue;
                    }

                    if (!m_Nodes.ContainsKey(node.Name)) {
                        m_Nodes[node.Name] = node;
                    }
                    else {
                        _ = m_DuplicateNames.Add(node.Name);
                    }
                }

                // Assigned before the duplicate loop below, which reports through this composer's
                // Report; a null sink is replaced so reporting never dereferences null.
                DiagnosticSink = sink ?? DummyDiagnosticSink.Instance;

                foreach (var name in m_DuplicateNames) {
                    var target = DiagnosticTarget.Type(name);
                    string message = SH.Format(GT._("Type name '{0}' is not unique in scope; only the first definition will be used"), name);

                    this.Error(target, message);
                }
            }

            public IEnumerable<TypeNode> TypeNodes => m_Nodes.Values;

            public IDiagnosticSink DiagnosticSink { get; }

            public IReadOnlyDictionary<string, (TypeNode Node, ITypeDefinition Type)> ComposeTypes()
            {
                // Each name is resolved, and names already composed as dependencies of earlier
                // ones come from the cache. A type whose composition throws is never cached and is
                // missing from the returned dictionary.
                List<string> typeNames = [.. m_Nodes.Keys];
                for (int i = 0; i < typeNames.Count; i++) {
                    _ = ResolveByName(typeNames[i], out var _); // The process is recursive and will add all types.
                }

                return m_ResolvedTypes;
            }

            public List<InstanceModel> RebuildInstances()
            {
                var results = new List<InstanceModel>(m_Instances.Count);

                foreach (var instance in m_Instances) {
                    results.Add(RebuildInstance(instance));
                }

                return results;
            }

            private InstanceModel RebuildInstance(InstanceModel instance)
            {
                // The returned model starts from instance.Clone(); it is the clone that gets the
                // type reference, offsets and children.
                var result = instance.Clone();

                // On failure the instance gets an Error, an unresolved type reference and
                // IsComposed false, and it is returned without children.
                if (!TryResolveType(instance.TypeReference, out var resolvedType, out var typeNode)) {
                    var unresolved = instance.TypeReference.Name;

                    var target = DiagnosticTarget.Instance(instance.Name);
                    string message = SH.Format(GT._("Invalid type: '{0}'"), unresolved);

                    this.Error(target, message);

                    result.TypeReference = TypeReference.Unresolved(unresolved);
                    result.IsComposed = false;

                    return result;
                }

                // A resolved root starts at offset 0, value index 0 and depth 0; child offsets and
                // depths are computed from these values.
                result.TypeReference = new(typeNode);
                result.ResolvedType = resolvedType;
                result.Offset = 0;
                result.ValueIndex = 0;
                result.Depth = 0;
                // A type that is not primitive, struct or bit flags falls into the unsupported
                // branch below.
                result.IsComposed = ProcessInstanceType(result, resolvedType);

                return result;
            }

            /// <summary>
            /// Returns whether the whole subtree is composed. Primitives end the recursion, while
            /// structs and bit flags add one child per field or bit and recurse into it.
            /// </summary>
            private bool ProcessInstanceType(InstanceModel result, ITypeDefinition type)
            {
                if (type is IPrimitiveType) {
                    return true;
                }

                if (type is IStructTypeDefinition structType) {
                    bool isComposed = true;

                    var childNodes = new List<InstanceModel>();

                    int valueIndex = 0;
                    int childDepth = result.Depth + 1;

                    // Each child's offset adds the field offset to the parent's offset. If a field
                    // at 4 holds a struct whose field is at 2, the grandchild's offset is 6 and
                    // its depth is 2. Value indices count 0, 1, 2 within each parent.
                    foreach (var field in structType.Fields) {
                        var cn = new InstanceModel() {
                            IsRootNode = false,
                            Name = field.Name,
                            ResolvedType = field.Type,
                            TypeReference = new(field.Type.NameIdentifier.Value),
                            Offset = result.Offset + field.Offset,
                            ValueIndex = valueIndex++,
                            Depth = childDepth,
                            Parent = result,
                            IsComposed = true
                        };

                        // The call runs for every field even after a failure, because &= is not
                        // short-circuiting, so every subtree is built. A single unsupported
                        // descendant makes every ancestor report false.
                        isComposed &= ProcessInstanceType(cn, field.Type);
                        childNodes.Add(cn);
                    }

                    result.Children = childNodes;

                    return isComposed;
                }

                if (type is IBitFlagsType bitFlagsType) {
                    var childNodes = new List<InstanceModel>();

                    int valueIndex = 0;
                    bool isComposed = true;
                    int childDepth = result.Depth + 1;

                    // Bit children get Offset 0 instead of the parent's offset plus a field
                    // offset, and they take the bit's value type.
                    foreach (var bit in bitFlagsType.BitFlags) {
                        var cn = new InstanceModel() {
                            IsRootNode = false,
                            Name = bit.Name,
                            ResolvedType = bit.ValueType,
                            TypeReference = new(bit.ValueType.NameIdentifier.Value),
                            Offset = 0,
                            ValueIndex = valueIndex++,
                            Depth = childDepth,
                            Parent = result,
                            IsComposed = true
                        };

                        isComposed &= ProcessInstanceType(cn, bit.ValueType);
                        childNodes.Add(cn);
                    }

                    result.Children = childNodes;

                    return isComposed;
                }

                // Any type that is not primitive, struct or bit flags ends here. The diagnostic is
                // an instance target whose name is the type's name.
                string message = SH.Format("Unsupported type: '{0}'", type.NameIdentifier.OptEscapedValue);

                var target = DiagnosticTarget.Instance(type.NameIdentifier.OptEscapedValue);

                this.Error(target, message);

                return false;
            }

            /// <summary>
            /// The 'as' cast gives null when the resolved type is of another kind, so the method
            /// then returns false.
            /// </summary>
            public bool TryResolveSpecificType<TSpecific>(TypeReference reference, out TSpecific specificType) where TSpecific : class, ITypeDefinition
            {
                specificType = ResolveByName(reference.Name, out _) as TSpecific;

                return specificType is object;
            }

            /// <summary>
            /// Success is a reference comparison against the UnresolvedTypeDefinition singleton,
            /// which covers missing, empty and cyclic names alike.
            /// </summary>
            public bool TryResolveType(TypeReference reference, out ITypeDefinition type, out TypeNode typeNode)
            {
                type = ResolveByName(reference.Name, out typeNode);

                return type != UnresolvedTypeDefinition.Instance;
            }

            /// <summary>
            /// Lookup order: an empty name, then the cache, then native types, then the user nodes;
            /// only then is the type composed. Native and unknown results are not cached, so they
            /// are looked up again on each call.
            /// </summary>
            private ITypeDefinition ResolveByName(string name, out TypeNode typeNode)
            {
                if (string.IsNullOrEmpty(name)) {
                    typeNode = TypeNode.UnresolvedInstance;
                    return UnresolvedTypeDefinition.Instance;
                }

                if (m_ResolvedTypes.TryGetValue(name, out var resolved)) {
                    typeNode = resolved.Node;
                    return resolved.Type;
                }

                if (NativeTypeNode.GetNativeTypeFromName(name, out var nativeItem)) {
                    typeNode = nativeItem;
                    return nativeItem.NativeType;
                }

                if (!m_Nodes.TryGetValue(name, out typeNode)) {
                    typeNode = TypeNode.UnresolvedInstance;
                    return UnresolvedTypeDefinition.Instance;
                }

                // A name already on the path is a cycle. For A using B and B using A, resolving A
                // resolves B, which meets A again: A gets the error, and B's composition receives
                // the unresolved definition.
                if (!m_InProgress.Add(name)) {
                    var errorTarget = DiagnosticTarget.Type(name);
                    string errorMessage = SH.Format(GT._("Type '{0}' is part of a definition cycle and has no finite layout."), name);
                    this.Error(errorTarget, errorMessage);
                    typeNode = TypeNode.UnresolvedInstance;
                    return UnresolvedTypeDefinition.Instance;
                }

                var previous = m_Current;
                m_Current = typeNode;

                try {
                    // ComposeType calls back into this builder for referenced types, so this is
                    // the recursive step; only a successful return is cached.
                    var resolvedType = typeNode.ComposeType(this);
                    m_ResolvedTypes[name] = (typeNode, resolvedType);

                    return resolvedType;
                }
                finally {
                    // The finally block restores m_Current and clears the in-progress mark even if
                    // ComposeType throws, so later lookups of the name are not mistaken for
                    // cycles.
                    m_Current = previous;
                    m_InProgress.Remove(name);
                }
            }

            /// <summary>
            /// ITypeBuilder diagnostics and this composer's own errors all go to the sink chosen in
            /// the constructor.
            /// </summary>
            public void Report(Diagnostic diagnostic) => DiagnosticSink.Report(diagnostic);
        }
        #endregion
    }
}
