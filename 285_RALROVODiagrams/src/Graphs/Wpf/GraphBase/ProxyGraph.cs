/*
 * Builds a Graph on a private in-memory logical graph whose three collections keep each other
 * consistent. Adding a link adds its end ports, and adding a port adds its node. Removing a port
 * or a node clears every link end that points at it. These changes cascade through the
 * collection-change handlers, and Contains checks stop the cascades from adding duplicates.
 */
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using System;
using System.Linq;

namespace RALROVO.Diagrams.Graphs.Wpf.GraphBase
{
    [Obsolete("Do not use this class: It is still not certain that this class will be maintained in future")]
    public class ProxyGraph : Graph
    {
        public ProxyGraph()
            : base(new ProxyLogicalGraph(), null, null)
        {
        }

        private class ProxyLogicalGraph : PropertyChangedNotifierBase, ILogicalGraphModel
        {
            private readonly IDisposable m_Subscription;

            public ProxyLogicalGraph()
            {
                Links = new ObservableCollectionImpl<ILogicalLinkModel>();
                Ports = new ObservableCollectionImpl<ILogicalPortModel>();
                Nodes = new ObservableCollectionImpl<ILogicalNodeModel>();

                // Adding a port also adds its owning node and makes sure the node lists the port.
                // Adding the node then triggers the node handler, whose Contains check skips ports
                // that are already present.
                var cocopDisposable = Ports.AddCollectionChangedHandler(
                    added =>
                    {
                        if (!Nodes.Contains(added.Node)) Nodes.Add(added.Node);
                        if (!added.Node.Ports.Contains(added)) added.Node.Ports.Add(added);
                    },
                    removed =>
                    {
                        // Removing a port sets to null every link's From or To that still points
                        // at it, and then takes it out of its node's port list.
                        foreach (var link in Links)
                        {
                            if (link.From == removed) link.From = null;
                            if (link.To == removed) link.To = null;
                        }

                        if (removed.Node.Ports.Contains(removed)) removed.Node.Ports.Remove(removed);
                    },
                    () =>
                    {
                        foreach (var port in ((ILogicalNodeModel)this).Ports)
                        {
                            if (!Ports.Contains(port)) Ports.Add(port);
                        }
                    });

                // Adding a node adds all of its ports, and each of those passes through the port
                // handler above.
                var nocopDisposable = Nodes.AddCollectionChangedHandler(
                    added =>
                    {
                        foreach (var port in added.Ports)
                        {
                            if (!Ports.Contains(port)) Ports.Add(port);
                        }
                    },
                    removed =>
                    {
                        // ToList takes a snapshot first. Ports.Remove calls the port handler,
                        // which removes the port from this same node's port list while the loop is
                        // still running.
                        foreach (var port in removed.Ports.ToList())
                        {
                            foreach (var link in Links)
                            {
                                if (link.From == port) link.From = null;
                                if (link.To == port) link.To = null;
                            }

                            if (Ports.Contains(port)) Ports.Remove(port);
                        }
                    },
                    () => { throw new NotImplementedException(); });

                // Adding a link registers each of its end ports that is not null, and these pull
                // in their nodes in turn.
                var locoDisposable = Links.AddCollectionChangedHandler(
                    added =>
                    {
                        if (added.From != null && !Ports.Contains(added.From)) Ports.Add(added.From);
                        if (added.To != null && !Ports.Contains(added.To)) Ports.Add(added.To);
                    },
                    removed =>
                    {
                        // Removing a link also removes both of its end ports. The port handler
                        // then clears those ports from every other link that uses them, and from
                        // their nodes.
                        if (Ports.Contains(removed.From)) Ports.Remove(removed.From);
                        if (Ports.Contains(removed.To)) Ports.Remove(removed.To);
                    },
                    () => { throw new NotImplementedException(); });

                // Holds all three subscriptions together as one disposable.
                m_Subscription = CompoundDisposable.Create(locoDisposable, nocopDisposable, cocopDisposable);
            }

            public IObservableList<ILogicalLinkModel> Links { get; private set; }
            public IObservableList<ILogicalNodeModel> Nodes { get; private set; }
            public IObservableList<ILogicalPortModel> Ports { get; private set; }
        }
    }
}
