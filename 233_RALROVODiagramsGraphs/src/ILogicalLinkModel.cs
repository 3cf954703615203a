namespace RALROVO.Diagrams.Graphs
{
    /// <summary>
    /// P is bound to the plain port interface, so links need no node type.
    /// </summary>
    public interface ILogicalLinkModel<P> : System.ComponentModel.INotifyPropertyChanged where P: ILogicalPortModel
    {
        /// <summary>
        /// Gets or sets the origin port.
        /// </summary>
        P From { get; set; }

        /// <summary>
        /// Gets or sets the target port.
        /// </summary>
        P To { get; set; }

    }
}
