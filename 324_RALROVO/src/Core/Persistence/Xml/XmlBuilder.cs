/*
 * Wraps an XmlDocument for building and reading XML trees. XmlBuilder owns the document and a map
 * from namespace URI to prefix. That map is filled by SynchronizeNamespaceManager after a static
 * LoadDocument call, or by CreateRootElement and CreateElement while building. XmlBuilderNode
 * wraps one element of that document. It exposes child elements only, typed attribute writers and
 * readers that fall back to a default, and bridges that let reader or writer delegates read or
 * replace the element's content. Every access creates a new wrapper, so several wrappers can point
 * at one element.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using System.Xml;

namespace RALROVO.Core.Persistence.Xml {
    [Obsolete]
    public class XmlBuilder
	{
		private XmlDocument m_Document;
		/// <summary>
		/// This is the next free number for a generated n-prefix. It is raised above any nK prefix
		/// found on a loaded root so generated prefixes don't collide.
		/// </summary>
		private int m_NamespaceCount;
		/// <summary>
		/// Maps a namespace URI to a prefix: the empty string for the default or root namespace,
		/// otherwise n followed by a number.
		/// </summary>
		private Dictionary<string, string> m_NamespaceManager;

		public XmlBuilder() {
			m_Document = new XmlDocument();
			// With no resolver, loading does not fetch external resources such as DTDs.
			m_Document.XmlResolver = null;
			m_NamespaceManager = new Dictionary<string, string>();
			m_NamespaceCount = 0;
		}

		/// <summary>
		/// These settings use UTF-8 and indentation. CloseOutput means disposing the writer also
		/// closes the target stream, which FillWithXmlWriter turns off to keep reading its
		/// MemoryStream.
		/// </summary>
		public static XmlWriterSettings CreateStandardXmlWriterSettings() {
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = System.Text.Encoding.UTF8;
			settings.CloseOutput = true;
			settings.Indent = true;
			return settings;
		}

		/// <summary>
		/// Any exception from loading or from namespace syncing is discarded, and the builder is
		/// returned in whatever state it reached. Its RootElement may therefore be null.
		/// </summary>
		public static XmlBuilder LoadDocument(Stream stream) {
			XmlBuilder result = new XmlBuilder();
			try {
				result.m_Document.Load(stream);
				result.SynchronizeNamespaceManager();
			} catch {
			}
			return result;
		}

		/// <summary>
		/// Swallows failures the same way as the stream overload.
		/// </summary>
		public static XmlBuilder LoadDocument(XmlReader reader) {
			XmlBuilder result = new XmlBuilder();
			try {
				result.m_Document.Load(reader);
				result.SynchronizeNamespaceManager();
			} catch {
			}
			return result;
		}

		public static XmlBuilder LoadDocument(TextReader reader) {
			XmlBuilder result = new XmlBuilder();
			try {
				result.m_Document.Load(reader);
				result.SynchronizeNamespaceManager();
			} catch {
			}
			return result;
		}

		/// <summary>
		/// Parses from a string and swallows failures like the other LoadDocument overloads.
		/// </summary>
		public static XmlBuilder LoadDocumentFromString(string xml) {
			XmlBuilder result = new XmlBuilder();
			try {
				result.m_Document.LoadXml(xml);
				result.SynchronizeNamespaceManager();
			} catch {
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the URI-to-prefix map from the root element's declarations only; nested
		/// declarations are not read. A prefixed declaration counts only when its prefix is n plus
		/// an integer. For example, xmlns:n4 records n4 and raises m_NamespaceCount to 5 if it was
		/// lower. With xmlns:ns, parsing "s" throws, the exception is caught, and the declaration
		/// is skipped.
		/// </summary>
		private void SynchronizeNamespaceManager() {
			XmlNode n = m_Document.DocumentElement;
			if (n != null) {
				foreach (XmlAttribute a in n.Attributes) {
					if (a.LocalName == "xmlns") {
						// If an earlier nK declaration on the root already mapped this URI, Add
						// throws here and ends the sync inside LoadDocument's catch.
						m_NamespaceManager.Add(a.Value, string.Empty);
					}
					if (a.Prefix == "xmlns") {
						string lname = a.LocalName;
						if ((lname.Length > 0) && (lname[0] == 'n')) {
							try {
								int ni = XmlConvert.ToInt32(lname.Substring(1));
								if (m_NamespaceCount <= ni) {
									m_NamespaceCount = ni + 1;
								}
								m_NamespaceManager.Add(a.Value, a.LocalName);
							} catch {
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The getter wraps the current document element, or returns null if there is none. The
		/// setter removes the old root first, since a document holds one root element. AppendChild
		/// needs a node created by this document.
		/// </summary>
		public XmlBuilderNode RootElement {
			get {
				if (m_Document.DocumentElement != null)
					return new XmlBuilderNode(m_Document.DocumentElement);

				return null;
			}
			set {
				if (m_Document.DocumentElement != null)
					m_Document.RemoveChild(m_Document.DocumentElement);
				if (value != null)
					m_Document.AppendChild(value.Node);
			}
		}

		public XmlBuilderNode CreateElement(string name, string namespaceUri) {
			return CreateElement(name, namespaceUri, null);
		}

		/// <summary>
		/// For an unseen URI, records n plus the current counter and advances it: with the counter
		/// at 2, the URI gets n2 and the counter becomes 3. The element is created with the URI but
		/// not attached, so callers append it. A null innerText leaves the element empty.
		/// </summary>
		public XmlBuilderNode CreateElement(string name, string namespaceUri, string innerText) {
			string prefix;
			if (!m_NamespaceManager.TryGetValue(namespaceUri, out prefix)) {
				m_NamespaceManager.Add(namespaceUri, prefix = ("n" + XmlConvert.ToString(m_NamespaceCount)));
				m_NamespaceCount++;
			}
			XmlBuilderNode objNode = new XmlBuilderNode(m_Document.CreateElement(name, namespaceUri));
			if (innerText != null)
				objNode.InnerText = innerText;

			return objNode;
		}

		/// <summary>
		/// Call this once on an empty builder. A second call with the same URI makes Add throw, and
		/// the document accepts only one root element.
		/// </summary>
		public XmlBuilderNode CreateRootElement(string name, string namespaceUri) {
			m_NamespaceManager.Add(namespaceUri, string.Empty);
			XmlBuilderNode n = new XmlBuilderNode(m_Document.CreateElement(name, namespaceUri));
			m_Document.AppendChild(n.Node);

			return n;
		}
		[Obsolete("use static Load method instead this")]
		public void Load(XmlReader reader) {
			m_Document.Load(reader);
		}

		public void Save(XmlWriter writer) {
			m_Document.Save(writer);
		}

		/// <summary>
		/// Reads the next node into this document without attaching it. If that node isn't an
		/// element, the wrapper holds null.
		/// </summary>
		public XmlBuilderNode ReadElement(XmlReader reader) {
			return new XmlBuilderNode(m_Document.ReadNode(reader) as XmlElement);
		}

		public string InnerXml { get { return m_Document.InnerXml; } }
		public XmlNameTable NameTable { get { return m_Document.NameTable; } }

		/// <summary>
		/// Matches local name and namespace URI at any depth in the document. The list is a copy,
		/// so later changes to the tree don't alter it.
		/// </summary>
		public virtual IList<XmlBuilderNode> GetElementsByTagName(string name, string namespaceURI) {
			XmlNodeList nodes = m_Document.GetElementsByTagName(name, namespaceURI);
			List<XmlBuilderNode> result = new List<XmlBuilderNode>();
			foreach (XmlElement node in nodes) {
				result.Add(new XmlBuilderNode(node));
			}
			return result;
		}

		/// <summary>
		/// Keeps only element results and drops any attributes or text the XPath selects. The
		/// prefixes in xpath come from nsmgr, not from this builder's map.
		/// </summary>
		public IList<XmlBuilderNode> SelectElements(string xpath, XmlNamespaceManager nsmgr) {
			XmlNodeList nodes = m_Document.SelectNodes(xpath, nsmgr);
			List<XmlBuilderNode> result = new List<XmlBuilderNode>();
			foreach (XmlNode node in nodes) {
				if (node.NodeType == XmlNodeType.Element) {
					result.Add(new XmlBuilderNode((XmlElement)node));
				}
			}
			return result;
		}
	}

    
    [Obsolete]
	public class XmlBuilderNode : IEnumerable<XmlBuilderNode> {
		private XmlElement m_Node;


		internal XmlElement Node {
			get { return m_Node; }
		}

		public XmlBuilderNode ParentElement {
			get {
				// Returns null when this element is the document root.
				if (m_Node.ParentNode.NodeType == XmlNodeType.Document)
					return null;

				return new XmlBuilderNode(m_Node.ParentNode as XmlElement);
			}
		}

		public string InnerText {
			get { return m_Node.InnerText; }
			set { m_Node.InnerText = value; }
		}
        [Obsolete]
		public string LocalName {
			get { return m_Node.LocalName; }
		}

		public string Tag {
			get { return m_Node.LocalName; }
		}

		public int AttributeCount { get { return m_Node.Attributes.Count; } }
		/// <summary>
		/// Counts element children only, skipping text, comments and whitespace. This matches the
		/// indices GetChildElement(int) accepts.
		/// </summary>
		public int ChildCount {
			get {
				int result = 0;
				foreach (XmlNode child in m_Node.ChildNodes) {
					if (child as XmlElement != null)
						result++;
				}
				return result;
			}
		}

		internal XmlBuilderNode(XmlElement node) {
			m_Node = node;
		}

		/// <summary>
		/// Creates an attribute without a namespace. XmlAttributeCollection.Append replaces an
		/// existing attribute of the same name.
		/// </summary>
		public void AppendAttribute(string name, string value) {
			XmlAttribute att = m_Node.OwnerDocument.CreateAttribute(name);
			att.Value = value;
			m_Node.Attributes.Append(att);
		}

		public void AppendAttribute(string name, Guid value) {
			AppendAttribute(name, XmlConvert.ToString(value));
		}

		/// <summary>
		/// DateTime and TimeSpan are stored as tick counts, not formatted text, and
		/// GetTimeFromAttribute reads them back the same way. DateTime.Kind is not kept.
		/// </summary>
		public void AppendAttribute(string name, DateTime value) {
			AppendAttribute(name, XmlConvert.ToString(value.Ticks));
		}

		public void AppendAttribute(string name, TimeSpan value) {
			AppendAttribute(name, XmlConvert.ToString(value.Ticks));
		}

		public void AppendAttribute(string name, double value) {
			AppendAttribute(name, XmlConvert.ToString(value));
		}

		public void AppendAttribute(string name, int value) {
			AppendAttribute(name, XmlConvert.ToString(value));
		}

		public void AppendAttribute(string name, bool value) {
			AppendAttribute(name, XmlConvert.ToString(value));
		}

		/// <summary>
		/// Moves the node under this element and returns it for chaining. A null node is ignored
		/// and null is returned.
		/// </summary>
		public XmlBuilderNode AppendElement(XmlBuilderNode node) {
			if (node != null) {
				m_Node.AppendChild(node.m_Node);
			}
			return node;
		}

		public XmlReader GetXmlReader() {
			return new XmlNodeReader(m_Node);
		}

		public delegate void LoadFromXmlDelegate(XmlReader reader);

		public void ReadByXmlReader(LoadFromXmlDelegate readerDelegate) {
			// The reader parses a copy of this element's inner XML, so it sees the children
			// without this element's own tag.
			using (TextReader memory = new StringReader(m_Node.InnerXml)) {
				using (XmlReader reader = XmlReader.Create(memory)) {
					readerDelegate(reader);
				}
			}
		}

		public delegate void SaveToXmlDelegate(XmlWriter writer);

		/// <summary>
		/// Lets a writer delegate replace this element's content. The delegate writes into a
		/// MemoryStream with no XML declaration, the old children are removed, and the decoded text
		/// from the first &lt; onward becomes the new InnerXml.
		/// </summary>
		public void FillWithXmlWriter(XmlBuilder document, SaveToXmlDelegate writerDelegate) {
			using (MemoryStream memory = new MemoryStream()) {
				XmlWriterSettings settings = XmlBuilder.CreateStandardXmlWriterSettings();
				settings.OmitXmlDeclaration = true;
				// Keeping the stream open after the writer is disposed lets its buffer be read
				// afterwards.
				settings.CloseOutput = false;
				using (XmlWriter writer = XmlWriter.Create(memory, settings)) {
					writerDelegate(writer);
				}

				// Children are removed only after the delegate returns, so a delegate that throws
				// leaves the content as it was.
				while (m_Node.HasChildNodes) {
					m_Node.RemoveChild(m_Node.FirstChild);
				}

				// GetBuffer can be longer than the data written, so only memory.Length bytes are
				// decoded. Starting at the first < drops anything before it, such as a byte order
				// mark. If no markup was written, the element stays empty.
				string text = Encoding.UTF8.GetString(memory.GetBuffer(), 0, (int)memory.Length);
				int sp = text.IndexOf('<');
				if (sp >= 0) {
					text = text.Substring(sp);
					m_Node.InnerXml = text;
				}
			}
		}

		/// <summary>
		/// Yields a new wrapper for each element child in document order and skips other node
		/// kinds; the non-generic enumerator does the same.
		/// </summary>
		public IEnumerator<XmlBuilderNode> GetEnumerator() {
			foreach (XmlNode child in m_Node.ChildNodes) {
				if (child as XmlElement != null) {
					yield return new XmlBuilderNode(child as XmlElement);
				}
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			foreach (XmlNode child in m_Node.ChildNodes) {
				if (child as XmlElement != null) {
					yield return new XmlBuilderNode(child as XmlElement);
				}
			}
		}

		[Obsolete("use GetChildElements method instead")]
		public XmlBuilderNode this[string element_name] {
			get {
				foreach (XmlBuilderNode child in this) {
					if (child.Tag == element_name) {
						return child;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The index counts element children only. With children text, a, comment, b, index 1
		/// returns b. A negative index or one past the last element throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public XmlBuilderNode GetChildElement(int index) {
			int count = 0;
			for (int n = 0; n < m_Node.ChildNodes.Count; n++) {
				if (m_Node.ChildNodes[n] as XmlElement != null) {
					if (count == index) {
						return new XmlBuilderNode(m_Node.ChildNodes[n] as XmlElement);
					} else {
						count++;
					}
				}
			}
			throw new ArgumentOutOfRangeException("provided index exceeds number of child elements for this node ");
		}

		/// <summary>
		/// Yields matches lazily by local name, ignoring namespaces. The scan runs again each time
		/// the result is enumerated.
		/// </summary>
		public IEnumerable<XmlBuilderNode> GetChildElements(string tag) {
			foreach (XmlBuilderNode child in this) {
				if (child.Tag == tag) {
					yield return child;
				}
			}
		}

		/// <summary>
		/// Returns the first child element with this local name, ignoring namespaces, or null if
		/// there is none.
		/// </summary>
		public XmlBuilderNode GetChildElement(string tag) {
			foreach (XmlBuilderNode child in this) {
				if (child.Tag == tag) {
					return child;
				}
			}
			return null;
		}

		public bool HasAttribute(string localName) {
			if (m_Node.Attributes[localName] != null) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// A missing attribute yields string.Empty, which the typed getters below treat the same as
		/// absent.
		/// </summary>
		public string GetAttributeValue(string localName) {
			XmlAttribute att = m_Node.Attributes[localName];
			if (att != null) {
				return att.Value;
			}
			return string.Empty;
		}

		public string GetAttributeValue(string localName, string namespaceUri) {
			XmlAttribute att = m_Node.Attributes[localName, namespaceUri];
			if (att != null) {
				return att.Value;
			}
			return string.Empty;
		}

		/// <summary>
		/// The typed getters share one shape. An absent or empty attribute, or text XmlConvert
		/// cannot parse, returns defaultValue because the exception is caught. For example, "1.5"
		/// gives 1.5, while "abc" gives defaultValue.
		/// </summary>
		public double GetDoubleFromAttribute(string attributeLocalName, double defaultValue) {
			try {
				string strValue = GetAttributeValue(attributeLocalName);
				if (strValue != string.Empty) {
					return XmlConvert.ToDouble(strValue);
				}
			} catch {
			}
			return defaultValue;
		}

		public int GetIntFromAttribute(string attributeLocalName, int defaultValue) {
			try {
				string strValue = GetAttributeValue(attributeLocalName);
				if (strValue != string.Empty) {
					return XmlConvert.ToInt32(strValue);
				}
			} catch {
			}
			return defaultValue;
		}

		/// <summary>
		/// XmlConvert.ToBoolean accepts true, false, 1 and 0, so "True" with a capital letter falls
		/// back to defaultValue.
		/// </summary>
		public bool GetBoolFromAttribute(string attributeLocalName, bool defaultValue) {
			try {
				string strValue = GetAttributeValue(attributeLocalName);
				if (strValue != string.Empty) {
					return XmlConvert.ToBoolean(strValue);
				}
			} catch {
			}
			return defaultValue;
		}

		public Guid GetGuidFromAttribute(string attributeLocalName, Guid defaultValue) {
			try {
				string strValue = GetAttributeValue(attributeLocalName);
				if (strValue != string.Empty) {
					return XmlConvert.ToGuid(strValue);
				}
			} catch {
			}
			return defaultValue;
		}

		public TimeSpan GetTimeFromAttribute(string attributeLocalName, TimeSpan defaultValue) {
			try {
				string strValue = GetAttributeValue(attributeLocalName);
				if (strValue != string.Empty) {
					return new TimeSpan(XmlConvert.ToInt64(strValue));
				}
			} catch {
			}
			return defaultValue;
		}

		/// <summary>
		/// Builds a DateTime of unspecified kind from ticks. A tick count outside DateTime's range
		/// throws inside the try and gives defaultValue.
		/// </summary>
		public DateTime GetTimeFromAttribute(string attributeLocalName, DateTime defaultValue) {
			try {
				string strValue = GetAttributeValue(attributeLocalName);
				if (strValue != string.Empty) {
					return new DateTime(XmlConvert.ToInt64(strValue));
				}
			} catch {
			}
			return defaultValue;
		}

		/// <summary>
		/// Enum.Parse accepts names or numeric strings. An unknown name, or a T that is not an
		/// enum, ends in defaultValue because the exception is caught.
		/// </summary>
		public T GetEnumFromAttribute<T>(string attributeLocalName, T defaultValue, bool ignoreCase) {
			try {
				string strValue = GetAttributeValue(attributeLocalName);
				if (strValue != string.Empty) {
					return (T)Enum.Parse(typeof(T), strValue, ignoreCase);
				}
			} catch {
			}
			return defaultValue;
		}


		/// <summary>
		/// Searches descendants of this element at any depth, not just its direct children.
		/// </summary>
		public virtual IList<XmlBuilderNode> GetElementsByTagName(string name, string namespaceURI) {
			XmlNodeList nodes = m_Node.GetElementsByTagName(name, namespaceURI);
			List<XmlBuilderNode> result = new List<XmlBuilderNode>();
			foreach (XmlElement node in nodes) {
				result.Add(new XmlBuilderNode(node));
			}
			return result;
		}

		/// <summary>
		/// Every node the XPath selects must be an element, since the foreach casts each one to
		/// XmlElement. Any other kind throws InvalidCastException.
		/// </summary>
		public IList<XmlBuilderNode> SelectNodes(string xpath, XmlNamespaceManager nsmgr) {
			XmlNodeList nodes = m_Node.SelectNodes(xpath, nsmgr);
			List<XmlBuilderNode> result = new List<XmlBuilderNode>();
			foreach (XmlElement node in nodes) {
				result.Add(new XmlBuilderNode(node));
			}
			return result;
		}
	}
}
