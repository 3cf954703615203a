/*
 * Converts a TPGSetup, made up of a value type, min/max limits used for doubles and a list of
 * labelled, coloured selector items, to and from a compact XML string. SaveTPGSetupItems builds
 * the text by concatenation under an X root with short tags, and LoadTPGSetupItems reads the same
 * tags case-insensitively. LoadTPGSetupItems hands each T element to ParseXML_Item. Unknown tags
 * and unrecognised values are skipped, so missing data keeps the TPGSetup defaults.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
    using System;
    using System.Collections;
    using System.Text;
    using System.Xml;

    public class TPGSetupToXMLStringConversions {
        public TPGSetupToXMLStringConversions() {
        }

        public class TPGSetup {
            /// <summary>
            /// Universal is the default; it is saved as UNIVERSAL, which no load case matches, so
            /// it comes back as the default.
            /// </summary>
            public enum TPGType {
                Int,
                Double,
                Bool,
                Universal, // default undecided type
            }

            /// <summary>
            /// Untyped list holding SelectorItem objects; SaveTPGSetupItems casts each entry to
            /// SelectorItem.
            /// </summary>
            public ArrayList SelectorItems = new ArrayList();
            /// <summary>
            /// Defaults are 1 for Max and 0 for Min. These and the two Applied flags are written
            /// only when Type is Double.
            /// </summary>
            public double Max = 1; // For TPGType = Double
            public double Min = 0;
            public bool MinApplied = false;
            public bool MaxApplied = false;

            public TPGType Type = TPGType.Universal;

            public TPGSetup() {
                Type = TPGType.Universal;
            }

            public TPGSetup(TPGType tpg_type) {
                Type = tpg_type;
            }

            /// <summary>
            /// One labelled choice. Value is null or a boxed bool, int or double after a load.
            /// </summary>
            public class SelectorItem {
                public object Value;
                public String Label;
                public int ColorARGB;

                /// <summary>
                /// The constructor chain gives the defaults: Value null, Label "unknown" and
                /// ColorARGB 0.
                /// </summary>
                public SelectorItem()
                    : this(null) {
                }

                public SelectorItem(object val)
                    : this(val, "unknown") {
                }

                public SelectorItem(object val, String label)
                    : this(val, label, 0) {
                }

                public SelectorItem(object val, String label, int item_color_argb) {
                    Value = val;
                    Label = label;
                    ColorARGB = item_color_argb;

                }

                public override bool Equals(object obj) {
                    if (obj is SelectorItem) {
                        SelectorItem vi = (SelectorItem)obj;
                        // Boxed values are compared by value, so two separately boxed equal
                        // numbers are equal here. GetHashCode follows the value as well.
                        return object.Equals(vi.Value, Value);
                    }
                    // obj is not a SelectorItem here, so reference equality makes any other
                    // object, and null, compare unequal.
                    return base.Equals(obj);
                }

                /// <summary>
                /// Null values hash to 0, which keeps the hash consistent with Equals on Value
                /// alone.
                /// </summary>
                public override int GetHashCode() {
                    return Value == null ? 0 : Value.GetHashCode();
                }
            }
        }

        /// <summary>
        /// A null string gives a default Universal setup, whereas malformed XML gives null.
        /// </summary>
        public static TPGSetup LoadTPGSetupItems(String xml_doc) {
            if (xml_doc == null) {
                //can't load
                return new TPGSetup();
            }

            TPGSetup tpg_setup = new TPGSetup(TPGSetup.TPGType.Universal);
            XmlDocument mydoc = new XmlDocument();
            // With no resolver, the parser does not fetch external resources that the text refers
            // to.
            mydoc.XmlResolver = null;
            try {
                mydoc.LoadXml(xml_doc);

                // The document's first child is taken as the root without checking its name; the
                // saved format starts directly with X, so that is the X element.
                XmlNode top_node = mydoc.ChildNodes[0];
                foreach (XmlNode item_node in top_node) {
                    // Tag names are upper-cased, so "tp" and "TP" both match, and unlisted tags
                    // are ignored.
                    switch (item_node.Name.ToUpper()) {
                        case "TP":
                            // Unrecognised text leaves the type as it was, so a saved UNIVERSAL
                            // stays Universal.
                            switch (item_node.InnerText.ToUpper()) {
                                case "BOOL":
                                    tpg_setup.Type = TPGSetup.TPGType.Bool;
                                    break;
                                case "INT":
                                    tpg_setup.Type = TPGSetup.TPGType.Int;
                                    break;
                                case "DOUBLE":
                                    tpg_setup.Type = TPGSetup.TPGType.Double;
                                    break;
                            }
                            break;
                        case "MINA":
                            // Only "true" or "false", in any case, change the flag, so other text
                            // such as "1" keeps the current value.
                            if (item_node.InnerText.ToUpper() == "FALSE") tpg_setup.MinApplied = false;
                            if (item_node.InnerText.ToUpper() == "TRUE") tpg_setup.MinApplied = true;

                            break;
                        case "MAXA":
                            if (item_node.InnerText.ToUpper() == "FALSE") tpg_setup.MaxApplied = false;
                            if (item_node.InnerText.ToUpper() == "TRUE") tpg_setup.MaxApplied = true;

                            break;
                        case "MIN":
                            // XmlConvert parses invariant XML number text; invalid text throws
                            // FormatException, which the XmlException catch does not handle, so it
                            // leaves this method instead of producing null.
                            tpg_setup.Min = XmlConvert.ToDouble(item_node.InnerText);
                            break;
                        case "MAX":
                            tpg_setup.Max = XmlConvert.ToDouble(item_node.InnerText);
                            break;
                        case "T":
                            TPGSetup.SelectorItem si = ParseXML_Item(item_node);
                            // ParseXML_Item returns null only on XmlException, and such items are
                            // not added.
                            if (si != null) tpg_setup.SelectorItems.Add(si);
                            break;
                    }
                }
            }
            catch (XmlException) {
                return null;
            }

            return tpg_setup;
        }

        /// <summary>
        /// Example: a Double setup with Min 0, Max 10, both flags false and one item "On" with
        /// value true and colour 0 gives
        /// "&lt;X&gt;&lt;TP&gt;DOUBLE&lt;/TP&gt;&lt;MINA&gt;false&lt;/MINA&gt;&lt;MAXA&gt;false&lt;/MAXA&gt;&lt;MIN&gt;0&lt;/MIN&gt;&lt;MAX&gt;10&lt;/MAX&gt;&lt;T&gt;&lt;N&gt;On&lt;/N&gt;&lt;V&gt;true&lt;/V&gt;&lt;C&gt;0&lt;/C&gt;&lt;/T&gt;&lt;/X&gt;".
        /// </summary>
        public static String SaveTPGSetupItems(TPGSetup tpg_setup) {
            StringBuilder sb = new StringBuilder();
            sb.Append("<X>");
            // The enum name is upper-cased to match the TP cases in LoadTPGSetupItems.
            sb.Append("<TP>" + tpg_setup.Type.ToString().ToUpper() + "</TP>");

            if (tpg_setup.Type == TPGSetup.TPGType.Double) {
                sb.Append("<MINA>" + XmlConvert.ToString(tpg_setup.MinApplied) + "</MINA>");
                sb.Append("<MAXA>" + XmlConvert.ToString(tpg_setup.MaxApplied) + "</MAXA>");
                sb.Append("<MIN>" + XmlConvert.ToString(tpg_setup.Min) + "</MIN>");
                sb.Append("<MAX>" + XmlConvert.ToString(tpg_setup.Max) + "</MAX>");
            }

            foreach (TPGSetup.SelectorItem si in tpg_setup.SelectorItems) {
                // No XML escaping is done, so the three markup characters become underscores to
                // keep the text well-formed; "A<B" is saved as "A_B" and reads back that way.
                string label = si.Label.Replace("<", "_");
                label = label.Replace(">", "_");
                label = label.Replace("&", "_");
                string val = "";
                // Only bool, double and int values are written. A null value, or any other type
                // such as long or string, gives an empty V, which ParseXML_Item reads back as
                // null.
                if (si.Value != null) {
                    if (si.Value.GetType() == typeof(bool)) val = XmlConvert.ToString((bool)si.Value);
                    if (si.Value.GetType() == typeof(double)) val = XmlConvert.ToString((double)si.Value);
                    if (si.Value.GetType() == typeof(int)) val = XmlConvert.ToString((int)si.Value);
                }

                sb.Append("<T>");
                sb.Append("<N>" + label + "</N>");
                sb.Append("<V>" + val + "</V>");
                sb.Append("<C>" + XmlConvert.ToString(si.ColorARGB) + "</C>");
                sb.Append("</T>");
            }

            sb.Append("</X>");

            return sb.ToString();
        }

        /// <summary>
        /// Parsing starts from a default item, so any N, V or C that is missing or fails to parse
        /// leaves the label "unknown", the value null or the colour 0.
        /// </summary>
        private static TPGSetup.SelectorItem ParseXML_Item(XmlNode item_node) {
            TPGSetup.SelectorItem vsi = new TPGSetup.SelectorItem();
            try {
                foreach (XmlNode property_node in item_node) {
                    switch (property_node.Name.ToUpper()) {
                        case "N":
                            vsi.Label = property_node.InnerText;
                            break;
                        case "V":
                            // Values read back are bool, int or double. A double such as 1.5 fails
                            // the int parse and is read as a double, and 2 saved as a double comes
                            // back as an int.
                            if (property_node.InnerText.ToLower() == "false") {
                                vsi.Value = false;
                                break;
                            }
                            if (property_node.InnerText.ToLower() == "true") {
                                vsi.Value = true;
                                break;
                            }
                            try {
                                vsi.Value = XmlConvert.ToInt32(property_node.InnerText);
                            }
                            catch (Exception) {
                                try {
                                    vsi.Value = XmlConvert.ToDouble(property_node.InnerText);
                                }
                                catch (Exception) {
                                }
                            }

                            break;
                        // Colour text that fails Int32 parsing is ignored and the colour stays 0.
                        case "C":
                            try {
                                vsi.ColorARGB = XmlConvert.ToInt32(property_node.InnerText);
                            }
                            catch (Exception) {
                            }
                            break;
                    }
                }
            }
            catch (XmlException) {
                return null;
            }

            return vsi;
        }
    }
}
