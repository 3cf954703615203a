namespace RALROVO.Diagrams.Graphs
{
    // The plain (non-generic) views of the graph model (they never came; written from
    // their callers in 233/285 and the FBD editor 369, which casts a graph to
    // ILogicalGraphModel<ILogicalNodeModel, ILogicalPortModel, ILogicalLinkModel> and implements
    // ILogicalLinkModel<ILogicalPortModel>'s From/To beside its own typed ones).

    /// <summary>A node as the diagram sees it: its ports as plain ports.</summary>
    public interface ILogicalNodeModel : ILogicalNodeModel<ILogicalPortModel>
    {
    }

    /// <summary>A port as the diagram sees it: its node as a plain node.</summary>
    public interface ILogicalPortModel : ILogicalPortModel<ILogicalNodeModel>
    {
    }

    /// <summary>A link as the diagram sees it: its ends as plain ports.</summary>
    public interface ILogicalLinkModel : ILogicalLinkModel<ILogicalPortModel>
    {
    }

    /// <summary>A graph as the diagram sees it.</summary>
    public interface ILogicalGraphModel : ILogicalGraphModel<ILogicalNodeModel, ILogicalPortModel, ILogicalLinkModel>
    {
    }

    /// <summary>
    /// The plain link model (a <see cref="LogicalLinkModel{P}"/> over plain ports that is a plain
    /// link): the graph's default link.
    /// </summary>
    public class LogicalLinkModel : LogicalLinkModel<ILogicalPortModel>, ILogicalLinkModel
    {
    }
}
