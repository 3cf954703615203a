/*
 * Holds the address settings for one item of the RcFiles driver: a Location plus options for
 * running a process, making a web request, searching files and parsing or formatting values, with
 * defaults set in the constructor. The framework's ReadFrom and WriteTo hand the legacy XML
 * helpers the methods SaveCommunicationParametersToXML and LoadCommunicationParametersFromXML.
 * These write and read one element per field, with HTTP headers nested as
 * HttpHeaders/HttpHeader/Key/Value. Loading stops at the closing CommParams element and skips
 * empty elements. A value that fails to parse leaves its field unchanged, except ProcessTimeout,
 * which falls back to 30000. CloneCommunicationParameters copies the fields, GetMaskingDict turns
 * MaskingStrings into a lookup, and the read and write addresses are both the Location.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Xml;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RcFiles
{
    /// <summary>
    /// Plain settings object: the properties only get and set their fields, and all logic sits in
    /// cloning, masking parsing and the XML round trip, which must list the same set of fields.
    /// </summary>
    public class RcFilesHwAddress : ICommunicationParameters
    {
        public string DefaultName => "rcFilesHwAddress";
        /// <summary>
        /// Loading passes LoadCommunicationParametersFromXML to the legacy helper, so a new field
        /// must also be handled there and in SaveCommunicationParametersToXML to survive
        /// persistence.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// Taken from the runtime type, so a subclass would report its own GUID rather than this
        /// class's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// Header table of n rows by 2 columns: column 0 holds the key and column 1 the value.
        /// WriteHttpHeaders and ReadHttpHeaders both rely on this shape. The constructor leaves it
        /// null, meaning no headers.
        /// </summary>
        private string[,] m_HttpHeaders;
        public string[,] HttpHeaders
        {
            get { return m_HttpHeaders; }
            set { m_HttpHeaders = value; }
        }

        private MatchOrder m_MatchOrder;
        public MatchOrder MatchOrder
        {
            get { return m_MatchOrder; }
            set { m_MatchOrder = value; }
        }

        private int m_MatchPosition;
        public int MatchPosition
        {
            get { return m_MatchPosition; }
            set { m_MatchPosition = value; }
        }

        private bool m_IncludeSubdirectories;
        public bool IncludeSubdirectories
        {
            get { return m_IncludeSubdirectories; }
            set { m_IncludeSubdirectories = value; }
        }

        private bool m_SearchFileInDirectory;
        public bool SearchFileInDirectory
        {
            get { return m_SearchFileInDirectory; }
            set { m_SearchFileInDirectory = value; }
        }

        private FileSelectionPriority m_FileSelectionPriority;
        public FileSelectionPriority FileSelectionPriority
        {
            get { return m_FileSelectionPriority; }
            set { m_FileSelectionPriority = value; }
        }

        private string m_FileNameMask;
        public string FileNameMask
        {
            get { return m_FileNameMask; }
            set { m_FileNameMask = value; }
        }

        private string m_DirectoryPath;
        public string DirectoryPath
        {
            get { return m_DirectoryPath; }
            set { m_DirectoryPath = value; }
        }

        private bool m_UseSOAPAction;
        public bool UseSOAPAction
        {
            get { return m_UseSOAPAction; }
            set { m_UseSOAPAction = value; }
        }

        private string m_RequestData;
        public string RequestData
        {
            get { return m_RequestData; }
            set { m_RequestData = value; }
        }

        private string m_SOAPAction;
        public string SOAPAction
        {
            get { return m_SOAPAction; }
            set { m_SOAPAction = value; }
        }

        private string m_Location;
        public string Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        private string m_Args;
        public string Args
        {
            get { return m_Args; }
            set { m_Args = value; }
        }

        private string m_WorkingDirectory;
        public string WorkingDirectory
        {
            get { return m_WorkingDirectory; }
            set { m_WorkingDirectory = value; }
        }

        /// <summary>
        /// Milliseconds by its default of 30000. The loader also falls back to 30000 when the
        /// stored text is not an integer.
        /// </summary>
        private int m_ProcessTimeout;
        public int ProcessTimeout
        {
            get { return m_ProcessTimeout; }
            set { m_ProcessTimeout = value; }
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until it is assigned or loaded.
        /// </summary>
        private string m_ProcessEncoding;
        public string ProcessEncoding
        {
            get { return m_ProcessEncoding; }
            set { m_ProcessEncoding = value; }
        }

        private int m_SourceType;
        public int SourceType
        {
            get { return m_SourceType; }
            set { m_SourceType = value; }
        }

        private bool m_WriteVariable;
        public bool WriteVariable
        {
            get { return m_WriteVariable; }
            set { m_WriteVariable = value; }
        }

        /// <summary>
        /// The default "(.*)" captures in group 1 everything up to the first line break, because
        /// "." does not match a newline.
        /// </summary>
        private string m_ReadingRegEx;
        public string ReadingRegEx
        {
            get { return m_ReadingRegEx; }
            set { m_ReadingRegEx = value; }
        }

        private bool m_RegExRightToLeft;
        public bool RegExRightToLeft
        {
            get { return m_RegExRightToLeft; }
            set { m_RegExRightToLeft = value; }
        }

        private bool m_UseLastLine;
        public bool UseLastLine
        {
            get { return m_UseLastLine; }
            set { m_UseLastLine = value; }
        }

        /// <summary>
        /// A composite format string. The default "{0}" formats a single argument as its plain
        /// string form.
        /// </summary>
        private string m_WritingCSFormatingString;
        public string WritingCSFormatingString
        {
            get { return m_WritingCSFormatingString; }
            set { m_WritingCSFormatingString = value; }
        }

        /// <summary>
        /// Semicolon-separated value=name pairs, parsed by GetMaskingDict. The default maps "1" to
        /// "OK" and "-1" to "ERR".
        /// </summary>
        private string m_MaskingStrings;
        public string MaskingStrings
        {
            get { return m_MaskingStrings; }
            set { m_MaskingStrings = value; }
        }

        private int m_MaxWebRequestLength;
        public int MaxWebRequestLength
        {
            get { return m_MaxWebRequestLength; }
            set { m_MaxWebRequestLength = value; }
        }

        /// <summary>
        /// Sets a default for every field except m_HttpHeaders and m_ProcessEncoding, which stay
        /// null. The XML loader only overwrites fields whose elements it finds, so elements missing
        /// from the stored XML keep these values.
        /// </summary>
        public RcFilesHwAddress()
        {
            m_Location = "";
            m_Args = "";
            m_WorkingDirectory = ".";
            m_ProcessTimeout = 30000;
            m_SourceType = 0;
            m_WriteVariable = false;
            m_ReadingRegEx = "(.*)";
            m_RegExRightToLeft = false;
            m_WritingCSFormatingString = "{0}";
            m_MaskingStrings = "1=OK;-1=ERR;";
            m_MaxWebRequestLength = 1024;
            m_SOAPAction = "";
            m_RequestData = "";
            m_UseSOAPAction = false;
            m_UseLastLine = false;

            m_FileNameMask = "*.*";
            m_FileSelectionPriority = FileSelectionPriority.LastByDate;
            m_DirectoryPath = "";
            m_SearchFileInDirectory = false;
            m_IncludeSubdirectories = false;
            m_MatchOrder = MatchOrder.First;
            m_MatchPosition = 1;
        }

        /// <summary>
        /// Returns the Location, through ReadAddressString.
        /// </summary>
        public override string ToString()
        {
            return ReadAddressString;
        }

        /// <summary>
        /// Splits MaskingStrings into a dictionary keyed by the value text. Each match takes a
        /// value with no '=' or whitespace, then '=', then a name with no ';' or whitespace, then
        /// ';' or the end of the string, with spaces allowed around each part. Text that fits no
        /// pair is skipped by the regex scan. For "1=OK;-1=ERR;" the result is
        /// {"1":"OK","-1":"ERR"}. The text left after the last ';' has no '=', so it adds nothing.
        /// </summary>
        public Dictionary<string, string> GetMaskingDict()
        {
            Dictionary<string, string> return_dict =
                new Dictionary<string, string>();

            // Neither named group is optional, so every successful match has exactly one capture
            // in each, and Captures[0] is always present.
            Regex masking_reg_expr =
                new Regex(@"(?<value>[^=\s]*)\s*=\s*(?<name>[^;\s]*)\s*(?:;\s*|$)");

            MatchCollection masking_matches = masking_reg_expr.Matches(m_MaskingStrings);

            foreach (Match masking_match in masking_matches)
            {
                // Dictionary.Add throws on a key that is already present; the empty catch drops
                // the later pair. For "1=OK;1=BAD" only "1" → "OK" remains.
                try
                {
                    return_dict.Add(masking_match.Groups["value"].Captures[0].Value,
                        masking_match.Groups["name"].Captures[0].Value);
                }
                catch
                {
                }
            }

            return return_dict;
        }

        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get { return RcFilesDriver.DriverGUID; }
        }

        /// <summary>
        /// String.Format turns a null Location into an empty string, so this address, and ToString,
        /// give "" rather than null.
        /// </summary>
        public string ReadAddressString
        {
            get
            {
                return String.Format("{0}", m_Location);
            }
        }

        /// <summary>
        /// Copies every field into a new instance. Strings and value types can be shared safely.
        /// The header array is copied through Array.Clone, a shallow copy, so replacing a row entry
        /// in the clone leaves the original table unchanged.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            RcFilesHwAddress clone = new RcFilesHwAddress();

            clone.m_Location = this.m_Location;
            clone.m_Args = this.m_Args;
            clone.m_MaskingStrings = this.m_MaskingStrings;
            clone.m_MaxWebRequestLength = this.m_MaxWebRequestLength;
            clone.m_ProcessEncoding = this.m_ProcessEncoding;
            clone.m_ProcessTimeout = this.m_ProcessTimeout;
            clone.m_ReadingRegEx = this.m_ReadingRegEx;
            clone.m_RegExRightToLeft = this.m_RegExRightToLeft;
            clone.m_RequestData = this.m_RequestData;
            clone.m_SourceType = this.m_SourceType;
            clone.m_WriteVariable = this.m_WriteVariable;
            clone.m_SOAPAction = this.m_SOAPAction;
            clone.m_UseLastLine = this.m_UseLastLine;
            clone.m_UseSOAPAction = this.m_UseSOAPAction;
            clone.m_WorkingDirectory = this.m_WorkingDirectory;
            clone.m_WritingCSFormatingString = this.m_WritingCSFormatingString;
            clone.m_DirectoryPath = this.m_DirectoryPath;
            clone.m_FileNameMask = this.m_FileNameMask;
            clone.m_FileSelectionPriority = this.m_FileSelectionPriority;
            clone.m_SearchFileInDirectory = this.m_SearchFileInDirectory;
            clone.m_IncludeSubdirectories = this.m_IncludeSubdirectories;
            clone.m_MatchOrder = this.m_MatchOrder;
            clone.m_MatchPosition = this.m_MatchPosition;
            clone.m_HttpHeaders = this.m_HttpHeaders != null ? (string[,])this.m_HttpHeaders.Clone() : null;

            return clone;
        }

        /// <summary>
        /// Read and write addresses are the same text, because WriteAddressString delegates to
        /// ReadAddressString.
        /// </summary>
        public void GetAddressStrings(out string read_address,
            out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        public string WriteAddressString
        {
            get
            {
                return ReadAddressString;
            }
        }

        /// <summary>
        /// Writes one element per field in a fixed order, with the headers last. Numbers and
        /// booleans go through XmlConvert and enums are written by name, which matches how
        /// LoadCommunicationParametersFromXML parses them back.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Location", m_Location);
            text_writer.WriteElementString("Args", m_Args);
            // The element is written as "WorkingDirctory". The loader accepts this name as well as
            // "WorkingDirectory", so the written form can be read back.
            text_writer.WriteElementString("WorkingDirctory", m_WorkingDirectory);
            text_writer.WriteElementString("ProcessTimeout", XmlConvert.ToString(m_ProcessTimeout));
            text_writer.WriteElementString("ProcessEncoding", m_ProcessEncoding);
            text_writer.WriteElementString("SourceType", XmlConvert.ToString(m_SourceType));
            text_writer.WriteElementString("WriteVariable", XmlConvert.ToString(m_WriteVariable));
            text_writer.WriteElementString("ReadingRegEx", m_ReadingRegEx);
            text_writer.WriteElementString("RegExRightToLeft", XmlConvert.ToString(m_RegExRightToLeft));
            text_writer.WriteElementString("WritingCSFormatingString", m_WritingCSFormatingString);
            text_writer.WriteElementString("MaskingStrings", m_MaskingStrings);
            text_writer.WriteElementString("MaxWebRequestLength", XmlConvert.ToString(m_MaxWebRequestLength));
            text_writer.WriteElementString("SOAPAction", m_SOAPAction);
            text_writer.WriteElementString("RequestData", m_RequestData);
            text_writer.WriteElementString("UseSOAPAction", XmlConvert.ToString(m_UseSOAPAction));
            text_writer.WriteElementString("UseLastLine", XmlConvert.ToString(m_UseLastLine));

            text_writer.WriteElementString("DirectoryPath", m_DirectoryPath);
            text_writer.WriteElementString("FileNameMask", m_FileNameMask);
            // Enum.GetName stores the member name, which Enum.Parse in the loader turns back into
            // the value.
            text_writer.WriteElementString("FileSelectionPriority", Enum.GetName(typeof(FileSelectionPriority), m_FileSelectionPriority));
            text_writer.WriteElementString("SearchFileInDirectory", XmlConvert.ToString(m_SearchFileInDirectory));
            text_writer.WriteElementString("IncludeSubdirectories", XmlConvert.ToString(m_IncludeSubdirectories));
            text_writer.WriteElementString("MatchOrder", Enum.GetName(typeof(MatchOrder), m_MatchOrder));
            text_writer.WriteElementString("MatchPosition", XmlConvert.ToString(m_MatchPosition));
            // Writes nothing when there are no headers, so an absent HttpHeaders element on load
            // leaves m_HttpHeaders unchanged.
            WriteHttpHeaders(text_writer);
        }

        /// <summary>
        /// Walks the reader while Auxiliary.ReadAndMoveToContent returns true. Each non-empty
        /// element is dispatched by its local name, and unknown names are ignored, so element order
        /// does not matter. Fields whose elements are missing or empty keep their current values:
        /// an empty &lt;Args/&gt; does not clear Args. Boolean, integer and enum texts that fail to
        /// parse are swallowed, so one bad element does not stop the rest from loading.
        /// </summary>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element &&
                     !comm_params_reader.IsEmptyElement)
                {
                    // Each case reads the element text with ReadString. The catch blocks leave the
                    // field as it was, so the constructor default survives malformed text.
                    switch (comm_params_reader.LocalName)
                    {
                        case "Location":
                            {
                                m_Location = comm_params_reader.ReadString();
                                break;
                            }
                        case "Args":
                            {
                                m_Args = comm_params_reader.ReadString();
                                break;
                            }
                        // Both spellings reach the same field, so XML written by
                        // SaveCommunicationParametersToXML, which uses "WorkingDirctory", loads as
                        // well.
                        case "WorkingDirectory":
                        case "WorkingDirctory":
                            {
                                m_WorkingDirectory = comm_params_reader.ReadString();
                                break;
                            }
                        case "ProcessTimeout":
                            {
                                try
                                {
                                    m_ProcessTimeout = XmlConvert.ToInt32(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                    m_ProcessTimeout = 30000;
                                }
                                break;
                            }
                        case "ProcessEncoding":
                            {
                                m_ProcessEncoding = comm_params_reader.ReadString();
                                break;
                            }
                        case "SourceType":
                            {
                                try
                                {
                                    m_SourceType = XmlConvert.ToInt32(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "WriteVariable":
                            {
                                try
                                {
                                    m_WriteVariable = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "ReadingRegEx":
                            {
                                m_ReadingRegEx = comm_params_reader.ReadString();
                                break;
                            }
                        case "RegExRightToLeft":
                            {
                                try
                                {
                                    m_RegExRightToLeft = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "WritingCSFormatingString":
                            {
                                m_WritingCSFormatingString = comm_params_reader.ReadString();
                                break;
                            }
                        case "MaskingStrings":
                            {
                                m_MaskingStrings = comm_params_reader.ReadString();
                                break;
                            }
                        case "MaxWebRequestLength":
                            {
                                try
                                {
                                    m_MaxWebRequestLength = XmlConvert.ToInt32(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "SOAPAction":
                            {
                                m_SOAPAction = comm_params_reader.ReadString();
                                break;
                            }
                        case "RequestData":
                            {
                                m_RequestData = comm_params_reader.ReadString();
                                break;
                            }
                        case "UseSOAPAction":
                            {
                                try
                                {
                                    m_UseSOAPAction = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "UseLastLine":
                            {
                                try
                                {
                                    m_UseLastLine = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "DirectoryPath":
                            {
                                m_DirectoryPath = comm_params_reader.ReadString();
                                break;
                            }
                        case "FileNameMask":
                            {
                                m_FileNameMask = comm_params_reader.ReadString();
                                break;
                            }
                        case "FileSelectionPriority":
                            {
                                try
                                {
                                    // Enum.Parse is case-sensitive here and matches the names
                                    // written on save. A numeric text is also accepted as the
                                    // underlying value.
                                    m_FileSelectionPriority = (FileSelectionPriority)Enum.Parse(typeof(FileSelectionPriority), comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "SearchFileInDirectory":
                            {
                                try
                                {
                                    m_SearchFileInDirectory = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "IncludeSubdirectories":
                            {
                                try
                                {
                                    m_IncludeSubdirectories = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "MatchOrder":
                            {
                                try
                                {
                                    m_MatchOrder = (MatchOrder)Enum.Parse(typeof(MatchOrder), comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "MatchPosition":
                            {
                                try
                                {
                                    m_MatchPosition = XmlConvert.ToInt32(comm_params_reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            }
                        // ReadHttpHeaders consumes everything up to the closing HttpHeaders
                        // element. If it throws, the previous header table is kept.
                        case "HttpHeaders":
                            {
                                try
                                {
                                    m_HttpHeaders = ReadHttpHeaders(comm_params_reader);
                                }
                                catch
                                {
                                }
                                break;
                            }
                    }
                }

                // Checked after the switch, so the loop ends at </CommParams> and leaves any
                // content after it for the caller.
                if (comm_params_reader.LocalName == "CommParams" &&
                    comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }

            } //while


        }

        /// <summary>
        /// Emits &lt;HttpHeaders&gt; with one
        /// &lt;HttpHeader&gt;&lt;Key/&gt;&lt;Value/&gt;&lt;/HttpHeader&gt; per row, reading columns
        /// 0 and 1 of each row. Length counts every cell, so both a null table and a table with
        /// zero rows write nothing. For example, two rows give two HttpHeader children.
        /// </summary>
        public void WriteHttpHeaders(XmlWriter text_writer)
        {
            if (m_HttpHeaders != null && m_HttpHeaders.Length > 0)
            {
                text_writer.WriteStartElement("HttpHeaders");

                for (int i = 0; i < m_HttpHeaders.GetLength(0); ++i)
                {
                    text_writer.WriteStartElement("HttpHeader");
                    text_writer.WriteElementString("Key", m_HttpHeaders[i, 0]);
                    text_writer.WriteElementString("Value", m_HttpHeaders[i, 1]);
                    text_writer.WriteEndElement();
                }
                    
                text_writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Collects Key/Value pairs from each non-empty HttpHeader element until
        /// &lt;/HttpHeaders&gt;, then packs them into an n×2 array. A header is kept only when both
        /// Key and Value were read, so the row count can be lower than the number of HttpHeader
        /// elements. With no usable headers the result is a 0×2 array, not null.
        /// </summary>
        public string[,] ReadHttpHeaders(XmlReader comm_params_reader)
        {
            List<KeyValuePair<string, string>> http_headers = new List<KeyValuePair<string, string>>();
            
            string key;
            string value;

            string[,] ret;
            int counter;

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element &&
                    !comm_params_reader.IsEmptyElement &&
                    comm_params_reader.LocalName == "HttpHeader")
                {
                    // Reset for each header, so a Key or Value from the previous header cannot
                    // fill a gap in this one.
                    key = null;
                    value = null;

                    while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
                    {
                        switch (comm_params_reader.LocalName)
                        {
                            case "Key":
                                {
                                    key = comm_params_reader.ReadString();
                                    break;
                                }
                            case "Value":
                                {
                                    value = comm_params_reader.ReadString();
                                    break;
                                }
                        }
                       
                        // Ends the inner scan at the header's end tag, so the next HttpHeader
                        // starts with a fresh key and value.
                        if (comm_params_reader.LocalName == "HttpHeader" &&
                            comm_params_reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }
                    }

                    if(key != null && value != null)
                    {
                        http_headers.Add(new KeyValuePair<string,string>(key, value));
                    }
                }


                // Stops at the closing HttpHeaders tag, which returns control to the loader
                // positioned inside CommParams.
                if (comm_params_reader.LocalName == "HttpHeaders" &&
                    comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }

            ret = new string[http_headers.Count, 2];
            for (counter = 0; counter < http_headers.Count; ++counter)
            {
                ret[counter, 0] = http_headers[counter].Key;
                // Only leading spaces are removed from values, not tabs or trailing spaces, and
                // keys are kept as read. A Value of "  text/xml" becomes "text/xml".
                ret[counter, 1] = http_headers[counter].Value.TrimStart(new char[] { ' ' });
            }

            return ret;
        }

        /// <summary>
        /// Returns a new description built with its default constructor on each call; no field of
        /// this object affects it.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion
    }
}
