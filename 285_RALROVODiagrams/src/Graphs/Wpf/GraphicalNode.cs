using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Wpf;

namespace RALROVO.Diagrams.Graphs.Wpf
{
    /// <summary>
    /// The diagram element of a graph's node (written from its callers in 285 and the FBD
    /// editor 369). It stands where its view (<see cref="INodeView"/>: translation, rotation) puts
    /// it, and carries its ports: their views are the members of the node's port group, whose
    /// transform is the node's, so the ports move with the node.
    /// </summary>
    public class GraphicalNode : DiagramElementBase
    {
        private readonly LogicalGroup m_PortsGroup = new LogicalGroup();
        private readonly IDisposable m_PortsSubscription;

        /// <summary>A node that is its own model (when it implements <see cref="ILogicalNodeModel"/>).</summary>
        public GraphicalNode(Graph parentGraph)
            : this(parentGraph, null, true)
        {
        }

        public GraphicalNode(Graph parentGraph, ILogicalNodeModel model)
            : this(parentGraph, model, false)
        {
        }

        private GraphicalNode(Graph parentGraph, ILogicalNodeModel model, bool self)
        {
            WrappedModel = self ? this as ILogicalNodeModel : model;
            ParentGraph = parentGraph;
            AbstractView = ParentGraph.GetAbstractGraphViewFor(self ? (object)this : model);
            DataContext = AbstractView;

            if (AbstractView is INodeView)
            {
                SetBinding(DiagramComponent.TranslationProperty, new Binding("Translation") { Mode = BindingMode.TwoWay });
                SetBinding(DiagramComponent.RotationProperty, new Binding("Rotation") { Mode = BindingMode.TwoWay });
            }

            // ports the model has now and gets later join the node's port group
            if (WrappedModel != null)
            {
                foreach (var port in WrappedModel.Ports)
                    AddPort(port);
                m_PortsSubscription = WrappedModel.Ports.AddCollectionChangedHandler(AddPort, RemovePort,
                    () =>
                    {
                        foreach (var port in WrappedModel.Ports)
                            AddPort(port);
                    });
            }
        }

        public ILogicalNodeModel WrappedModel { get; private set; }

        public IViewModel AbstractView { get; private set; }

        public Graph ParentGraph { get; private set; }

        /// <summary>The views of the node's ports.</summary>
        public IEnumerable<GraphicalPort> Ports
        {
            get
            {
                var model = WrappedModel;
                if (model == null)
                    return Enumerable.Empty<GraphicalPort>();
                return model.Ports.Select(ViewOf);
            }
        }

        public override HostingTarget AllowedHostingTarget
        {
            get { return HostingTarget.Graph; }
        }

        /// <summary>
        /// Called after the node was moved or turned: its position goes to its view (the bindings
        /// carry it) and the port group takes the node's transform.
        /// </summary>
        public virtual void OnNodePositionChanged()
        {
            var binding = GetBindingExpression(DiagramComponent.TranslationProperty);
            if (binding != null)
                binding.UpdateSource();
            binding = GetBindingExpression(DiagramComponent.RotationProperty);
            if (binding != null)
                binding.UpdateSource();
            UpdatePortsGroup();
        }

        protected internal override void OnTransformChanged()
        {
            base.OnTransformChanged();
            UpdatePortsGroup();
        }

        private void UpdatePortsGroup()
        {
            DiagramComponent.SetLogicalGroup(m_PortsGroup, DiagramComponent.GetLogicalGroup(this));
            bool allow = DiagramComponent.AllowTransformationChanged;
            DiagramComponent.AllowTransformationChanged = false;
            try
            {
                DiagramComponent.SetTranslation(m_PortsGroup, DiagramComponent.GetTranslation(this));
                DiagramComponent.SetRotation(m_PortsGroup, DiagramComponent.GetRotation(this));
                DiagramComponent.SetGeneralTransform(m_PortsGroup, DiagramComponent.GetGeneralTransform(this));
            }
            finally
            {
                DiagramComponent.AllowTransformationChanged = allow;
            }
            m_PortsGroup.TransformChanged();
        }

        /// <summary>The port's view (a port that is its own view stands for itself).</summary>
        private GraphicalPort ViewOf(ILogicalPortModel port)
        {
            return port as GraphicalPort ?? ParentGraph.GetViewFor(port);
        }

        private void AddPort(ILogicalPortModel port)
        {
            var view = ViewOf(port);
            if (!m_PortsGroup.Contains(view))
                m_PortsGroup.Add(view);
        }

        private void RemovePort(ILogicalPortModel port)
        {
            m_PortsGroup.Remove(ViewOf(port));
        }
    }
}
