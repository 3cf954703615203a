/*
 * Port contract exposing its owning node and raising change notifications.
 */
using RALROVO.Core.Collections;


namespace RALROVO.Diagrams.Graphs
{
    public interface ILogicalPortModel<N> 
        : System.ComponentModel.INotifyPropertyChanged where N : ILogicalNodeModel
    {
        N Node { get; }
    }
}
