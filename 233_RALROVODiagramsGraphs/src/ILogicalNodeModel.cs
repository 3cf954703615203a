using RALROVO.Core.Collections;

using System;
using System.ComponentModel;

namespace RALROVO.Diagrams.Graphs
{
    /// <summary>
    /// ICloneable does not say whether the clone shares or copies Ports; implementers must decide
    /// and keep it consistent.
    /// </summary>
    public interface ILogicalNodeModel<P> 
        : System.ComponentModel.INotifyPropertyChanged, ICloneable where P : ILogicalPortModel
    {
        /// <summary>
        /// Gets an instance of a <see cref="IObservableList{T}"/>.
        /// </summary>
        IObservableList<P> Ports { get; }

        /// <summary>
        /// This property gets a human readable description of these <see cref="ILogicalNodeModel{P}"/> for the purpose of 
        /// automation.
        /// </summary>
        string AutomationDescription { get; }
    }
}
