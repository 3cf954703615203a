/*
 * Maps type names to type nodes for one loading activity, so that readers can apply a type as soon
 * as it is known or after loading ends. RegisterType fills a name map that is shared under a lock.
 * DeferResolve either applies a native or registered type at once or queues the callback.
 * ResolveDeferredReferences later drains that queue, gives unknown names the unresolved
 * placeholder, and closes the context to further deferrals. The static TryResolveType checks
 * native types first, then the context that is current for the activity.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;

using System;
using System.Collections.Generic;

using RALROVO.ApplicationModel;

/// <summary>
/// Per document context used while loading or resolving an user defined
/// dataset model. The context owns the type name map that is built from
/// the loaded document's types, and collects type references that could
/// not be resolved immediately so they can be resolved once loading is
/// complete.
/// </summary>
public class DatasetSerializationContext(IDiagnosticSink sink = null) : ActivityContextBase
{
    public IDiagnosticSink Sink { get; private set; } = sink;

    public override bool ExtendsLifetime => true;

    public void RegisterType(TypeNode node)
    {
        // Nameless nodes are skipped, and for a duplicate name the first registration wins while
        // later ones are dropped.
        if (node == null || string.IsNullOrWhiteSpace(node.Name))
        {
            return;
        }

        lock (m_TypeMap)
        {
            if (m_TypeMap.ContainsKey(node.Name))
            {
                return;
            }

            m_TypeMap[node.Name] = node;
        }
    }

    public void DeferResolve(string name, Action<TypeNode> apply)
    {
        if (apply == null)
        {
            throw new ArgumentNullException(nameof(apply));
        }

        // Once the queue has been drained, a late deferral would never be applied, so it is
        // rejected.
        if (m_IsResolutionCompleted)
        {
            throw new InvalidOperationException(
                "Deferred resolution has already been completed for this context.");
        }

        // A null or empty name gets the unresolved placeholder at once and is never queued.
        if (string.IsNullOrEmpty(name))
        {
            apply(TypeNode.UnresolvedInstance);
            return;
        }

        if (TryResolveTypeCore(name, out TypeNode node))
        {
            apply(node);
            return;
        }

        m_PendingReferences.Add(new(name, apply));
    }

    public IReadOnlyCollection<string> ResolveDeferredReferences()
    {
        // Each missing name is reported once, even if several references used it, and the
        // comparison is case sensitive.
        HashSet<string> missing = new(StringComparer.InvariantCulture);

        foreach (PendingReference pending in m_PendingReferences)
        {
            if (TryResolveTypeCore(pending.Name, out TypeNode node))
            {
                pending.Apply(node);
                continue;
            }

            missing.Add(pending.Name);
            pending.Apply(TypeNode.UnresolvedInstance);
        }

        // Because the queue is cleared before completion is flagged, a second call finds it empty
        // and returns an empty set.
        m_PendingReferences.Clear();
        m_IsResolutionCompleted = true;

        return missing;
    }

    public static DatasetSerializationContext Current => ActivityContext.GetCurrent<DatasetSerializationContext>();

    public static bool TryResolveType(string name, out TypeNode node)
    {
        node = null;

        if (NativeTypeNode.GetNativeTypeFromName(name, out NativeTypeNode native))
        {
            node = native;
            return true;
        }

        DatasetSerializationContext context = Current;
        // Without a current context, only native type names resolve.
        return context != null && context.TryResolveTypeCore(name, out node);
    }

    private bool TryResolveTypeCore(string name, out TypeNode node)
    {
        node = null;

        if (NativeTypeNode.GetNativeTypeFromName(name, out NativeTypeNode native))
        {
            node = native;
            return true;
        }

        lock (m_TypeMap)
        {
            return m_TypeMap.TryGetValue(name, out node);
        }
    }

    protected override void DisposeCore()
    {
    }

    private readonly struct PendingReference(string name, Action<TypeNode> apply)
    {
        public string Name { get; } = name;
        public Action<TypeNode> Apply { get; } = apply;
    }

    private readonly Dictionary<string, TypeNode> m_TypeMap =
        new(StringComparer.InvariantCulture);

    private readonly List<PendingReference> m_PendingReferences = [];
    private bool m_IsResolutionCompleted;
}
