/*
 * Reads and writes WBXML, a binary XML format, on top of an XmlDocument. Load decodes the header
 * (version, public identifier, charset number and string table) and then the token stream. A
 * WBXmlTokenManager maps token ids to names on the current code page, and the XML text this
 * produces goes to base.LoadXml. GetBytes goes the other way. Under Automatic string-table
 * generation it first builds a shared string table from a trie of values collected by the
 * value-taking create overloads and PopulateStringGraph, then writes the header and walks the tree
 * with an XmlNodeReader. Both directions reset and then update the token manager's current code
 * pages, and tokens must be registered before either one runs.
 */
namespace System.Xml
{
    public class WBXmlDocument : XmlDocument
    {
        /// <summary>
        /// When true, page numbers after SWITCH_PAGE are read and written as multi-byte values.
        /// When false they are one byte, and pages above 255 are refused. Reader and writer must
        /// use the same setting for a stream to round-trip.
        /// </summary>
        private bool m_AllowMoreThan255CodePages;
        /// <summary>
        /// Charset for inline strings and the string table. Its number in m_IanaEncoding is written
        /// to the header, and Load replaces this field with the encoding the header names.
        /// </summary>
        private System.Text.Encoding m_Encoding;
        /// <summary>
        /// Separator between string table entries. At its default '\0', GetBytes writes zero bytes
        /// after each entry and Load scans for zero bytes. Any other char is encoded together with
        /// each entry, and Load splits the decoded table text on it.
        /// </summary>
        private char m_StringTableDelimiter;
        /// <summary>
        /// Automatic makes the value-taking create overloads feed m_StringGraph and makes GetBytes
        /// build and write a string table; None writes a table length of 0.
        /// </summary>
        private StringTable m_StringTableGeneration;
        /// <summary>
        /// Running byte size of the table being built; each new entry's offset is the size before
        /// it was added.
        /// </summary>
        private int m_TableLength;
        /// <summary>
        /// Pairs each supported Encoding with the number written in the header; lookups use
        /// Encoding equality, so two instances configured alike find the same entry.
        /// </summary>
        private System.Collections.Generic.Dictionary<System.Text.Encoding, int> m_IanaEncoding = new System.Collections.Generic.Dictionary<System.Text.Encoding, int>();

        /// <summary>
        /// Defaults to merged tag and attribute code pages, with page numbers limited to one byte.
        /// </summary>
        public WBXmlDocument() : this(true, false)
        {
        }

        public WBXmlDocument(bool mergedCodePages, bool allowMoreThan255CodePages)
        {
            // m_IanaEncoding and m_TokenManager have field initializers, which run before this
            // body, so both are ready here.
            this.InitIanaEncoding();
            this.m_AllowMoreThan255CodePages = allowMoreThan255CodePages;
            this.m_Encoding = System.Text.Encoding.UTF8;
            this.m_TokenManager.MergedCodePages = mergedCodePages;
        }

        /// <summary>
        /// Inserts value into the character trie under root, one node per character, and reuses
        /// existing nodes for shared prefixes. With reverse true the characters go in from last to
        /// first, so shared endings share nodes instead. The final node is marked WholeWord, so a
        /// string that is a prefix of another still counts as a stored value. Example: adding
        /// "abcde" and then "abcxy" leaves one path a-b-c that splits into d and x.
        /// </summary>
        private void AddStringToGraph(CharTree root, string value, bool reverse)
        {
            CharTree current = root;
            if (reverse)
            {
                for (int i = value.Length - 1; i >= 0; i--)
                {
                    if (current.ContainsKey(value[i]))
                    {
                        current = current[value[i]];
                    }
                    else
                    {
                        CharTree child = new CharTree();
                        current.Add(value[i], child);
                        current = child;
                    }
                }
            }
            else
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (current.ContainsKey(value[i]))
                    {
                        current = current[value[i]];
                    }
                    else
                    {
                        CharTree child = new CharTree();
                        current.Add(value[i], child);
                        current = child;
                    }
                }
            }
            if (current != null)
            {
                current.WholeWord = true;
            }
        }

        /// <summary>
        /// Returns the byte offset of value in the string table and adds it at the current end on
        /// first use. Each entry takes its encoded bytes plus one encoded delimiter, the same size
        /// GetBytes writes. Example with UTF8 and a '\0' delimiter: a 14-character ASCII entry at
        /// offset 0 moves m_TableLength to 15, so the next entry starts at 15. Later calls for the
        /// same value return the stored offset and leave the table unchanged.
        /// </summary>
        private int GetOrCreateStringTableEntry(string value)
        {
            int offset = 0;
            if (!this.m_TableWithOffset.ContainsKey(value))
            {
                offset = this.m_TableLength;
                this.m_TableWithOffset.Add(value, offset);
                this.m_TableLength += this.m_Encoding.GetByteCount(value) + this.m_Encoding.GetByteCount(new char[] { this.m_StringTableDelimiter });
            }
            else
            {
                offset = this.m_TableWithOffset[value];
            }
            return offset;
        }

        /// <summary>
        /// First pass of table building: a depth-first walk of the forward trie. fullString is the
        /// text from the root down to here, and nameFromLastBranch is the part since the last point
        /// that became a table entry. tokens holds the offsets of those entries along the current
        /// path. Where a stored value ends, the value is recorded in m_ResultStringDict and its
        /// leftover part goes, reversed, into reverseGraph for the suffix pass.
        /// </summary>
        private void GenerateStringTable(CharTree root, string fullString, string nameFromLastBranch, System.Collections.Generic.List<int> tokens, CharTree reverseGraph)
        {
            foreach (System.Collections.Generic.KeyValuePair<char, CharTree> pair in root)
            {
                string currentFull = fullString + pair.Key.ToString();
                string currentBranch = nameFromLastBranch + pair.Key.ToString();
                // A child with more than one child of its own is where stored values part ways. If
                // the segment since the last entry is longer than 7 characters, it becomes a
                // shared entry and the segment restarts empty below it. Example:
                // "configuration.alpha" and "configuration.beta" split after the dot, so the
                // 14-character "configuration." becomes an entry and the values keep only "alpha"
                // or "beta" as leftovers.
                if ((pair.Value.Count > 1) && (currentBranch.Length > 7))
                {
                    tokens.Add(this.GetOrCreateStringTableEntry(currentBranch));
                    this.GenerateStringTable(pair.Value, currentFull, "", tokens, reverseGraph);
                    // Pops this entry's offset once the subtree is done, so sibling branches do
                    // not inherit it.
                    tokens.RemoveAt(tokens.Count - 1);
                }
                else if (pair.Value.Count > 0)
                {
                    this.GenerateStringTable(pair.Value, currentFull, currentBranch, tokens, reverseGraph);
                }
                // Count 0 marks a leaf and WholeWord an inner end point; either way a stored value
                // ends here.
                if ((pair.Value.Count == 0) || pair.Value.WholeWord)
                {
                    this.AddStringToGraph(reverseGraph, currentBranch, true);
                    // StringDictItem copies tokens, so the later RemoveAt on the shared list
                    // leaves the recorded item unchanged.
                    this.m_ResultStringDict.Add(currentFull, new StringDictItem(tokens, currentBranch));
                }
            }
        }

        /// <summary>
        /// Second pass: walks the trie of reversed leftovers, rebuilding strings by prepending
        /// characters, so shared endings are found. Entries found deeper in this walk lie earlier
        /// in the text, so each new one is inserted at the front to keep tokens in text order.
        /// Where a leftover ends, its suffix offsets go to the matching items from the first pass
        /// and their inline part is shortened.
        /// </summary>
        private void GenerateStringTableStageTwo(CharTree rootReverse, string fullString, string nameFromLastBranch, System.Collections.Generic.List<int> tokens)
        {
            foreach (System.Collections.Generic.KeyValuePair<char, CharTree> pair in rootReverse)
            {
                string currentFull = pair.Key.ToString() + fullString;
                string currentBranch = pair.Key.ToString() + nameFromLastBranch;
                // Same split rule as the first pass, counted over characters taken from the end.
                if ((pair.Value.Count > 1) && (currentBranch.Length > 7))
                {
                    tokens.Insert(0, this.GetOrCreateStringTableEntry(currentBranch));
                    this.GenerateStringTableStageTwo(pair.Value, currentFull, "", tokens);
                    // Removes the entry inserted above once its subtree is done.
                    tokens.RemoveAt(0);
                }
                else if (pair.Value.Count > 0)
                {
                    this.GenerateStringTableStageTwo(pair.Value, currentFull, currentBranch, tokens);
                }
                if ((pair.Value.Count == 0) || pair.Value.WholeWord)
                {
                    // Collects the first-pass items whose leftover is exactly this reversed path
                    // and which have no suffix tokens yet.
                    StringDictItem[] items = System.Linq.Enumerable.ToArray(
                        System.Linq.Enumerable.Select(
                            System.Linq.Enumerable.Where(this.m_ResultStringDict, x => (x.Value.RemainingPart == currentFull) && (x.Value.ReverseTokens.Count == 0)),
                            x => x.Value));
                    int entry = -1;
                    // When several values share this leftover, its front part becomes a table
                    // entry as well, and the items keep no inline text; a single item keeps it
                    // inline. Example: two values each left with "alpha" both get the offset of a
                    // new "alpha" entry and an empty leftover.
                    if (items.Length > 1)
                    {
                        entry = this.GetOrCreateStringTableEntry(currentBranch);
                    }
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i].ReverseTokens.AddRange(tokens);
                        if (entry >= 0)
                        {
                            items[i].ReverseTokens.Insert(0, entry);
                        }
                        // RemainingPart now holds only the text that no forward or suffix token
                        // covers; WriteString writes it inline between the two token lists.
                        items[i].RemainingPart = (entry >= 0) ? "" : currentBranch;
                    }
                }
            }
        }

        /// <summary>
        /// Creates an element and, for a non-empty value, a text child holding that value.
        /// </summary>
        public XmlNode CreateElement(string prefix, string localName, string namespaceURI, string value)
        {
            var node = this.CreateElement(prefix, localName, namespaceURI);
            if ((node != null) && !string.IsNullOrEmpty(value))
            {
                // Under Automatic generation, only values longer than 3 characters are collected,
                // and only when bits 4 to 7 of the first character are not 3. That test rejects
                // '0' to '9' among others, so numeric values stay inline.
                if (((this.m_StringTableGeneration == StringTable.Automatic) && (value.Length > 3)) && ((value[0] & 240) != 0x30))
                {
                    this.AddStringToGraph(this.m_StringGraph, value, false);
                }
                node.AppendChild(this.CreateTextNode(value));
            }
            return node;
        }

        /// <summary>
        /// Works like the element overload, but sets the value on the attribute; CreateUrlNode uses
        /// it, so its values are collected too.
        /// </summary>
        public XmlAttribute CreateAttribute(string prefix, string localName, string namespaceURI, string value)
        {
            var attribute = this.CreateAttribute(prefix, localName, namespaceURI);
            if ((attribute != null) && !string.IsNullOrEmpty(value))
            {
                if (((this.m_StringTableGeneration == StringTable.Automatic) && (value.Length > 3)) && ((value[0] & 240) != 0x30))
                {
                    this.AddStringToGraph(this.m_StringGraph, value, false);
                }
                attribute.Value = value;
            }
            return attribute;
        }

        /// <summary>
        /// Passes false for certificateValidation.
        /// </summary>
        [Obsolete]
        public XmlNode CreateUrlNode(Uri uri, ushort defaultPort, string username, string password, int priority)
        {
            return this.CreateUrlNode(uri, defaultPort, username, password, priority, false);
        }

        /// <summary>
        /// Builds a url element whose attributes carry the URI parts and credentials after checking
        /// length caps: host and path-with-query at most 63 characters, username at most 19,
        /// password at most 15. An empty username leaves out both username and password, and a
        /// negative priority leaves out priority. certificatevalidation is always written, as
        /// "true" or "false".
        /// </summary>
        public XmlNode CreateUrlNode(Uri uri, ushort defaultPort, string username, string password, int priority, bool certificateValidation)
        {
            if (uri.Host.Length > 0x3f)
            {
                throw new WBXmlLengthExceededException("Host", "Host name has to be shorter than 64 characters");
            }
            if (uri.PathAndQuery.Length > 0x3f)
            {
                throw new WBXmlLengthExceededException("PathAndQuery", "Server path and query have to be shorter than 64 characters");
            }
            if (username.Length > 0x13)
            {
                throw new WBXmlLengthExceededException("Username", "Username have to be shorter than 20 characters");
            }
            if (password.Length > 15)
            {
                throw new WBXmlLengthExceededException("Password", "Password have to be shorter than 16 characters");
            }
            XmlNode newChild = this.CreateElement("url");
            if (newChild.Attributes != null)
            {
                newChild.Attributes.Append(this.CreateAttribute("", "protocol", "", uri.Scheme));
                newChild.Attributes.Append(this.CreateAttribute("", "host", "", uri.Host));
                newChild.Attributes.Append(this.CreateAttribute("", "path", "", uri.PathAndQuery));
                // defaultPort is used only when the Uri reports a default port and a port of -1;
                // otherwise the Uri's own port is written as decimal text.
                newChild.Attributes.Append(this.CreateAttribute("", "port", "", XmlConvert.ToString(((uri.IsDefaultPort && (uri.Port == -1)) ? defaultPort : ((int)uri.Port)))));
                if (username != "")
                {
                    newChild.Attributes.Append(this.CreateAttribute("", "username", "", username));
                    newChild.Attributes.Append(this.CreateAttribute("", "password", "", password));
                }
                if (priority >= 0)
                {
                    newChild.Attributes.Append(this.CreateAttribute("", "priority", "", XmlConvert.ToString(priority)));
                }
                newChild.Attributes.Append(this.CreateAttribute("", "certificatevalidation", "", XmlConvert.ToString(certificateValidation)));
            }
            return newChild;
        }

        /// <summary>
        /// Fills the charset table. The three entries from 0x3f5 to 0x3f7 are the UTF-16 ones, and
        /// WriteString, GetBytes and Load test that range to use two-byte string terminators.
        /// Adding an encoding equal to one already present would make Dictionary.Add throw.
        /// </summary>
        private void InitIanaEncoding()
        {
            this.m_IanaEncoding.Add(System.Text.Encoding.ASCII, 3);
            this.m_IanaEncoding.Add(System.Text.Encoding.GetEncoding("iso-8859-2"), 5);
            this.m_IanaEncoding.Add(System.Text.Encoding.UTF8, 0x6a);
            this.m_IanaEncoding.Add(new System.Text.UnicodeEncoding(true, false), 0x3f5);
            this.m_IanaEncoding.Add(new System.Text.UnicodeEncoding(false, false), 0x3f6);
            this.m_IanaEncoding.Add(System.Text.Encoding.GetEncoding("utf-16"), 0x3f7);
            this.m_IanaEncoding.Add(System.Text.Encoding.GetEncoding("utf-32"), 0x3f9);
            this.m_IanaEncoding.Add(new System.Text.UTF32Encoding(true, false), 0x3fa);
            this.m_IanaEncoding.Add(new System.Text.UTF32Encoding(false, false), 0x3fb);
            this.m_IanaEncoding.Add(System.Text.Encoding.GetEncoding("windows-1250"), 0x8cc);
        }

        /// <summary>
        /// Linear search by header number. An unknown number falls back to UTF8 rather than
        /// failing, so Load goes on decoding with UTF8.
        /// </summary>
        private System.Text.Encoding FindEncodingByNumber(int number)
        {
            foreach (System.Collections.Generic.KeyValuePair<System.Text.Encoding, int> pair in this.m_IanaEncoding)
            {
                if (pair.Value == number)
                {
                    return pair.Key;
                }
            }
            return System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// Returns the header number for enc, or UTF8's number (0x6a) when enc is not in the table.
        /// </summary>
        private int FindEncoding(System.Text.Encoding enc)
        {
            if (this.m_IanaEncoding.ContainsKey(enc))
            {
                return this.m_IanaEncoding[enc];
            }
            return this.m_IanaEncoding[System.Text.Encoding.UTF8];
        }

        /// <summary>
        /// Reads an unsigned multi-byte integer at offset: each byte adds its low 7 bits, and a set
        /// high bit means another byte follows. offset ends just past the last byte. Example: 0x81
        /// 0x20 gives (1 &lt;&lt; 7) | 0x20 = 160. Running out of data, or a value that would no
        /// longer fit in 32 bits, throws WBXmlException.
        /// </summary>
        private int GetMultiByteValue(byte[] WBXmlData, ref int offset)
        {
            int value = 0;
            do
            {
                if (offset >= WBXmlData.Length)
                {
                    throw new WBXmlException("Unexpected end of data while reading multi-byte value");
                }
                // If any of the top 7 bits is already set, the next 7-bit shift would push them
                // out, so the value is refused before shifting.
                if ((value & unchecked((int)0xFE000000)) != 0)
                {
                    throw new WBXmlException("Multi-byte value out of range");
                }
                value = (value << 7) | (WBXmlData[offset] & 0x7f);
            }
            while ((WBXmlData[offset++] & 0x80) != 0);
            return value;
        }

        /// <summary>
        /// Writes value as five 7-bit groups, most significant first. The first four always carry
        /// the continuation bit, because groupIndex &gt;= 0 holds for them, so the output is always
        /// 5 bytes. For example, 160 becomes 0x80 0x80 0x80 0x81 0x20. The reader accepts the leading
        /// 0x80 bytes as zero groups.
        /// </summary>
        private void WriteMultiByteValue(System.Collections.Generic.List<byte> WBXmlData, int value)
        {
            int groupIndex = 4;
            bool leading = true;
            while (groupIndex >= 0)
            {
                // groupIndex is decremented after the shift, so groupIndex >= 0 below means "more
                // groups follow".
                byte groupByte = (byte)((value >> (7 * groupIndex--)) & 0x7f);
                if ((((groupByte != 0) || !leading) || (groupIndex >= 0)))
                {
                    leading = false;
                    if (groupIndex >= 0)
                    {
                        groupByte = (byte)(groupByte | 0x80);
                    }
                    WBXmlData.Add(groupByte);
                }
            }
        }

        /// <summary>
        /// Writes one text value as string tokens. Values starting with "#B:" are comma-separated
        /// byte numbers written as OPAQUE, the form Load produces for opaque data. Other values use
        /// m_ResultStringDict: STR_T references for the shared front part, STR_I for the inline
        /// leftover, then STR_T references for the shared ending. A value not in the dictionary
        /// goes out wholly inline.
        /// </summary>
        private void WriteString(System.Collections.Generic.List<byte> WBXmlData, string value)
        {
            if (!value.StartsWith("#B:"))
            {
                string inlineText = "";
                StringDictItem entry = null;
                if (this.m_ResultStringDict.ContainsKey(value))
                {
                    entry = this.m_ResultStringDict[value];
                    for (int i = 0; i < entry.Tokens.Count; i++)
                    {
                        WBXmlData.Add((byte)GlobalToken.STR_T);
                        this.WriteMultiByteValue(WBXmlData, entry.Tokens[i]);
                    }
                    // Text in the tree carries XML escapes such as &amp;. They are turned back
                    // into characters before encoding, since the binary form stores raw text.
                    inlineText = this.DecodeString(entry.RemainingPart);
                }
                else
                {
                    inlineText = this.DecodeString(value);
                }
                // An empty leftover writes no STR_I, so a value fully covered by table entries
                // becomes references only.
                if (inlineText != "")
                {
                    WBXmlData.Add((byte)GlobalToken.STR_I);
                    WBXmlData.AddRange(this.m_Encoding.GetBytes(inlineText));
                    // UTF-16 strings end with two zero bytes and other charsets with one, matching
                    // how Load scans STR_I.
                    int encoding = this.FindEncoding(this.m_Encoding);
                    if (encoding >= 0x3f5 && encoding <= 0x3f7)
                    {
                        WBXmlData.Add(0);
                    }
                    WBXmlData.Add(0);
                }
                if (entry != null)
                {
                    for (int i = 0; i < entry.ReverseTokens.Count; i++)
                    {
                        WBXmlData.Add((byte)GlobalToken.STR_T);
                        this.WriteMultiByteValue(WBXmlData, entry.ReverseTokens[i]);
                    }
                }
            }
            else
            {
                // Example: "#B:0x0A,20" gives OPAQUE, the length 2, then bytes 0x0A and 0x14.
                // Parts starting with "0x" are hex and the rest are decimal, so both Load's hex
                // form and ConvertBytesToString's decimal form are accepted. Nothing after the
                // prefix writes nothing.
                string data = value.Substring(3);
                if (data != "")
                {
                    string[] parts = data.Split(new char[] { ',' });
                    WBXmlData.Add((byte)GlobalToken.OPAQUE);
                    this.WriteMultiByteValue(WBXmlData, parts.Length);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        // int.Parse throws on a part that is not a number, and the byte cast below
                        // keeps only the low 8 bits.
                        int number = parts[i].StartsWith("0x") ? int.Parse(parts[i].Substring(2), System.Globalization.NumberStyles.HexNumber) : int.Parse(parts[i]);
                        WBXmlData.Add((byte)number);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a name for a token id on one code page, checking the page against the one-byte
        /// limit here before the token manager's own checks.
        /// </summary>
        public bool AddNewToken(TokenKind kind, int codePage, byte tokenId, string value)
        {
            if (!this.m_AllowMoreThan255CodePages && (codePage > 0xff))
            {
                throw new WBXmlCodePageOutOfRangeException("Codepage greater than 255 is not supported if ExtendedCodePages is not true");
            }
            return this.m_TokenManager.AddNewToken(kind, codePage, tokenId, value);
        }

        /// <summary>
        /// TokenKind.All clears every table; any other kind removes just that code page.
        /// </summary>
        public void ClearTokens(TokenKind kind, int codePage)
        {
            this.m_TokenManager.ClearTokens(kind, codePage);
        }

        /// <summary>
        /// Sets the namespace prefix and URI on a tag code page, creating the page if needed. Load
        /// declares these on its first element, and name lookups match prefixed names against them.
        /// </summary>
        public void AssignNamespace(int codePage, string namespacePrefix, string _namespace)
        {
            this.m_TokenManager.AssignNamespace(codePage, namespacePrefix, _namespace);
        }

        /// <summary>
        /// Escapes XML special characters so text can be spliced into markup. &amp; goes first so
        /// the escapes added afterwards are not escaped again. Example: "a&lt;b&amp;c" becomes
        /// "a&amp;lt;b&amp;amp;c". Apostrophes are left as they are, since Load quotes attribute
        /// values with double quotes.
        /// </summary>
        public string EncodeString(string value)
        {
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Reverses EncodeString. &amp;amp; is replaced last, so "&amp;amp;lt;" comes back as the
        /// literal text "&amp;lt;" rather than "&lt;".
        /// </summary>
        public string DecodeString(string value)
        {
            return value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&amp;", "&");
        }

        /// <summary>
        /// Reads inStream from its current position to the end into memory and loads the bytes.
        /// </summary>
        public void LoadAsBinary(System.IO.Stream inStream)
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                inStream.CopyTo(stream);
                stream.Position = 0L;
                this.Load(stream.ToArray());
            }
        }

        /// <summary>
        /// Decodes WBXML into XML text in a StringBuilder and hands that text to base.LoadXml.
        /// After the header, each byte is either a global token (page switch, inline or table
        /// string, END, opaque data) or a tag or attribute token read against the token manager's
        /// current page. On any failure the text built so far goes to IncompleteXmlString before
        /// the exception is rethrown. A null array returns at once and leaves the document as it
        /// was.
        /// </summary>
        public void Load(byte[] WBXmlData)
        {
            if (WBXmlData == null)
            {
                return;
            }
            // Page state left by an earlier Load or GetBytes would otherwise decode the first
            // tokens against the wrong page.
            this.m_TokenManager.ResetCodePages();
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            try
            {
                // With 3 bytes or fewer nothing is parsed, and the empty text still goes to
                // LoadXml.
                if (WBXmlData.Length > 3)
                {
                    // Version byte: the high nibble is major minus one and the low nibble is
                    // minor. Example: 0x03 reads as 1.3, the default GetBytes writes.
                    this.m_VersionMajor = (WBXmlData[0] >> 4) + 1;
                    this.m_VersionMinor = WBXmlData[0] & 15;
                    int offset = 1;
                    int publicIdentifier = this.GetMultiByteValue(WBXmlData, ref offset);
                    // 0 means the identifier is given by a string-table reference, which is not
                    // handled.
                    if (publicIdentifier == 0)
                    {
                        throw new WBXmlPINotSupported("Public identifier defined by string is not supported");
                    }
                    this.m_PublicIdentifier = (KnownPublicIdentifiers)publicIdentifier;
                    this.m_Encoding = this.FindEncodingByNumber(this.GetMultiByteValue(WBXmlData, ref offset));
                    System.Collections.Generic.Dictionary<int, string> stringTable = new System.Collections.Generic.Dictionary<int, string>();
                    int tableLength = this.GetMultiByteValue(WBXmlData, ref offset);
                    // The table must fit in the bytes left after the header; this is checked
                    // before any table bytes are read.
                    if ((tableLength < 0) || (tableLength > WBXmlData.Length - offset))
                    {
                        throw new WBXmlException("String table length exceeds data length");
                    }
                    if (tableLength > 0)
                    {
                        // Keys are byte offsets from the table start, the values STR_T references
                        // carry.
                        if (this.m_StringTableDelimiter != '\0')
                        {
                            string tableText = this.m_Encoding.GetString(WBXmlData, offset, tableLength);
                            int tableOffset = 0;
                            foreach (string entry in tableText.Split(new char[] { this.m_StringTableDelimiter }))
                            {
                                stringTable.Add(tableOffset, entry);
                                // Offsets advance by the entry's encoded size plus one encoded
                                // delimiter, the same rule GetOrCreateStringTableEntry uses.
                                tableOffset += this.m_Encoding.GetByteCount(entry) + this.m_Encoding.GetByteCount(new char[] { this.m_StringTableDelimiter });
                            }
                        }
                        else
                        {
                            // Zero-delimited table: scan to the next zero byte, store the bytes
                            // before it under their start offset, then step over the delimiter's
                            // encoded size, with the for loop's own increment covering its first
                            // byte.
                            int delimiterLength = this.m_Encoding.GetByteCount(new char[] { this.m_StringTableDelimiter });
                            int tableEnd = offset + tableLength;
                            for (int position = offset; position < tableEnd; position++)
                            {
                                int start = position - offset;
                                for (; position < tableEnd && WBXmlData[position] != 0; position++)
                                {
                                }
                                stringTable.Add(start, this.m_Encoding.GetString(WBXmlData, offset + start, position - offset - start));
                                position += delimiterLength - 1;
                            }
                        }
                    }
                    // Token parsing starts right after the string table.
                    int index = offset + tableLength;
                    // openTags holds element names awaiting their END. state tells whether bytes
                    // belong to tags or to an open attribute list, and previousState tells
                    // attribute starts whether an earlier value is still open.
                    System.Collections.Generic.Stack<string> openTags = new System.Collections.Generic.Stack<string>();
                    ParserState state = ParserState.Tag;
                    ParserState previousState = ParserState.Tag;
                    bool firstTag = true;
                    while (index < WBXmlData.Length)
                    {
                        byte token = WBXmlData[index++];
                        // Global tokens are checked first in every state. Because AddNewToken
                        // refuses global ids, tag ids 5 to 63 with any flags can never equal one.
                        if (this.m_TokenManager.IsGlobalToken(token))
                        {
                            switch ((GlobalToken)token)
                            {
                                case GlobalToken.SWITCH_PAGE:
                                    {
                                        // A switch token with no byte after it is skipped; the
                                        // other cases that take an operand do the same.
                                        if (index >= WBXmlData.Length)
                                        {
                                            continue;
                                        }
                                        bool switched = false;
                                        // The page is one byte, or a multi-byte value when
                                        // AllowMoreThan255CodePages is set; the writer must have
                                        // used the same form.
                                        int codePage = this.m_AllowMoreThan255CodePages ? this.GetMultiByteValue(WBXmlData, ref index) : WBXmlData[index++];
                                        // The page applies to tags or attributes depending on
                                        // where the parser is. With merged pages, setting
                                        // CodePageAttr moves the tag page too. A page with no
                                        // tokens of that kind throws unless IgnoreUndefinedToken
                                        // is set.
                                        if (state == ParserState.Tag)
                                        {
                                            if (this.m_TokenManager.ExistsCodePage(TokenKind.Tag, codePage))
                                            {
                                                switched = true;
                                                this.m_TokenManager.CodePage = codePage;
                                            }
                                        }
                                        else if ((state == ParserState.Attribute) || (state == ParserState.AttributeContent))
                                        {
                                            if (this.m_TokenManager.ExistsCodePage(TokenKind.Attribute, codePage))
                                            {
                                                switched = true;
                                                this.m_TokenManager.CodePageAttr = codePage;
                                            }
                                        }
                                        if (!switched)
                                        {
                                            throw new WBXmlCodePageMissingException(codePage);
                                        }
                                        continue;
                                    }

                                case GlobalToken.STR_I:
                                    {
                                        if (index >= WBXmlData.Length)
                                        {
                                            continue;
                                        }
                                        System.Collections.Generic.List<byte> bytes = new System.Collections.Generic.List<byte>();
                                        int encoding = this.FindEncoding(this.m_Encoding);
                                        // UTF-16 text is read in byte pairs up to a 00 00 pair,
                                        // and other charsets up to a single zero byte; index then
                                        // steps past the terminator.
                                        if (encoding >= 0x3f5 && encoding <= 0x3f7)
                                        {
                                            while ((index + 1 < WBXmlData.Length) && ((WBXmlData[index] != 0) || (WBXmlData[index + 1] != 0)))
                                            {
                                                bytes.Add(WBXmlData[index++]);
                                                bytes.Add(WBXmlData[index++]);
                                            }
                                            index += 2;
                                        }
                                        else
                                        {
                                            while ((index < WBXmlData.Length) && (WBXmlData[index] != 0))
                                            {
                                                bytes.Add(WBXmlData[index++]);
                                            }
                                            index++;
                                        }
                                        // Escaping keeps <, &, > and quotes from the data as text,
                                        // both in element content and inside attribute values.
                                        builder.Append(this.EncodeString(this.m_Encoding.GetString(bytes.ToArray())));
                                        continue;
                                    }

                                case GlobalToken.STR_T:
                                    {
                                        if (index >= WBXmlData.Length)
                                        {
                                            continue;
                                        }
                                        int reference = this.GetMultiByteValue(WBXmlData, ref index);
                                        // Only offsets where an entry starts resolve; a reference
                                        // into the middle of an entry throws.
                                        if (stringTable.ContainsKey(reference))
                                        {
                                            // Table entries are escaped like inline text, because
                                            // they are spliced into XML source.
                                            builder.Append(this.EncodeString(stringTable[reference]));
                                            continue;
                                        }
                                        throw new WBXmlException("Partial references to string table not supported !");
                                    }

                                case GlobalToken.END:
                                    // In Tag state END closes the innermost open element. In an
                                    // attribute state it ends the attribute list: the open value
                                    // gets its closing quote, and the tag either stays open for
                                    // content (">") or closes at once ("/>") and is popped.
                                    if (state == ParserState.Tag)
                                    {
                                        builder.AppendFormat("</{0}>", openTags.Pop());
                                    }
                                    else
                                    {
                                        builder.Append("\"");
                                        if (state == ParserState.AttributeContent)
                                        {
                                            builder.Append(">");
                                        }
                                        else
                                        {
                                            builder.Append("/>");
                                            openTags.Pop();
                                        }
                                        previousState = state;
                                        state = ParserState.Tag;
                                    }
                                    continue;

                                case GlobalToken.OPAQUE:
                                    {
                                        if (index >= WBXmlData.Length)
                                        {
                                            continue;
                                        }
                                        int length = this.GetMultiByteValue(WBXmlData, ref index);
                                        // Length is checked against the bytes left before copying.
                                        // Example: bytes 0A 14 come out as "#B:0x0A,0x14", which
                                        // WriteString turns back into OPAQUE.
                                        if ((length < 0) || (length > WBXmlData.Length - index))
                                        {
                                            throw new WBXmlException("Opaque data length exceeds data length");
                                        }
                                        builder.Append("#B:");
                                        for (int i = 0; i < length; i++)
                                        {
                                            builder.Append("0x" + WBXmlData[index++].ToString("X2") + ((i < (length - 1)) ? "," : ""));
                                        }
                                        continue;
                                    }

                                default:
                                    // Other global tokens, such as ENTITY, LITERAL, PI and the EXT
                                    // tokens, produce no output here.
                                    continue;
                            }
                        }
                        // A tag byte carries the id in its low 6 bits, 0x80 for attributes and
                        // 0x40 for content. Example: 0xC5 is tag 5 with both.
                        byte tokenId = (byte)(token & 0x3f);
                        if (state == ParserState.Tag)
                        {
                            string name = "";
                            if (!this.m_TokenManager.ConvertTokenIdToName(TokenKind.Tag, tokenId, out name))
                            {
                                throw new WBXmlDefinitionMissing(this.m_TokenManager.CodePage, tokenId, TokenKind.Tag);
                            }
                            bool hasAttributes = (token & 0x80) != 0;
                            bool hasContent = (token & 0x40) != 0;
                            builder.Append("<" + name);
                            // Namespace declarations for every tag page are written once, on the
                            // first element, so prefixed names anywhere below resolve.
                            if (firstTag)
                            {
                                builder.Append(this.m_TokenManager.GetNamespaceDefinition());
                                firstTag = false;
                            }
                            // With attributes the element is pushed now, and its markup stays open
                            // until the END that ends the attribute list.
                            if (hasAttributes)
                            {
                                previousState = state;
                                state = hasContent ? ParserState.AttributeContent : ParserState.Attribute;
                                openTags.Push(name);
                            }
                            else if (hasContent)
                            {
                                builder.Append(">");
                                openTags.Push(name);
                            }
                            else
                            {
                                builder.Append("/>");
                            }
                        }
                        else
                        {
                            // Attribute tokens use the whole byte: below 0x80 starts an attribute
                            // name, and 0x80 or above is a value token appended into the open
                            // value.
                            tokenId = token;
                            if (token < 0x80)
                            {
                                string attributeName = "";
                                if (!this.m_TokenManager.ConvertTokenIdToName(TokenKind.Attribute, tokenId, out attributeName))
                                {
                                    throw new WBXmlDefinitionMissing(this.m_TokenManager.CodePageAttr, tokenId, TokenKind.Attribute);
                                }
                                // previousState equals state only after an earlier attribute in
                                // this list, whose quote must be closed first; right after the
                                // tag, previousState is Tag.
                                if (previousState == state)
                                {
                                    builder.Append("\"");
                                }
                                previousState = state;
                                builder.AppendFormat(" {0}=\"", attributeName);
                            }
                            else
                            {
                                string attributeValue = "";
                                if (!this.m_TokenManager.ConvertTokenIdToName(TokenKind.AttributeValue, tokenId, out attributeValue))
                                {
                                    throw new WBXmlDefinitionMissing(this.m_TokenManager.CodePageAttr, tokenId, TokenKind.AttributeValue);
                                }
                                builder.Append(attributeValue);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The partial text shows how far decoding got before the error.
                this.m_IncompleteXmlString = builder.ToString();
                throw;
            }
            try
            {
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // text.
                this.XmlResolver = null;
                base.LoadXml(builder.ToString());
            }
            catch (Exception)
            {
                this.m_IncompleteXmlString = builder.ToString();
                throw;
            }
        }

        /// <summary>
        /// Feeds every attribute value in the tree into m_StringGraph, using the same length and
        /// first-character filter as CreateAttribute but whatever StringTableGeneration is set to.
        /// Text content is not collected here. Load never fills the graph, so a loaded document
        /// gets a table only if this runs before GetBytes. It starts from DocumentElement, so it
        /// needs a root element.
        /// </summary>
        public void PopulateStringGraph()
        {
            this.PopulateStringGraph(this.DocumentElement);
        }

        private void PopulateStringGraph(XmlNode node)
        {
            if (node.Attributes != null)
            foreach (XmlAttribute attribute in node.Attributes)
            {
                if (((attribute.Value.Length > 3) && ((attribute.Value[0] & 240) != 0x30)))
                {
                    this.AddStringToGraph(this.m_StringGraph, attribute.Value, false);
                }
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                this.PopulateStringGraph(child);
            }
        }

        /// <summary>
        /// Serialises the tree to WBXML. Under Automatic generation the table is rebuilt from
        /// m_StringGraph in two passes first, because the header needs its length. Then come a
        /// code-page reset, version, public identifier, charset number, the table, and the tokens
        /// for DocumentElement. The graph is kept, so values collected earlier count again in later
        /// calls.
        /// </summary>
        public byte[] GetBytes()
        {
            System.Collections.Generic.List<byte> WBXmlData = new System.Collections.Generic.List<byte>();
            if (this.m_StringTableGeneration == StringTable.Automatic)
            {
                CharTree reverseGraph = new CharTree();
                this.m_TableWithOffset = new System.Collections.Generic.Dictionary<string, int>();
                this.m_TableLength = 0;
                this.m_ResultStringDict = new System.Collections.Generic.Dictionary<string, StringDictItem>();
                this.GenerateStringTable(this.m_StringGraph, "", "", new System.Collections.Generic.List<int>(), reverseGraph);
                this.GenerateStringTableStageTwo(reverseGraph, "", "", new System.Collections.Generic.List<int>());
            }
            // Both page counters start at 0, as in Load, so the first token on any other page is
            // preceded by a SWITCH_PAGE.
            this.m_TokenManager.ResetCodePages();
            // Example: version 1.3 packs as ((1 - 1) << 4) | 3 = 0x03.
            byte version = (byte)((((this.m_VersionMajor - 1) << 4) | this.m_VersionMinor));
            WBXmlData.Add(version);
            if ((this.m_PublicIdentifier == KnownPublicIdentifiers.DefinedByString))
            {
                throw new WBXmlPINotSupported("Public identifier defined by string is not supported");
            }
            this.WriteMultiByteValue(WBXmlData, (int)this.m_PublicIdentifier);
            int encoding = this.FindEncoding(this.m_Encoding);
            this.WriteMultiByteValue(WBXmlData, encoding);
            if (this.m_StringTableGeneration == StringTable.Automatic)
            {
                this.WriteMultiByteValue(WBXmlData, this.m_TableLength);
                // Entries must be written in the order they were added, because
                // GetOrCreateStringTableEntry assigned their offsets in that order.
                foreach (System.Collections.Generic.KeyValuePair<string, int> pair in this.m_TableWithOffset)
                {
                    if (this.m_StringTableDelimiter == '\0')
                    {
                        WBXmlData.AddRange(this.m_Encoding.GetBytes(pair.Key));
                        WBXmlData.Add(0);
                        // A UTF-16 entry ends with two zero bytes, one encoded '\0', which is the
                        // size its offset was computed with.
                        if (encoding >= 0x3f5 && encoding <= 0x3f7)
                        {
                            WBXmlData.Add(0);
                        }
                        continue;
                    }

                    WBXmlData.AddRange(this.m_Encoding.GetBytes(pair.Key + this.m_StringTableDelimiter));
                }
                // The offset map is only needed while building the table; WriteString works from
                // m_ResultStringDict.
                this.m_TableWithOffset = null;
            }
            else
            {
                // No table: a length of 0.
                this.WriteMultiByteValue(WBXmlData, 0);
            }
            // XmlNodeReader walks the DOM in document order, and ConvertNodeToBinary turns what it
            // reads into the body tokens.
            using (XmlReader reader = new XmlNodeReader(this.DocumentElement))
            {
                reader.MoveToFirstAttribute();
                WBXmlData.AddRange(this.ConvertNodeToBinary(reader));
            }
            return WBXmlData.ToArray();
        }

        /// <summary>
        /// Reads nodes from root until it runs out and returns their tokens. Each start element
        /// becomes an optional SWITCH_PAGE and a tag byte, followed by attribute tokens and an END
        /// when it has any attribute. Text becomes string tokens, and each end element becomes END.
        /// XmlReader gives empty elements no end-element node, so they get no END beyond the one
        /// for attributes, and their tag byte lacks 0x40.
        /// </summary>
        private byte[] ConvertNodeToBinary(XmlReader root)
        {
            System.Collections.Generic.List<byte> bytes = new System.Collections.Generic.List<byte>();
            int depth = root.Depth;
            while (root.Read())
            {
                if (root.EOF)
                {
                    return bytes.ToArray();
                }
                if (root.IsStartElement())
                {
                    int newCodePage = 0;
                    int attributeCodePage = 0;
                    byte tokenId = 0;
                    // The qualified name is tried first, then the local name, so a prefixed
                    // element can match a token registered without a prefix.
                    if (!this.m_TokenManager.ConvertNameToTokenId(TokenKind.Tag, root.Name, out newCodePage, out tokenId) && !this.m_TokenManager.ConvertNameToTokenId(TokenKind.Tag, root.LocalName, out newCodePage, out tokenId))
                    {
                        throw new WBXmlDefinitionMissing(root.Name, TokenKind.Tag);
                    }
                    // Any page switch must come before the tag byte it applies to.
                    bytes.AddRange(this.AddCodePageSwitchIfRequired(false, newCodePage));
                    int tagPosition = bytes.Count;
                    // Example: tag id 5 with content writes 0x45; the 0x80 flag is added below if
                    // an attribute is written, giving 0xC5.
                    bytes.Add((byte)(tokenId + (!root.IsEmptyElement ? 0x40 : 0)));
                    if (root.HasAttributes)
                    {
                        while (root.MoveToNextAttribute())
                        {
                            // Namespace declarations are not encoded; Load rebuilds them from the
                            // code pages' namespaces.
                            if (root.Prefix == "xmlns")
                            {
                                continue;
                            }
                            if (root.LocalName == "xmlns")
                            {
                                continue;
                            }
                            if (!this.m_TokenManager.ConvertNameToTokenId(TokenKind.Attribute, root.Name, out attributeCodePage, out tokenId) && !this.m_TokenManager.ConvertNameToTokenId(TokenKind.Attribute, root.LocalName, out attributeCodePage, out tokenId))
                            {
                                throw new WBXmlDefinitionMissing(root.Name, TokenKind.Attribute);
                            }
                            // The attribute flag is set on the tag byte already written, at the
                            // position saved in tagPosition.
                            bytes[tagPosition] |= 0x80;
                            bytes.AddRange(this.AddCodePageSwitchIfRequired(true, attributeCodePage));
                            bytes.Add(tokenId);
                            // A value registered as an AttributeValue token is written as that
                            // token; anything else goes through WriteString, which may use the
                            // string table.
                            if (this.m_TokenManager.ConvertNameToTokenId(TokenKind.AttributeValue, root.Value, out attributeCodePage, out tokenId))
                            {
                                bytes.AddRange(this.AddCodePageSwitchIfRequired(true, attributeCodePage));
                                bytes.Add(tokenId);
                            }
                            else
                            {
                                this.WriteString(bytes, root.Value);
                            }
                        }
                        // END closes the attribute list only when at least one attribute was
                        // written; an element whose attributes were all namespace declarations
                        // keeps the flag clear and gets none.
                        if ((bytes[tagPosition] & 0x80) != 0)
                        {
                            bytes.Add(1);
                        }
                    }
                    if ((root.NodeType == XmlNodeType.Text) && (root.ValueType == typeof(string)))
                    {
                        this.WriteString(bytes, root.Value);
                        continue;
                    }
                    // A nested call keeps reading the same reader and its bytes are appended here,
                    // so output stays in reader order.
                    if (root.Depth > depth)
                    {
                        bytes.AddRange(this.ConvertNodeToBinary(root));
                    }
                    continue;
                }
                if ((root.NodeType == XmlNodeType.Text) && (root.ValueType == typeof(string)))
                {
                    this.WriteString(bytes, root.Value);
                    continue;
                }
                // Closes a non-empty element, matching the 0x40 content flag written for it.
                if (root.NodeType == XmlNodeType.EndElement)
                {
                    bytes.Add(1);
                }
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Returns the SWITCH_PAGE bytes needed to reach codePage for tags or attributes and
        /// records it as current, or an empty array when it is current already. With merged pages
        /// the attribute page is the tag page, so one switch serves both. In one-byte mode a page
        /// above 255 throws.
        /// </summary>
        private byte[] AddCodePageSwitchIfRequired(bool attrib, int codePage)
        {
            int currentCodePage = attrib ? this.m_TokenManager.CodePageAttr : this.m_TokenManager.CodePage;
            if (codePage != currentCodePage)
            {
                if (attrib)
                {
                    this.m_TokenManager.CodePageAttr = codePage;
                }
                else
                {
                    this.m_TokenManager.CodePage = codePage;
                }
                if (this.m_AllowMoreThan255CodePages)
                {
                    // The SWITCH_PAGE byte plus the five bytes WriteMultiByteValue writes, hence
                    // capacity 6. Example: page 300 becomes 00 80 80 80 82 2C.
                    System.Collections.Generic.List<byte> bytes = new System.Collections.Generic.List<byte>(6);
                    bytes.Add(0);
                    this.WriteMultiByteValue(bytes, codePage);
                    return bytes.ToArray();
                }
                if (codePage < 0x100)
                {
                    return new byte[] { 0, (byte)codePage };
                }
                throw new WBXmlCodePageOutOfRangeException("Codepage greater than 255 is not supported if ExtendedCodePages is not true");
            }
            return new byte[0];
        }

        /// <summary>
        /// Builds the "#B:" form WriteString accepts, with decimal numbers: bytes 10 and 20 give
        /// "#B:10,20". An empty array gives "#B:", which WriteString writes as nothing.
        /// </summary>
        public string ConvertBytesToString(byte[] bytes)
        {
            string text = "#B:";
            for (int i = 0; i < bytes.Length; i++)
            {
                text = text + bytes[i]
                    .ToString() + ((i < (bytes.Length - 1)) ? "," : "");
            }
            return text;
        }

        /// <summary>
        /// Changing this between writing bytes and loading them back changes how page numbers are
        /// read.
        /// </summary>
        public bool AllowMoreThan255CodePages
        {
            get
            {
                return this.m_AllowMoreThan255CodePages;
            }
            set
            {
                this.m_AllowMoreThan255CodePages = value;
            }
        }

        /// <summary>
        /// The charset GetBytes uses for strings and the table; Load overwrites it from the header.
        /// </summary>
        public System.Text.Encoding Encoding
        {
            get
            {
                return this.m_Encoding;
            }
            set
            {
                this.m_Encoding = value;
            }
        }

        /// <summary>
        /// When true, unknown token ids decode to placeholder names and SWITCH_PAGE accepts any
        /// page, instead of throwing.
        /// </summary>
        public bool IgnoreUndefinedToken
        {
            get
            {
                return this.m_TokenManager.IgnoreUndefinedToken;
            }
            set
            {
                this.m_TokenManager.IgnoreUndefinedToken = value;
            }
        }

        public bool MergedCodePages
        {
            get
            {
                return this.m_TokenManager.MergedCodePages;
            }
            set
            {
                this.m_TokenManager.MergedCodePages = value;
            }
        }

        /// <summary>
        /// Called while writing when a name has no token; the page and id it returns are used.
        /// </summary>
        public WbXmlNotFoundNodeNameDelegate NotFoundNodeName
        {
            get
            {
                return this.m_TokenManager.NotFoundNodeName;
            }
            set
            {
                this.m_TokenManager.NotFoundNodeName = value;
            }
        }

        /// <summary>
        /// Called by Load when a token id has no name; its return value becomes the name.
        /// </summary>
        public WbXmlNotFoundTokenIdDelegate NotFoundTokenId
        {
            get
            {
                return this.m_TokenManager.NotFoundTokenId;
            }
            set
            {
                this.m_TokenManager.NotFoundTokenId = value;
            }
        }

        public KnownPublicIdentifiers PublicIdentifier
        {
            get
            {
                return this.m_PublicIdentifier;
            }
            // 0 is refused here and in GetBytes, since string-defined identifiers are not handled;
            // any other number is written as a multi-byte value.
            set
            {
                if ((int)value == 0)
                {
                    throw new WBXmlPINotSupported("Public identifier defined by string is not supported");
                }
                this.m_PublicIdentifier = value;
            }
        }

        public string PublicIdentifierString
        {
            get
            {
                return this.m_PublicIdentifierString;
            }
            set
            {
                this.m_PublicIdentifierString = value;
            }
        }

        public char StringTableDelimiter
        {
            get
            {
                return this.m_StringTableDelimiter;
            }
            set
            {
                this.m_StringTableDelimiter = value;
            }
        }

        public StringTable StringTableGeneration
        {
            get
            {
                return this.m_StringTableGeneration;
            }
            set
            {
                this.m_StringTableGeneration = value;
            }
        }

        public WBXmlTokenManager TokenManager
        {
            get
            {
                return this.m_TokenManager;
            }
        }

        public int VersionMajor
        {
            get
            {
                return this.m_VersionMajor;
            }
            // The range is 1 to 16 because major minus one fills the 4-bit high nibble: 16 packs
            // to 0xF0.
            set
            {
                if ((value <= 0) || (value > 0x10))
                {
                    throw new WBXmlInvalidVersionException();
                }
                this.m_VersionMajor = value;
            }
        }

        public int VersionMinor
        {
            get
            {
                return this.m_VersionMinor;
            }
            // Fills the low nibble, hence 0 to 15.
            set
            {
                if ((value < 0) || (value > 15))
                {
                    throw new WBXmlInvalidVersionException();
                }
                this.m_VersionMinor = value;
            }
        }

        /// <summary>
        /// Text Load had built when it last failed; a successful Load leaves it unchanged.
        /// </summary>
        public string IncompleteXmlString
        {
            get
            {
                return this.m_IncompleteXmlString;
            }
        }

        /// <summary>
        /// Defaults to 1, so GetBytes works without setting it.
        /// </summary>
        private KnownPublicIdentifiers m_PublicIdentifier = KnownPublicIdentifiers.UnknownOrMissing;
        private string m_PublicIdentifierString = "";
        /// <summary>
        /// Created with merged pages; the document constructor then sets MergedCodePages to its own
        /// argument.
        /// </summary>
        private WBXmlTokenManager m_TokenManager = new WBXmlTokenManager(true);
        private int m_VersionMajor = 1;
        private int m_VersionMinor = 3;
        private string m_IncompleteXmlString = "";

        /// <summary>
        /// Trie of candidate values for the table. It only grows, and GetBytes reads it when
        /// building the table.
        /// </summary>
        private CharTree m_StringGraph = new CharTree();
        /// <summary>
        /// Entry text to byte offset; each Automatic GetBytes rebuilds it and sets it to null once
        /// the table is written.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, int> m_TableWithOffset = new System.Collections.Generic.Dictionary<string, int>();
        /// <summary>
        /// Full value to its split into table references and inline text, looked up by WriteString.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, StringDictItem> m_ResultStringDict = new System.Collections.Generic.Dictionary<string, StringDictItem>();


        /// <summary>
        /// Trie node: each key is the next character and its value is the child node.
        /// </summary>
        private class CharTree : System.Collections.Generic.Dictionary<char, CharTree>
        {
            /// <summary>
            /// Set where an added string ends, even when longer strings continue past this node.
            /// </summary>
            public bool WholeWord;
        }

        /// <summary>
        /// One code page of one token kind: token id to name, plus the namespace prefix and URI
        /// that apply to those names.
        /// </summary>
        public class WBXmlCodePage : System.Collections.Generic.Dictionary<byte, string>
        {
            private string m_NamespacePrefix = "";
            private string m_Namespace = "";

            public WBXmlCodePage(string namespacePrefix, string _namespace)
            {
                this.m_NamespacePrefix = namespacePrefix;
                this.m_Namespace = _namespace;
            }

            public string NamespacePrefix
            {
                get
                {
                    return this.m_NamespacePrefix;
                }
                set
                {
                    this.m_NamespacePrefix = value;
                }
            }

            public string Namespace
            {
                get
                {
                    return this.m_Namespace;
                }
                set
                {
                    this.m_Namespace = value;
                }
            }
        }

        /// <summary>
        /// Byte values that mean the same on every code page; the token manager refuses to register
        /// any of them as a local token.
        /// </summary>
        private enum GlobalToken
        {
            SWITCH_PAGE = 0,
            END = 1,
            ENTITY = 2,
            STR_I = 3,
            LITERAL = 4,
            EXT_I_0 = 0x40,
            EXT_I_1 = 0x41,
            EXT_I_2 = 0x42,
            PI = 0x43,
            LITERAL_C = 0x44,
            EXT_T_0 = 0x80,
            EXT_T_1 = 0x81,
            EXT_T_2 = 130,
            STR_T = 0x83,
            LITERAL_A = 0x84,
            EXT_0 = 0xc0,
            EXT_1 = 0xc1,
            EXT_2 = 0xc2,
            OPAQUE = 0xc3,
            LITERAL_AC = 0xc4
        }

        /// <summary>
        /// Load casts whatever number the header holds to this type, so values beyond these two can
        /// be stored and written back.
        /// </summary>
        public enum KnownPublicIdentifiers
        {
            DefinedByString = 0,
            UnknownOrMissing = 1
        }

        /// <summary>
        /// Tag reads elements and content. Attribute is inside the attribute list of an element
        /// without content, closed by END with "/&gt;"; AttributeContent is the same for an element
        /// with content, closed with "&gt;".
        /// </summary>
        private enum ParserState
        {
            Tag,
            Attribute,
            AttributeContent
        }

        /// <summary>
        /// Chooses whether GetBytes builds a string table.
        /// </summary>
        public enum StringTable
        {
            None,
            Automatic
        }

        /// <summary>
        /// All is meaningful only to ClearTokens; GetTokenStorage throws for it.
        /// </summary>
        public enum TokenKind
        {
            Tag,
            Attribute,
            AttributeValue,
            All,
            // The names the SSCP client's hardware-configuration table (319 SerializationHelpers) and the
            // IDE modules register tokens under: a tag token, an attribute (field) name, all kinds
            TKN = Tag,
            Element = Tag,
            FIELD = Attribute,
            ALL = All
        }

        /// <summary>
        /// Holds the token tables for tags, attribute names and attribute values, each keyed by
        /// code page, plus the current tag and attribute pages shared by Load and GetBytes. Lookups
        /// in both directions start from the current page, so callers update CodePage and
        /// CodePageAttr as switches are read or written.
        /// </summary>
        public class WBXmlTokenManager
        {
            private int m_CurrentCodePage;
            private int m_CurrentCodePageAttr;
            private bool m_IgnoreUndefinedToken;
            private bool m_MergedCodePages;
            private System.Collections.Generic.Dictionary<byte, string> m_GlobalTokens;
            private System.Collections.Generic.Dictionary<int, WBXmlCodePage> m_LocalTokens;
            private System.Collections.Generic.Dictionary<int, WBXmlCodePage> m_LocalAttributes;
            private System.Collections.Generic.Dictionary<int, WBXmlCodePage> m_LocalAttributeValues;
            private WbXmlNotFoundTokenIdDelegate m_NotFoundTokenId;
            private WbXmlNotFoundNodeNameDelegate m_NotFoundNodeName;
            /// <summary>
            /// Guards table changes in AssignNamespace, AddNewToken and single-kind ClearTokens;
            /// lookups do not take it.
            /// </summary>
            private object m_Lock = new object();

            public WBXmlTokenManager(bool mergedCodePages)
            {
                this.InitGlobalTokens();
                this.m_MergedCodePages = mergedCodePages;
                this.m_LocalTokens = new System.Collections.Generic.Dictionary<int, WBXmlCodePage>();
                this.m_LocalAttributes = new System.Collections.Generic.Dictionary<int, WBXmlCodePage>();
                this.m_LocalAttributeValues = new System.Collections.Generic.Dictionary<int, WBXmlCodePage>();
            }

            /// <summary>
            /// Maps each GlobalToken value to its name, for IsGlobalToken and the redefinition
            /// check.
            /// </summary>
            private void InitGlobalTokens()
            {
                this.m_GlobalTokens = new System.Collections.Generic.Dictionary<byte, string>();
                string[] names = Enum.GetNames(typeof(GlobalToken));
                for (int i = 0; i < names.Length; i++)
                {
                    this.m_GlobalTokens.Add((byte)(GlobalToken)Enum.Parse(typeof(GlobalToken), names[i]), names[i]);
                }
            }

            /// <summary>
            /// The aliases in TokenKind share values with Tag, Attribute and All, so they land in
            /// the same cases here.
            /// </summary>
            private System.Collections.Generic.Dictionary<int, WBXmlCodePage> GetTokenStorage(TokenKind kind)
            {
                switch (kind)
                {
                    case TokenKind.Attribute:
                        return this.m_LocalAttributes;
                    case TokenKind.AttributeValue:
                        return this.m_LocalAttributeValues;
                    case TokenKind.Tag:
                        return this.m_LocalTokens;
                }
                throw new WBXmlException("Unsupported token kind");
            }

            /// <summary>
            /// Only tag pages carry namespaces here. An existing page keeps its tokens and takes
            /// the new prefix and URI, and the result is always true.
            /// </summary>
            public bool AssignNamespace(int codePage, string namespacePrefix, string _namespace)
            {
                System.Collections.Generic.Dictionary<int, WBXmlCodePage> tokenStorage = this.GetTokenStorage(TokenKind.Tag);
                lock (this.m_Lock)
                {
                    if (!tokenStorage.ContainsKey(codePage))
                    {
                        tokenStorage.Add(codePage, new WBXmlCodePage(namespacePrefix, _namespace));
                    }
                    else
                    {
                        tokenStorage[codePage].NamespacePrefix = namespacePrefix;
                        tokenStorage[codePage].Namespace = _namespace;
                    }
                }
                return true;
            }

            /// <summary>
            /// Registers tokenId on a page of the given kind, creating the page with no namespace.
            /// Adding the same name again is accepted. A different name for a taken id, or any id
            /// equal to a global token value, throws WBXmlRedefinitionException.
            /// </summary>
            public bool AddNewToken(TokenKind kind, int codePage, byte tokenId, string value)
            {
                if (this.m_GlobalTokens.ContainsKey(tokenId))
                {
                    throw new WBXmlRedefinitionException();
                }
                System.Collections.Generic.Dictionary<int, WBXmlCodePage> tokenStorage = this.GetTokenStorage(kind);
                lock (this.m_Lock)
                {
                    if (!tokenStorage.ContainsKey(codePage))
                    {
                        tokenStorage.Add(codePage, new WBXmlCodePage("", ""));
                    }
                    if (tokenStorage[codePage].ContainsKey(tokenId))
                    {
                        if (tokenStorage[codePage][tokenId] != value)
                        {
                            throw new WBXmlRedefinitionException();
                        }
                        return true;
                    }
                    tokenStorage[codePage].Add(tokenId, value);
                }
                return true;
            }

            /// <summary>
            /// For one kind, the whole page is removed, so ExistsCodePage no longer finds it; All
            /// empties every table, namespaces included.
            /// </summary>
            public void ClearTokens(TokenKind kind, int codePage)
            {
                if (kind != TokenKind.All)
                {
                    lock (this.m_Lock)
                    {
                        var tokenStorage = this.GetTokenStorage(kind);
                        if (tokenStorage.ContainsKey(codePage))
                        {
                            tokenStorage[codePage].Clear();
                            tokenStorage.Remove(codePage);
                        }
                        return;
                    }
                }
                this.m_LocalTokens.Clear();
                this.m_LocalAttributes.Clear();
                this.m_LocalAttributeValues.Clear();
            }

            /// <summary>
            /// Finds the page and id for a name, splitting off an optional "prefix:" and matching
            /// it against each page's prefix. The current page is searched first, so a hit there
            /// needs no switch; otherwise pages are scanned in dictionary order and the first hit
            /// wins. A leading colon is not taken as a prefix, since the split needs index &gt; 0.
            /// </summary>
            private bool LookupToken(TokenKind kind, string value, out int newCodePage, out byte tokenId)
            {
                System.Collections.Generic.Dictionary<int, WBXmlCodePage> tokenStorage = this.GetTokenStorage(kind);
                string namespacePrefix = "";
                string key = value;
                int index = value.IndexOf(":");
                if (index > 0)
                {
                    namespacePrefix = value.Substring(0, index);
                    key = value.Substring(index + 1, (value.Length - index) - 1);
                }
                tokenId = 0;
                // newCodePage starts as the current page, so a miss still reports that page.
                newCodePage = (kind == TokenKind.Tag) ? this.CodePage : this.CodePageAttr;
                if (tokenStorage.ContainsKey(newCodePage) && (tokenStorage[newCodePage].NamespacePrefix == namespacePrefix))
                {
                    foreach (byte candidateId in tokenStorage[newCodePage].Keys)
                    {
                        if (tokenStorage[newCodePage][candidateId] == key)
                        {
                            tokenId = candidateId;
                            return true;
                        }
                    }
                }
                foreach (int codePage in tokenStorage.Keys)
                {
                    if (tokenStorage[codePage].NamespacePrefix == namespacePrefix)
                    {
                        foreach (byte candidateId in tokenStorage[codePage].Keys)
                        {
                            if (tokenStorage[codePage][candidateId] == key)
                            {
                                newCodePage = codePage;
                                tokenId = candidateId;
                                return true;
                            }
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Names tokenId on the current page and prefixes the page's namespace prefix when it
            /// has one. On a miss it builds a placeholder such as "cp2node5" for tag 5 on page 2;
            /// attribute values get none. It then returns IgnoreUndefinedToken, unless
            /// NotFoundTokenId supplies the name, in which case it returns true.
            /// </summary>
            public bool ConvertTokenIdToName(TokenKind kind, byte tokenId, out string name)
            {
                System.Collections.Generic.Dictionary<int, WBXmlCodePage> tokenStorage = this.GetTokenStorage(kind);
                int codePage = (kind == TokenKind.Tag) ? this.CodePage : this.CodePageAttr;
                name = "";
                if (tokenStorage.ContainsKey(codePage) && tokenStorage[codePage].ContainsKey(tokenId))
                {
                    if (tokenStorage[codePage].NamespacePrefix != "")
                    {
                        name = tokenStorage[codePage].NamespacePrefix + ":" + tokenStorage[codePage][tokenId];
                    }
                    else
                    {
                        name = tokenStorage[codePage][tokenId];
                    }
                    return true;
                }
                switch (kind)
                {
                    case TokenKind.Tag:
                        name = string.Format("cp{0}node{1}", codePage, tokenId);
                        break;

                    case TokenKind.Attribute:
                        name = string.Format("cp{0}attr{1}", codePage, tokenId);
                        break;
                }

                if (this.m_NotFoundTokenId == null)
                {
                    return this.m_IgnoreUndefinedToken;
                }

                name = this.m_NotFoundTokenId(null, kind, codePage, tokenId, name);
                return true;
            }

            /// <summary>
            /// When the lookup fails and NotFoundNodeName is set, the callback's page and id are
            /// taken and the call reports success.
            /// </summary>
            public bool ConvertNameToTokenId(TokenKind kind, string name, out int newCodePage, out byte tokenId)
            {
                bool found = this.LookupToken(kind, name, out newCodePage, out tokenId);
                if (!found && (this.m_NotFoundNodeName != null))
                {
                    this.m_NotFoundNodeName(null, kind, name, out newCodePage, out tokenId);
                    return true;
                }
                return found;
            }

            public bool IsGlobalToken(byte tokenId)
            {
                return this.m_GlobalTokens.ContainsKey(tokenId);
            }

            /// <summary>
            /// IgnoreUndefinedToken makes every page count as existing.
            /// </summary>
            public bool ExistsCodePage(TokenKind kind, int codePage)
            {
                return this.m_IgnoreUndefinedToken || this.GetTokenStorage(kind).ContainsKey(codePage);
            }

            /// <summary>
            /// Called at the start of Load and GetBytes so each run begins on page 0.
            /// </summary>
            public void ResetCodePages()
            {
                this.m_CurrentCodePage = 0;
                this.m_CurrentCodePageAttr = 0;
            }

            /// <summary>
            /// Builds xmlns attributes for every tag page with a namespace: a default xmlns when
            /// the prefix is empty, xmlns:prefix otherwise. Pages without a namespace add nothing.
            /// </summary>
            public string GetNamespaceDefinition()
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                foreach (System.Collections.Generic.KeyValuePair<int, WBXmlCodePage> pair in this.m_LocalTokens)
                {
                    if (pair.Value.Namespace != "")
                    {
                        if (pair.Value.NamespacePrefix == "")
                        {
                            builder.Append(string.Format(" xmlns=\"{0}\"", pair.Value.Namespace));
                        }
                        else
                        {
                            builder.Append(string.Format(" xmlns:{1}=\"{0}\"", pair.Value.Namespace, pair.Value.NamespacePrefix));
                        }
                    }
                }
                return builder.ToString();
            }

            public int CodePage
            {
                get
                {
                    return this.m_CurrentCodePage;
                }
                set
                {
                    this.m_CurrentCodePage = value;
                }
            }

            /// <summary>
            /// With merged pages, reads return the tag page and writes move both counters, so tags
            /// and attributes share one page.
            /// </summary>
            public int CodePageAttr
            {
                get
                {
                    if (this.m_MergedCodePages)
                    {
                        return this.m_CurrentCodePage;
                    }
                    return this.m_CurrentCodePageAttr;
                }
                set
                {
                    if (this.m_MergedCodePages)
                    {
                        this.m_CurrentCodePage = value;
                    }
                    this.m_CurrentCodePageAttr = value;
                }
            }

            public bool IgnoreUndefinedToken
            {
                get
                {
                    return this.m_IgnoreUndefinedToken;
                }
                set
                {
                    this.m_IgnoreUndefinedToken = value;
                }
            }

            public bool MergedCodePages
            {
                get
                {
                    return this.m_MergedCodePages;
                }
                set
                {
                    this.m_MergedCodePages = value;
                }
            }

            public WbXmlNotFoundNodeNameDelegate NotFoundNodeName
            {
                get
                {
                    return this.m_NotFoundNodeName;
                }
                set
                {
                    this.m_NotFoundNodeName = value;
                }
            }

            public WbXmlNotFoundTokenIdDelegate NotFoundTokenId
            {
                get
                {
                    return this.m_NotFoundTokenId;
                }
                set
                {
                    this.m_NotFoundTokenId = value;
                }
            }
        }

        /// <summary>
        /// Split of one value for WriteString. Tokens are table offsets written before the inline
        /// RemainingPart, and ReverseTokens are those written after it. The constructor copies
        /// tokens because the list passed in keeps changing during the trie walk.
        /// </summary>
        private class StringDictItem
        {
            private System.Collections.Generic.List<int> m_Tokens = new System.Collections.Generic.List<int>();
            private System.Collections.Generic.List<int> m_ReverseTokens = new System.Collections.Generic.List<int>();
            private string m_RemainingPart;

            public StringDictItem(System.Collections.Generic.List<int> tokens, string remainingPart)
            {
                this.m_Tokens.AddRange(tokens);
                this.m_RemainingPart = remainingPart;
            }

            /// <summary>
            /// Shows the two token counts and the leftover, such as "1/0 - alpha".
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}/{1} - {2}", this.m_Tokens.Count, this.m_ReverseTokens.Count, this.m_RemainingPart);
            }

            public System.Collections.Generic.List<int> Tokens
            {
                get
                {
                    return this.m_Tokens;
                }
            }

            public System.Collections.Generic.List<int> ReverseTokens
            {
                get
                {
                    return this.m_ReverseTokens;
                }
            }

            public string RemainingPart
            {
                get
                {
                    return this.m_RemainingPart;
                }
                set
                {
                    this.m_RemainingPart = value;
                }
            }
        }
    }
}
