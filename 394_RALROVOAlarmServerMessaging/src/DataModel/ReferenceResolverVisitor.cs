/*
 * Maps every node of a document's configuration model by InternalId, then points each reference
 * held by nodes reporting NeedsResolving at the node with that id. Resolve runs the whole
 * traversal before FixAllUnlinked because a reference may name a node that is visited after the
 * node referring to it.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    using RALROVO.Core.VisitorPattern;
    using RALROVO.AlarmServer.Messaging.DataModel.VisitorActions;
    using RALROVO.DataModel.VisitorPattern;

    public class ReferenceResolverVisitor: VisitorBase
    {
        ConfigurationDocument m_Document;

        Dictionary<Guid, SerializableNodeBase> m_Map = 
            new Dictionary<Guid, SerializableNodeBase>();

        List<IReferencing> m_Unlinked = new List<IReferencing>();

        public ReferenceResolverVisitor()
            : base(true)
        {
        }


        public bool OnVisiting(SerializableNodeBase item)
        {
            // Dictionary.Add throws when two nodes share an InternalId, which aborts the whole
            // resolve.
            m_Map.Add(item.InternalId, item);
            if (item is IReferencing &&
                ((IReferencing)item).NeedsResolving)
            {
                m_Unlinked.Add((IReferencing)item);
            }

            return true;
        }


        void FixAllUnlinked()
        {
            SerializableNodeBase target;
            foreach (var s in m_Unlinked)
            {
                foreach (var item in s.References)
                {
                    // On a miss TryGetValue sets target to null, so an id with no matching node
                    // leaves Reference null instead of carrying over the previous match.
                    m_Map.TryGetValue(item.m_ReferencedInternalId, out target);
                    item.Reference = target;
                }
            }
        }


        public static void Resolve(ConfigurationDocument document)
        {
            var h = new ReferenceResolverVisitor();
            h.m_Document = document;
            new SimpleTraverser(h).RunVisitorOn(h.m_Document.ConfigurationModel);
            h.FixAllUnlinked();
        }

    }
}
