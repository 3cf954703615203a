/*
 * Builds WBXML token data for metadata documents. PrepareWbXmlTokensForMetadata loads a fixed
 * table of tag and attribute names into a document's token tables. TokenizeXPath turns a simple
 * slash-separated path into a zero-terminated array of 32-bit words by looking up each name in
 * that document's token manager. The result therefore depends on the tokens loaded before the
 * call, and a name the document does not know is silently dropped from the path.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.ExecutableImage.WbXml
{
    public class WbXmlHelpers
    {
        /// <summary>
        /// Tokenize path for WbXml attributes. We support simple paths wih optional predicates and also optional axis 
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public static UInt32[] TokenizeXPath(string xPath, System.Xml.WBXmlDocument document)
        {
            // Each resolved part adds one word, or two when its predicate carries data.
            List<UInt32> wbXmlPath = new List<UInt32>();
            string[] xPathParts = xPath.Split('/');
            string xPathPart;
            bool attribute;

            foreach (string xPathPartBase in xPathParts)
            {
                xPathPart = xPathPartBase.Trim();
                // Only a leading @ marks an attribute; the form "attribute::name" is not treated
                // as one, since its axis is stripped below and the name is then looked up as a
                // tag.
                attribute = xPathPart.StartsWith("@");

                string name = attribute ? xPathPart.Substring(1) : xPathPart;
                string predicate = "";
                
                int axisIndex = name.IndexOf("::");
                // An index of 0 means the part starts with "::", and such a part is left
                // unchanged.
                if (axisIndex > 0)
                {
                    // the axis is ignored
                    name = name.Substring(axisIndex + 2);
                }

                int beginOfPredicateIndex = name.IndexOf("[");
                if (beginOfPredicateIndex >= 0)
                {
                    // If no closing bracket follows, the predicate stays empty but the name is
                    // still cut at the opening bracket: "v[id=3" yields the name "v" with no
                    // predicate.
                    int endOfPredicateIndex = name.IndexOf("]", beginOfPredicateIndex);
                    if (endOfPredicateIndex > 0)
                    {
                        predicate = name.Substring(beginOfPredicateIndex + 1, endOfPredicateIndex - beginOfPredicateIndex - 1);
                    }

                    name = name.Substring(0, beginOfPredicateIndex);
                }

                byte tokenNs = 0;
                int tokenId = 0;

                if (document.TokenManager.ConvertNameToTokenId(
                    attribute ? System.Xml.WBXmlDocument.TokenKind.Attribute : System.Xml.WBXmlDocument.TokenKind.Tag,
                    name, out tokenId, out tokenNs))
                {
                    // Word layout: token id from bit 8 up, namespace byte in bits 0 to 7, and bit
                    // 26 set for attributes. For example, if the lookup returns id 0x07 and
                    // namespace 0 for the attribute name, "@name" gives 0x00000700 | 0x04000000 =
                    // 0x04000700.
                    UInt32 token = ((UInt32)tokenId) << 8 | tokenNs;
                    if (attribute)
                    {
                        token |= (1 << 26);
                    }

                    bool predicateFollows = false;
                    UInt32 predicateData = 0;

                    // A predicate has the form type=value, such as "id=12". The type is matched
                    // case-insensitively against XPathPredicate, and an unknown type or a missing
                    // "=" leaves the token without a predicate.
                    if (predicate != "")
                    {
                        int idx = predicate.IndexOf("=");
                        if (idx >= 0)
                        {
                            string predType = predicate.Substring(0, idx);
                            predicate = predicate.Substring(idx + 1);

                            XPathPredicate xpathPredicate;
                            if (Enum.TryParse<XPathPredicate>(predType, true, out xpathPredicate))
                            {
                                token |= (UInt32)xpathPredicate;

                                // An enum value with any bit from 24 up set needs a data word
                                // after the token; a value that does not parse as UInt32 gives 0.
                                if (((UInt32)xpathPredicate) >> 24 > 0)
                                {
                                    predicateFollows = true;
                                    UInt32.TryParse(predicate, out predicateData);
                                }
                            }
                        }
                    }

                    wbXmlPath.Add(token);
                    if (predicateFollows)
                    {
                        wbXmlPath.Add(predicateData);
                    }
                }
            }

            // The trailing 0 is appended even for an empty or fully unresolved path, so the result
            // always has at least one word.
            wbXmlPath.Add(0); // terminate

            return wbXmlPath.ToArray();
        }

        public static void PrepareWbXmlTokensForMetadata(System.Xml.WBXmlDocument document, int version)
        {
            // The version is checked before the null check, so a null document with version 2
            // raises NotSupportedException; any version up to 1 loads the same table.
            if(version>1)
            {
                throw new NotSupportedException("Unsupported version for tokens");
            }

            if (document == null)
            {
                throw new ArgumentException("document cannot be null");
            }
            
            // Only attribute-value tokens are cleared; the tag and attribute entries below are
            // added to whatever the document already holds.
            document.ClearTokens(System.Xml.WBXmlDocument.TokenKind.AttributeValue, 0);
            
            // reinit tokens with version 1
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x05, "metadata");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x06, "device");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x07, "project");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x08, "variables");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x09, "v");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x0a, "types");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x0b, "t");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x0c, "enum");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x0d, "states");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x0e, "s");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x0f, "string");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x10, "array");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x11, "structured");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x12, "fields");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x13, "f");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x14, "subrange");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x15, "reference");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x16, "pointer");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x17, "parts");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x18, "p");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x19, "alarms");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x1A, "a");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x1B, "derived");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x1C, "oem");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x1D, "keys");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Tag, 0, (byte)0x1E, "key");
            
            // Attribute ids also start at 0x05, after the global tokens, and run to 0x21;
            // attribute start tokens must stay below 0x80, where attribute value tokens begin.
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x05, "version");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x06, "xmlns");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x07, "name");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x08, "vendorName");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x09, "vendorId");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x0a, "deviceId");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x0b, "author");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x0c, "compiled");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x0d, "uniqueBuildId");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x0e, "count");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x0f, "id");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x10, "commUid");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x11, "tId");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x12, "unit");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x13, "class");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x14, "order");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x15, "encoding");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x16, "length");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x17, "lowIndex");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x18, "offset");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x19, "lowLimit");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x1A, "highLimit");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x1B, "size");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x1C, "appVersion");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x1D, "compilationTimestamp");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x1E, "description");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x1F, "compiledBy");
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x20, "type");
            // Tag and attribute ids are numbered independently, so 0x05 names both the metadata
            // tag and the version attribute, and each id is unique only within its kind.
            document.AddNewToken(System.Xml.WBXmlDocument.TokenKind.Attribute, 0, (byte)0x21, "ideVersion");
        }
    }
}
