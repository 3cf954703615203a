/*
 * Stores an LCD menu definition as an image section, either as XML text or as ready-made binary
 * bytes. When written from text, the XML is loaded into a WBXML document with a fixed token table.
 * Each element tagged with a shark variable name gets a numeric uid from the UidMapper in place of
 * that name, and the tokenized bytes are emitted. Reading keeps the section's bytes unchanged, so
 * a section that was read writes back the same raw content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class LcdMenuSection : ImageSection
    {
        /// <summary>
        /// XML source; empty when the section holds raw bytes.
        /// </summary>
        string m_Definition;
        /// <summary>
        /// Binary form; once it is set, by the constructor or by ReadContent, WriteContent emits it
        /// and skips the XML path.
        /// </summary>
        byte[] m_RawDefinition;

        public LcdMenuSection(SharkExecutableImage image, UInt64 sectionCustomDataLikeVersion, string sectionContent)
            : base(image, sectionCustomDataLikeVersion, 0x4C43444D)   // "LCDM"
        {
            m_Definition = sectionContent;
            m_RawDefinition = null;
        }

        public LcdMenuSection(SharkExecutableImage image, UInt64 sectionCustomDataLikeVersion, byte[] rawContent)
            : base(image, sectionCustomDataLikeVersion, 0x4C43444D)   // "LCDM"
        {
            m_Definition = "";
            m_RawDefinition = rawContent;
        }

        /// <summary>
        /// Builds a new WBXML document whose code page 0 is given only the menu tokens below; each
        /// call returns an independent parser.
        /// </summary>
        public static WBXmlDocument CreateAndInitializeWbXmlParser()
        {
            WBXmlDocument wbDoc = new WBXmlDocument();
            wbDoc.IgnoreUndefinedToken = true;
            wbDoc.ClearTokens(WBXmlDocument.TokenKind.All, 0);

            // Tag and attribute codes live in separate tables, so one code can mean two names:
            // 0x07 is the text tag but the uid attribute, while the text attribute is 0x0B.
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x05, "lcd-splc-menu");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x07, "text");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x08, "editable");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x09, "pin");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x0A, "timeout");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x0B, "subItems");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x0C, "min");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x0D, "max");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x0E, "applyMin");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x0F, "applyMax");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x10, "step");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x11, "falseText");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x12, "trueText");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x13, "valueStateMappings");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x14, "mapping");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x15, "formatString");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x16, "timeFunction");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x17, "defaultValue");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x18, "duration");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x19, "menu");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x1A, "staticText");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x1B, "login");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x1C, "dateTime");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x1D, "analogIndicator");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x1E, "digitalIndicator");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x1F, "analogSetter");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x20, "digitalSetter");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x21, "alarmStatus");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x22, "tpgEnum");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x23, "tpgReal");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x24, "weekOff");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x25, "weekSize");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x26, "excOff");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x27, "excSize");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x28, "outOff");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x29, "backlightDelay");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x2A, "scrollSpeed");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x2B, "activeAlarmText");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x2C, "alarmAcknowledgedText");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x2D, "alarmMemoryText");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x2E, "actionAlarmAcknowledge");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x2F, "actionAlarmMemoryReset");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x30, "acknowledgeVariable");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x31, "resetVariable");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x32, "textSetter");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Tag, 0, 0x33, "alarmPoint");

            // Only these eleven attribute names have codes; uid is among them, while the
            // sharkVarId attribute that WriteContent removes is not.
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x05, "version");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x07, "uid");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x08, "offset");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x09, "size");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x0A, "value");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x0B, "text");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x0C, "count");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x0D, "stType");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x0E, "type");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x0F, "andMask");
            wbDoc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, 0x10, "nopMask");

            return wbDoc;
        }

        /// <summary>
        /// Copies an attribute into a new child element of the same node, with the given name and
        /// namespace and the attribute value as its text. The attribute itself stays, and nothing
        /// happens when the node lacks it.
        /// </summary>
        internal void MoveAttributeToNode(XmlDocument xmlDoc, XmlNode newNode, string attribute, string destinatioNodeName, string destinationNodeNs)
        {
            if (newNode.Attributes[attribute] != null)
            {
                XmlNode newAttrNode = xmlDoc.CreateElement(destinatioNodeName, destinationNodeNs);
                newAttrNode.InnerText = newNode.Attributes[attribute].Value;
                newNode.AppendChild(newAttrNode);
            }
        }
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // The XML path runs only for non-empty text with no raw bytes, and raw bytes win
            // otherwise. When the text is empty and there are no raw bytes, nothing is written and
            // the section is header only.
            if ((m_Definition != "") && (m_RawDefinition == null))
            {
                WBXmlDocument wbDoc = CreateAndInitializeWbXmlParser();

                wbDoc.LoadXml(m_Definition);

                XmlNamespaceManager xnm = new XmlNamespaceManager(wbDoc.NameTable);
                xnm.AddNamespace("x", "http://dev.vendor.example/xml/esglcd");
                xnm.AddNamespace("esghmi", "http://dev.vendor.example/xml/esghmi");

                // Selects every element, at any depth, that carries sharkVarId in the esghmi
                // namespace.
                XmlNodeList xmlNodeList = wbDoc.SelectNodes("//*[@esghmi:sharkVarId]", xnm);

                if (xmlNodeList != null)
                {
                    foreach (XmlNode item in xmlNodeList)
                    {
                        // The collection indexer matches the qualified name, so only attributes
                        // written with the esghmi prefix itself are rewritten.
                        if (item.Attributes["esghmi:sharkVarId"] != null)
                        {
                            try
                            {
                                // The variable's fully qualified name is replaced by its numeric
                                // uid, formatted with XmlConvert.
                                item.Attributes.Append(wbDoc.CreateAttribute("", "uid", "", XmlConvert.ToString(uidMapper.GetUidByFqName(item.Attributes["esghmi:sharkVarId"].Value))));
                            }
                            catch (ArgumentException)
                            {
                                // When the mapper throws ArgumentException for a name, the element
                                // gets uid -1 instead and writing goes on.
                                item.Attributes.Append(wbDoc.CreateAttribute("", "uid", "", XmlConvert.ToString(-1)));
                            }
                            // Removed after the uid is added, so each element ends up with the uid
                            // alone.
                            item.Attributes.Remove(item.Attributes["esghmi:sharkVarId"]);
                        }
                    }
                }


                // Sets ISO-8859-1 as the document encoding before GetBytes serializes it.
                wbDoc.Encoding = Encoding.GetEncoding("iso-8859-1");
                Byte[] wbData = wbDoc.GetBytes();

                // A null result from GetBytes writes no content, leaving the section at header
                // size.
                if (wbData != null)
                {
                    bw.Write(wbData);
                }
            }
            else
            {
                if (m_RawDefinition != null)
                {
                    bw.Write(m_RawDefinition);
                }
            }

        }

        /// <summary>
        /// Keeps sectionLength bytes as the raw definition without parsing them; strippedImage
        /// plays no part here.
        /// </summary>
        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            m_RawDefinition = new Byte[sectionLength];
            // The array is sized to sectionLength, so a zero-length section yields an empty array
            // and WriteContent then writes nothing.
            br.Read(m_RawDefinition, 0, (int)sectionLength);
        }
    }
}
