/*
 * Loads an SVG document into an XDocument, strips what SvgPurifyOptions selects, and writes the
 * result back out. Callers must call Load and check its result before calling Purify or Save,
 * because both use the document that Load stored. Purify makes two passes: the first covers all
 * nodes and removes comments and CDATA; the second covers every element, dropping elements by the
 * black or white list and, on the elements it keeps, dropping namespace declarations and
 * attributes. Each pass walks a snapshot list, so removals during the walk do not disturb it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace RALROVO.SCADA.Modules.Schemas
{
    /// <summary>What <see cref="SvgPurifier.Purify"/> removes from an SVG image.</summary>
    internal sealed class SvgPurifyOptions
    {
        /// <summary>
        /// Removing a declaration does not rename anything. Element and attribute names keep their
        /// namespaces, and XDocument writes whatever declarations it needs when saving.
        /// </summary>
        public bool ResetNamespaces { get; set; }
        public bool RemoveComments { get; set; }
        public bool RemoveCData { get; set; }
        /// <summary>
        /// The two black-list options and the two white-list options are independent. When both
        /// options of a pair are on, an item is removed if either check hits.
        /// </summary>
        public bool RemoveElementsByBlackList { get; set; }
        public bool RemoveAttributesByBlackList { get; set; }
        public bool RemoveElementsByWhiteList { get; set; }
        public bool RemoveAttributesByWhiteList { get; set; }
    }

    /// <summary>
    /// Cleans an uploaded SVG image before the schemas module stores it (the purifier its upload calls
    /// and no part holds): loads the image, removes what the options name (comments, CDATA, foreign
    /// namespace declarations, script and embedding elements, event-handler attributes and script links;
    /// with the white lists, every element and attribute they do not name) and saves it again.
    /// </summary>
    internal sealed class SvgPurifier
    {
        /// <summary>
        /// These two are compared, by NamespaceName, with the value of each namespace declaration.
        /// They are the only declarations ResetNamespaces keeps.
        /// </summary>
        private static readonly XNamespace Svg = "http://www.w3.org/2000/svg";
        private static readonly XNamespace XLink = "http://www.w3.org/1999/xlink";

        /// <summary>
        /// Matching uses the local name only and ignores case, so "Script", or a script element in
        /// any namespace, is removed as well.
        /// </summary>
        private static readonly HashSet<string> ElementBlackList = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "script", "foreignObject", "iframe", "embed", "object", "handler", "listener", "set", "animate" };

        /// <summary>
        /// The list is also matched by local name ignoring case. Any element not named here,
        /// including filter primitives not listed such as feTile, is removed when the white list is
        /// on.
        /// </summary>
        private static readonly HashSet<string> ElementWhiteList = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "svg", "g", "defs", "desc", "title", "metadata", "symbol", "use", "image", "switch", "style", "path", "rect", "circle",
              "ellipse", "line", "polyline", "polygon", "text", "tspan", "textPath", "linearGradient", "radialGradient", "stop",
              "pattern", "clipPath", "mask", "marker", "filter", "feGaussianBlur", "feOffset", "feBlend", "feColorMatrix",
              "feMerge", "feMergeNode", "feFlood", "feComposite" };

        /// <summary>
        /// Only local names are compared, so xlink:href and a plain href both pass, and namespaced
        /// attributes pass whenever their local name is listed.
        /// </summary>
        private static readonly HashSet<string> AttributeWhiteList = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "id", "class", "style", "x", "y", "x1", "y1", "x2", "y2", "cx", "cy", "r", "rx", "ry", "width", "height", "d",
              "points", "transform", "viewBox", "preserveAspectRatio", "fill", "fill-opacity", "fill-rule", "stroke", "stroke-width",
              "stroke-opacity", "stroke-linecap", "stroke-linejoin", "stroke-dasharray", "opacity", "font-family", "font-size",
              "font-weight", "font-style", "text-anchor", "offset", "stop-color", "stop-opacity", "gradientUnits",
              "gradientTransform", "href", "clip-path", "mask", "filter", "version", "visibility", "display" };

        /// <summary>
        /// Null until Load succeeds, and set back to null when it fails. Purify and Save
        /// dereference it without a check, so they need a prior successful Load.
        /// </summary>
        private XDocument m_Document;

        /// <summary>Reads the image; false with the reason when it is not XML.</summary>
        public bool Load(Stream stream, out string message)
        {
            try
            {
                // The DTD is ignored and no resolver is set, so no DTD or external entity is
                // fetched while reading.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                // CloseInput keeps its default of false, so disposing the reader leaves the
                // caller's stream open.
                using (var reader = XmlReader.Create(stream, settings))
                    m_Document = XDocument.Load(reader);
                message = null;
                return true;
            }
            catch (XmlException ex)
            {
                // Only XmlException is caught. Other exceptions, such as I/O errors from the
                // stream, reach the caller.
                m_Document = null;
                message = ex.Message;
                return false;
            }
        }

        public void Purify(SvgPurifyOptions options)
        {
            // ToList takes a snapshot, because removing nodes during a live DescendantNodes walk
            // could skip nodes.
            foreach (XNode node in m_Document.DescendantNodes().ToList())
            {
                // XCData derives from XText, but the type test matches CDATA sections only, so
                // ordinary text is never removed here.
                if ((options.RemoveComments && node is XComment) || (options.RemoveCData && node is XCData))
                    node.Remove();
            }
            // The snapshot still holds the descendants of elements removed later in this loop.
            // They are then visited inside the detached subtree, where removing them no longer
            // changes the document.
            foreach (XElement element in m_Document.Descendants().ToList())
            {
                string name = element.Name.LocalName;
                // For example, with both options on, "script" fails both checks, "foo" fails only
                // the white list, and "rect" passes both.
                if ((options.RemoveElementsByBlackList && ElementBlackList.Contains(name))
                    || (options.RemoveElementsByWhiteList && !ElementWhiteList.Contains(name)))
                {
                    // The root element's Parent is null, because it sits directly under the
                    // document. The root is therefore never removed, and when it matches a list,
                    // the continue below also skips filtering its attributes.
                    if (element.Parent != null)
                        element.Remove();
                    continue;
                }
                // This is a snapshot again, because attributes are removed inside the loop.
                foreach (XAttribute attribute in element.Attributes().ToList())
                {
                    // Namespace declarations never reach the attribute lists below, so xmlns
                    // attributes survive the white list even when ResetNamespaces is off.
                    if (attribute.IsNamespaceDeclaration)
                    {
                        // A declaration survives only when its URI is exactly the SVG or XLink
                        // namespace. Any other URI, default or prefixed, is removed.
                        if (options.ResetNamespaces && attribute.Value != Svg.NamespaceName && attribute.Value != XLink.NamespaceName)
                            attribute.Remove();
                        continue;
                    }
                    string attributeName = attribute.Name.LocalName;
                    // Every attribute whose name starts with "on" in any case counts, for example
                    // onclick or onLoad. An href counts only when its value, after leading
                    // whitespace, starts with javascript: in any case; "offset" and "opacity" do
                    // not match.
                    bool blackListed = attributeName.StartsWith("on", StringComparison.OrdinalIgnoreCase)
                        || (attributeName.Equals("href", StringComparison.OrdinalIgnoreCase)
                            && attribute.Value.TrimStart().StartsWith("javascript:", StringComparison.OrdinalIgnoreCase));
                    // With only the white list on, href is listed, so an href with a javascript:
                    // value survives unless the black-list option is on too.
                    if ((options.RemoveAttributesByBlackList && blackListed)
                        || (options.RemoveAttributesByWhiteList && !AttributeWhiteList.Contains(attributeName)))
                        attribute.Remove();
                }
            }
        }

        public void Save(Stream stream)
        {
            m_Document.Save(stream);
        }
    }
}
