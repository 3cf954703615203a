namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    using System.Windows;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Nt;
    using RALROVO.Diagrams.Graphs.Wpf;
    using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
    using RALROVO.Diagrams.Graphs.Wpf.Tools;
    using RALROVO.Diagrams.Wpf;
    using RALROVO.Diagrams.Wpf.Event;
    using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

    /// <summary>
    /// Represents an operation linking to a port of a node.
    /// </summary>
    public class LinkingToPortOperation
    {
        /// <summary>
        /// Gets or sets desired orientation of the port.
        /// </summary>
        public PortOrientation DesiredOrientation { get; set; }

        /// <summary>
        /// Gets name of the port. Used for human readable port name rendering.
        /// </summary>
        public string Name
        {
            get
            {
                // Without a port, the name is a placeholder chosen by orientation: "+ in" only for
                // Input, "+ out" for any other orientation.
                if (Port == null)
                {
                    if (DesiredOrientation != PortOrientation.Input)
                    {
                        return "+ out";
                    }

                    return "+ in";
                }

                return Port.GetDisplayName();
            }
        }

        /// <summary>
        /// Stores associated port.
        /// </summary>
        public FbdPort Port;

        /// <summary>
        /// Stores associated node.
        /// </summary>
        public FbdNode Node;
    }
}
