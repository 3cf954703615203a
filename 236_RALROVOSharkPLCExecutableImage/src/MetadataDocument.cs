/*
 * WBXML document for image metadata. It looks up a variable by id under /metadata/variables and
 * returns the part node for a given byte offset, creating that node when needed. Both lookups hold
 * the same lock, and the uid overload calls the node overload while holding it; this works because
 * C# locks are re-entrant for the owning thread.
 */
using System.Xml;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class MetadataDocument : WBXmlDocument
    {
        public MetadataDocument()
            : base(false, true)
        {
            IgnoreUndefinedToken = true;
        }

        object m_Lock = new object();
        public XmlNode GetCreateVariableOffsetNode(uint uid, uint offset)
        {
            lock (m_Lock)
            {
                string varXPath = string.Format("/metadata/variables/v[@id='{0}']", uid);
                XmlNode var = SelectSingleNode(varXPath);

                if (var != null)
                {
                    return GetCreateVariableOffsetNode(var, offset);
                }
                // An unknown id gives null and creates nothing.
                return null;
            }
        }

        public XmlNode GetCreateVariableOffsetNode(XmlNode rootVariableNode, uint offset)
        {
            lock (m_Lock)
            {
                string varOffsetXPath = string.Format("parts/p[@offset='{0}']", offset);
                XmlNode offsetNode = rootVariableNode.SelectSingleNode(varOffsetXPath);
                if (offsetNode != null)
                {
                    // An existing part for this offset is returned as is, so no offset appears
                    // twice.
                    return offsetNode;
                }

                XmlNode parts = rootVariableNode.SelectSingleNode("parts");
                if (parts == null)
                {
                    parts = CreateElement("parts");
                    rootVariableNode.AppendChild(parts);
                }

                offsetNode = CreateElement("p");
                if (offsetNode != null)
                {
                    offsetNode.Attributes.Append(CreateAttribute("", "offset", "", XmlConvert.ToString(offset)));

                    //add sorted by offset
                    bool added = false;
                    // Inserts before the first part with a larger offset to keep ascending order:
                    // with parts 0, 4 and 12, offset 8 goes before 12. If no part is larger, the
                    // new one is appended. Each existing part must carry an offset attribute.
                    for (int i = 0; i < parts.ChildNodes.Count; i++)
                    {
                        if (XmlConvert.ToInt32(parts.ChildNodes[i].Attributes["offset"].Value) > offset)
                        {
                            added = true;
                            parts.InsertBefore(offsetNode, parts.ChildNodes[i]);
                            break;
                        }
                    }
                    if (!added)
                    {
                        parts.AppendChild(offsetNode);
                    }

                    return offsetNode;
                }
                return null;
            }
        }
    }
}
