/*
 * Evaluates compiled XPath expressions against XML replies. InitParser compiles one expression per
 * id, and SelectFormula picks one. ProcessFormula loads the whole reply into an XPathDocument
 * through a reader that skips nodes raising XmlException, then stores clones of up to matchCount
 * selected nodes. GetResult returns the string value of a stored node, and matches accumulate
 * until Cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace RALROVO.SharkPLC.NetDriver.TextParser.Evaluators
{
    public class XPathEvaluator : TextEvaluatorBase
    {
        private XPathExpression[] m_Paths;
        private XPathExpression m_SelectedXPath;

        private XPathNavigator[] m_Matches;
        private byte m_MatchCount;

        public XPathEvaluator(byte pathCount)
        {
            this.m_Matches = new XPathNavigator[byte.MaxValue];
            this.m_Paths = new XPathExpression[pathCount];
        }

        public void InitParser(byte id, string xpath)
        {
            try
            {
                var expression = XPathExpression.Compile(xpath);
                this.m_Paths[id] = expression;
            }
            catch
            {
                // A compile failure stores null, so the id behaves as unselected.
                this.m_Paths[id] = null;
            }
        }

        public override void SelectFormula(byte parserId)
        {
            if (parserId >= this.m_Paths.Length)
            {
                this.m_SelectedXPath = null;
                return;
            }

            this.m_SelectedXPath = this.m_Paths[parserId];
        }

        public override void Cleanup()
        {
            Array.Clear((Array)this.m_Matches, 0, this.m_MatchCount);
            this.m_MatchCount = 0;
        }

        public override bool ProcessFormula(ReadOnlyMemory<byte> buffer, byte matchCount, bool checkOverlap, out bool overlap)
        {
            overlap = false;
            // Memory backed by an array is read in place; any other memory is copied into an
            // array, because MemoryStream needs one.
            if (!MemoryMarshal.TryGetArray(buffer, out var seg))
            {
                seg = new ArraySegment<byte>(buffer.ToArray());
            }

            var xPath = this.m_SelectedXPath;
            if (xPath == null)
            {
                return false;
            }

            using (var stream = new MemoryStream(seg.Array, seg.Offset, seg.Count, false))
            {
                // Byte-order-mark detection is off, so the bytes are decoded with the given UTF-8
                // encoding.
                using (var streamer = new StreamReader(stream, new UTF8Encoding(false), false))
                {
                    using (var reader = new BadElementSkippingXmlReader(streamer))
                    {
                        // DTDs are ignored rather than processed or rejected.
                        reader.DtdProcessing = DtdProcessing.Ignore;
                        // XPathDocument reads the whole reply before the query runs, so the cloned
                        // navigators remain usable after the streams close.
                        var xDoc = new XPathDocument(reader);
                        var resultIterator = xDoc.CreateNavigator().Select(xPath);
                        while (this.m_MatchCount < matchCount)
                        {
                            if (!resultIterator.MoveNext())
                            {
                                break;
                            }

                            // Current is reused as the iterator advances, so each hit is cloned to
                            // keep its own position.
                            this.m_Matches[this.m_MatchCount] = resultIterator.Current.Clone();
                            ++this.m_MatchCount;
                        }

                        // When the limit has been reached, one more MoveNext shows whether further
                        // nodes matched.
                        if (checkOverlap && this.m_MatchCount == matchCount)
                        {
                            overlap = resultIterator.MoveNext();
                        }
                    }
                }
            }

            return true;
        }

        public override bool GetResult(byte resultIndex, byte resultSubIndex, out string result)
        {
            if (resultIndex < this.m_MatchCount && resultSubIndex == 0)
            {
                // Value is the node's string value, such as the concatenated text of an element's
                // descendants.
                result = this.m_Matches[resultIndex].Value;
                return true;
            }

            result = string.Empty;
            return false;
        }

        /// <summary>
        /// An XmlTextReader that records the XmlExceptions raised by Read instead of letting them
        /// end the load.
        /// </summary>
        public class BadElementSkippingXmlReader : XmlTextReader
        {
            private List<Exception> m_Exceptions = new List<Exception>();

            public BadElementSkippingXmlReader(TextReader textReader) : base(textReader)
            {
            }

            /// <summary>
            /// Returns null when nothing failed, the single exception when there is one, and
            /// otherwise an AggregateException of all recorded exceptions.
            /// </summary>
            public Exception CollectExceptions()
            {
                if (m_Exceptions.Count == 0)
                {
                    return null;
                }

                if (m_Exceptions.Count == 1)
                {
                    return m_Exceptions[0];
                }

                return new AggregateException(m_Exceptions);
            }

            public override bool Read()
            {
                try
                {
                    return base.Read();
                }
                catch (XmlException ex)
                {
                    // After recording the error, the reader skips the current node and reads
                    // again, so parsing continues with whatever follows.
                    m_Exceptions.Add(ex);
                    // Just skip the element.
                    base.Skip();
                    return Read();
                }
            }

            public override void Close()
            {
                base.Close();
            }
        }
    }
}
