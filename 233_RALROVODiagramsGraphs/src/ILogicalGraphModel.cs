using RALROVO.Core.Collections;

using System.Linq.Expressions;

namespace RALROVO.Diagrams.Graphs
{
    /// <summary>
    /// Each type parameter must implement both its generic and plain interface, tying nodes to
    /// their ports, ports back to nodes, and links to ports.
    /// </summary>
    public interface ILogicalGraphModel<N, P, L> 
        where N: class, ILogicalNodeModel<P>, ILogicalNodeModel
        where P: class, ILogicalPortModel<N>, ILogicalPortModel
        where L: class, ILogicalLinkModel<P>, ILogicalLinkModel
    {
        /// <summary>
        /// Gets an instance of a <see cref="IObservableList{T}"/> over nodes.
        /// </summary>
        IObservableList<N> Nodes { get; }

        /// <summary>
        /// Gets an instance of a <see cref="IObservableList{T}"/> over ports.
        /// </summary>
        IObservableList<P> Ports { get;}

        /// <summary>
        /// Gets an instance of a <see cref="IObservableList{T}"/>
        /// </summary>
        IObservableList<L> Links {get;}

    }
}
