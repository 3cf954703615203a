/*
 * Static helpers shared by the runtime. They turn comma-separated enum member names into an OR-ed
 * integer, and read XML attributes so that a missing attribute or a null reader yields an empty
 * string. They also step an XmlReader to its next content node, name basic value types with SCADA
 * type strings, append throttled trace lines to a file and build a serial port name. The class is
 * abstract with a protected constructor, so it cannot be instantiated directly.
 */
using System;
using System.Xml;
using System.IO;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared
{
	public abstract class Auxiliary {
		protected Auxiliary () {
			}

        /// <summary>
        /// This methods enables proper parsing of enumeration encoded in a string
        /// e.g. Driver.ValuesFrom = Input parsed to enumeration Driver.Values.Input
        /// </summary>
        public static int EnumParse(Type enum_type, string s) {
            if (enum_type.BaseType.IsEnum) return 0;

            int res = 0;
            // A failing lookup or cast jumps to the empty catch, which swallows the exception, so
            // the bits gathered before the failure are returned.
            try {
                // Each comma-separated part is trimmed and looked up as a public field of
                // enum_type. Found values are OR-ed and unknown names add nothing, so for an enum
                // with A = 1 and B = 4 the text "A, B, X" gives 5; null or empty text gives 0.
                if (s != null && s.Split(',').Length > 0) {
                    System.Reflection.FieldInfo fi = null;
                    foreach (string st in s.Split(',')) {
                        fi = enum_type.GetField(st.Trim(), System.Reflection.BindingFlags.Static
                                                        | System.Reflection.BindingFlags.Instance
                                                        | System.Reflection.BindingFlags.Public
                                                        );
                        if (fi != null)
                            res |= (int)fi.GetValue(null);
                    }
                }
            }
            catch { }
            return res;
        }

		/// <summary>
		/// A null attribute and a null value both come back as an empty string, so callers never
		/// get null.
		/// </summary>
		public static string StringFromXMLAttribute (XmlAttribute attribute) {
			if (attribute == null || attribute.Value == null)
				return string.Empty;
			return attribute.Value;
			}

		/// <summary>
		/// A null reader or an absent attribute (GetAttribute returns null) both give an empty
		/// string.
		/// </summary>
		public static string StringFromXMLAttribute (XmlReader reader, string attribute_name) {
			string attrib = "";
			if (reader != null) {
				attrib = reader.GetAttribute (attribute_name);
				if (attrib == null)
					attrib = string.Empty;
				}
			return attrib;
			}

        /// <summary>
        /// Same as above, but the attribute is matched by local name and namespace URI.
        /// </summary>
        public static string StringFromXMLAttribute(XmlReader reader, string attribute_name, string namespace_uri) {
			string attrib = "";
			if (reader != null) {
				attrib = reader.GetAttribute (attribute_name, namespace_uri);
				if (attrib == null)
					attrib = string.Empty;
				}
			return attrib;
			}

		/// <summary>
		/// Read advances one node, then MoveToContent skips whitespace, comments and processing
		/// instructions, so the caller lands on an element, text or end tag. False means the input
		/// is exhausted.
		/// </summary>
		public static bool ReadAndMoveToContent (XmlReader reader) {
			if (reader.Read()) {
				XmlNodeType nodeType = reader.MoveToContent (); // Skipping whitespace
				return true;
				}
			return false;
			}

		/// <summary>
		/// Returns the string description of the basic SCADA type
		/// </summary>
		public static string GetTypeString (Type underlying_type) {
			// Only exact types match, so a derived or nullable type falls to the last branch and
			// yields its full type name. AlarmState is matched by simple name in any namespace,
			// and null yields "null".
			if (underlying_type == typeof (double))
				return "Double64";
			else if (underlying_type == typeof (bool))
				return "Boolean";
			else if (underlying_type == typeof (long))
				return "Int64";
			else if (underlying_type == typeof (string))
				return "String";
			else if (underlying_type == typeof (DateTime))
				return "DateTime";
			else if (underlying_type == typeof (TPGValue))
				return "TPG";
			else if (underlying_type == typeof (ByteArrayValue))
				return "ByteArray";
			else if (underlying_type != null && underlying_type.Name == "AlarmState")
				return "AlarmState";
			else
				return (underlying_type != null ? underlying_type.ToString () : "null");
			}

		/// <summary>
		/// Write a text output to a file
		/// </summary>
		public static void WriteTracingOutput(string fileName, ref DateTime nextOccurrence,
			TimeSpan occurrenceTimeout, TimeSpan frequencyTimeout, string text) {
			// Writes at most once per occurrenceTimeout and moves nextOccurrence on through the
			// ref parameter. The line is tagged OK only if the call came within frequencyTimeout
			// after the due time. With 10 s and 5 s, a call 12 s after the last write is 2 s late
			// and logs OK, while one 20 s after is 10 s late and logs ERR.
			DateTime now =DateTime.UtcNow;
			if (nextOccurrence <= now)	{
				bool normalOperation = now <= (nextOccurrence + frequencyTimeout);
				nextOccurrence = now + occurrenceTimeout;
				// Append mode creates the file if absent; the using block closes it after each
				// line, so nothing stays open between calls.
				using (StreamWriter sw = new StreamWriter(new FileStream(fileName, FileMode.Append)))
					{
					sw.WriteLine(string.Format("{0}[UTC] - {1} - {2}", now, 
						normalOperation ? "OK " : "ERR",
						text));
					}
				}
			}

		/// <summary>
		/// With authentication the name gets a trailing colon: port 3 gives "COM3:" instead of
		/// "COM3".
		/// </summary>
		public static string CreatePlatformDependentSerialPortName (int portNumber, bool authentication) {
			string identifier;
			PlatformID platformID = Environment.OSVersion.Platform;
			if (authentication) {
				identifier = string.Format ("COM{0}:", portNumber);
				}
			else {
				identifier = string.Format ("COM{0}", portNumber);
				}
			return identifier;
			}
	}
}
