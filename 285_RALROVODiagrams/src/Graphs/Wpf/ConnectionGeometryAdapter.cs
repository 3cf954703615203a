using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace RALROVO.Diagrams.Graphs.Wpf {
    #region Connection External geometry types
    /// <summary>
    /// Converts provided port into "anchor" point(tangent to the border of the node and normal to the provided port) 
    /// for other port, which is not child of the node, provided to PortConnectionGeometry. 
    /// The idea is that you do not bother for exact tangent position by mouse and normal anchor is being 
    /// attached to the tangent position to port, found which does not belong to the node. 
    /// All input from specified port is just ignored and substituted by "anchor" position
    /// </summary>
    public class ConnectionGeometryAdapter : IConnectionGeometricalDescription {
        /// <summary>
        /// These stored values are used only while no port is set.
        /// </summary>
        Vector m_dir = new Vector();
        Point m_point;
        GraphicalPort m_port;

        Transform m_tr = null;

        public Point LinkSnapPoint {
            get {
                // With a port set, the getter forwards to the port and overwrites any value set
                // earlier. A port that does not describe its geometry throws.
                if (m_port != null) {
                    var desc = m_port as IConnectionGeometricalDescription;
                    if (desc != null)
                        m_point = desc.LinkSnapPoint;
                    else
                        throw new NotImplementedException();
                }
                return m_point;
            }
            set { m_point = value; }
        }

        public Vector LinkSnapDirection {
            get {
                if (m_port != null) {
                    var desc = m_port as IConnectionGeometricalDescription;
                    if (desc != null)
                        m_dir = desc.LinkSnapDirection;
                    else
                        throw new NotImplementedException();
                }
                return m_dir;
            }
            set { m_dir = value; }
        }
        /// <summary>
        /// You can set additional transform to change anchor position/direction on the fly 
        /// </summary>
        public Transform Transform {
            get { return m_tr; }
            set { m_tr = value; }
        }
        /// <summary>
        /// Optional port value, if it is used as alternative of real graph port geometry during view
        /// </summary>
        public GraphicalPort Port {
            get { return m_port; }
            set {
                CheckPort(value);
                m_port = value;
            }
        }

        protected void CheckPort(GraphicalPort port) {
            // A null port is allowed and means the stored point and direction are used. A non-null
            // port must already be attached to a node.
            if (port != null && port.ParentGraphicalNode == null) {
                throw new ArgumentException("provided port must be already part of node");
            }
        }

        public ConnectionGeometryAdapter(GraphicalPort portToAdapt) {
            CheckPort(portToAdapt);
            m_port = portToAdapt;
        }
    }

    #endregion
}
