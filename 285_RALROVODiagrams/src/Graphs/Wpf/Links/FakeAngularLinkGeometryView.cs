/*
 * A minimal ILinkView that only stores a sequence of control points and keeps the reference it is
 * given. A null or single-point sequence makes AngularLinkGeometry route the link as a direct
 * link.
 */
using RALROVO.ApplicationModel;
using RALROVO.Diagrams.Graphs.Wpf.Links;
using RALROVO.Diagrams.Wpf;
using System.Collections.Generic;
using System.Windows;

namespace RALROVO.Diagrams.Graphs.Wpf.Links
{
    public class FakeAngularLinkGeometryView : ILinkView
    {
        private IEnumerable<Point> m_LinkControlPoints;

        #region ILinkView implementation

        public IEnumerable<Point> LinkControlPoints
        {
            get { return m_LinkControlPoints; }
            set { m_LinkControlPoints = value; }
        }

        #endregion ILinkView implementation
    }
}
