/*
 * Reads one SVG path attribute chosen by an XPath query and turns its coordinates into an array of
 * points. In the query, the "svg" prefix is bound to the SVG namespace.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    class SVGTransform
    {
        protected static NameTable m_NameTable;
        protected static XmlNamespaceManager m_NamespaceManager;

        static SVGTransform()
        {
            m_NameTable = new NameTable();
            m_NamespaceManager = new XmlNamespaceManager(m_NameTable);
            m_NamespaceManager.AddNamespace("svg", "http://www.w3.org/2000/svg");
        }

        public static PointF[] GetPath(XmlDocument doc, string xPathQuery)
        {
            XPathExpression expression = XPathExpression.Compile(xPathQuery, m_NamespaceManager);

            XPathNavigator attr = doc.CreateNavigator().SelectSingleNode(expression);
            string pathString = attr.Value;
            // Splitting on spaces, commas and the letters M, L and z leaves only numbers: "M 0,0 L
            // 10,5 z" yields 0, 0, 10, 5 and so the points (0,0) and (10,5).
            string[] pathElements = pathString.Split(new char[] { ' ', ',', 'z', 'L', 'M' }, StringSplitOptions.RemoveEmptyEntries);
            PointF[] path = new PointF[pathElements.Length / 2];
            int i = 0;
            int j = 0;
            while (i < pathElements.Length)
            {
                // XmlConvert reads numbers in invariant format, with a dot as the decimal
                // separator.
                path[j].X = XmlConvert.ToSingle(pathElements[i]);
                path[j].Y = XmlConvert.ToSingle(pathElements[i + 1]);
                j++;
                i += 2;
            }
            return path;

        }
    }
}
