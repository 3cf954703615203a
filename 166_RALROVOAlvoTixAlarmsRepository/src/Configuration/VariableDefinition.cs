/*
 * Describes a monitored variable by connection name, variable name, GUID and analog or digital
 * representation, plus an optional list of StateMask entries that map raw integer values to
 * display text. SaveToXml writes one VariableDefinition element with these as attributes, adding a
 * StateMappings child only when the list is non-empty. LoadFromXml rebuilds an instance from that
 * shape. Loading is all or nothing: any parse failure discards the whole definition and returns
 * null.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
        public class VariableDefinition
        {
                public enum VariableRepresentation
                {
                        Analog,
                        Digital,
                }
                /// <summary>
                /// One entry of StateMappings: a raw 64-bit value and the text shown for it.
                /// </summary>
                public class StateMask // state of digital map or data
                {
                        public Int64 Value;
                        public String Text;
                        public StateMask(Int64 value, String text)
                        {
                                Value = value;
                                Text = text;
                        }
                }

                public string ConnectionName;
                public string Name;
                public Guid GUID;
                public VariableRepresentation Representation;
                /// <summary>
                /// An untyped list; SaveToXml casts every element to StateMask in its foreach, so
                /// anything else added here throws InvalidCastException on save.
                /// </summary>
                public System.Collections.ArrayList StateMappings;

                public VariableDefinition(string connectionName, string name, Guid guid, VariableRepresentation representation)
                {
                        StateMappings = new System.Collections.ArrayList();
                        ConnectionName = connectionName;
                        Representation = representation;
                        Name = name;
                        GUID = guid;
                }
                public override string ToString()
                {
                        return String.Format("svc://{0}/{1}", ConnectionName, Name);
                }

                internal void SaveToXml(System.Xml.XmlWriter writer)
                {
                        writer.WriteStartElement("VariableDefinition");
                        // XmlConvert writes the GUID in the hyphenated form that the Guid(string)
                        // constructor in LoadFromXml accepts.
                        writer.WriteAttributeString("Guid", System.Xml.XmlConvert.ToString(GUID));
                        writer.WriteAttributeString("Name", Name);
                        writer.WriteAttributeString("ConnectionName", ConnectionName);
                        writer.WriteAttributeString("Representation", Representation.ToString());
                        // Omitting an empty StateMappings element is harmless on load, which then
                        // finds no mappings and leaves the list empty.
                        if (StateMappings.Count > 0)
                        {
                                writer.WriteStartElement("StateMappings");
                                foreach (StateMask maskDef in StateMappings)
                                {
                                        writer.WriteStartElement("StateMapping");
                                        writer.WriteAttributeString("Value", System.Xml.XmlConvert.ToString(maskDef.Value));
                                        writer.WriteAttributeString("Text", maskDef.Text);
                                        writer.WriteEndElement();
                                }
                                writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                }

                internal static VariableDefinition LoadFromXml(System.Xml.XmlNode node)
                {
                        VariableDefinition variable;
                        // The constructor call and every mapping parse share this try, so a
                        // malformed Guid, an unknown Representation name or a non-numeric Value
                        // all end in null, and mappings parsed so far are discarded.
                        try
                        {
                                variable = new VariableDefinition(
                                    Auxiliary.StringFromXMLAttribute(node.Attributes["ConnectionName"]),
                                    Auxiliary.StringFromXMLAttribute(node.Attributes["Name"]),
                                    new Guid(Auxiliary.StringFromXMLAttribute(node.Attributes["Guid"])),
                                    (VariableRepresentation)Auxiliary.EnumParse(typeof(VariableRepresentation), Auxiliary.StringFromXMLAttribute(node.Attributes["Representation"]))
                                    );
                                foreach (System.Xml.XmlNode n in node.ChildNodes)
                                {
                                        // LocalName is compared, so a namespace prefix on these
                                        // elements does not stop them from being recognised; other
                                        // child elements are ignored.
                                        if (n.LocalName == "StateMappings")
                                        {
                                                foreach (System.Xml.XmlNode maskNode in n.ChildNodes)
                                                {
                                                        if (maskNode.LocalName == "StateMapping")
                                                        {
                                                                // Values are written and parsed as Int64.
                                                                variable.StateMappings.Add(
                                                                        new StateMask(Int64.Parse(Auxiliary.StringFromXMLAttribute(maskNode.Attributes["Value"])),
                                                                        Auxiliary.StringFromXMLAttribute(maskNode.Attributes["Text"]))
                                                                        );
                                                        }
                                                }

                                        }
                                }
                        }
                        catch
                        {
                                // Callers receive null rather than an exception and must check for
                                // it.
                                return null;
                        }
                        return variable;
                }
        }
}
