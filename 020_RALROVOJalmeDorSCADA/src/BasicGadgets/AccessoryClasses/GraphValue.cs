/*
 * Describes one line of a graph gadget: the variable it plots, a description, colour, width and
 * whether measured points are highlighted, plus a Guid identity. Instances come from the
 * constructors, from LoadFromXML, or from VirtualClone for copy and paste. LoadFromXML starts from
 * GetDefaultInstance and overrides only what the XML holds. SaveToXML writes a GraphLine element
 * whose Color, Width and HighlightMeasuredValues children use the same names LoadFromXML reads
 * back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
    /// <summary>
    /// gadget value class holds information about attached value and also about attached sc value line
    /// </summary>
    public class GraphValue
    {
        #region members

        /// <summary>
        /// The line's own copy of the plotted variable; the main constructor and VirtualClone both
        /// store a clone rather than the caller's instance.
        /// </summary>
        private AttachedVariable m_attachedValue;
       
        private string m_description;
        /// <summary>
        /// Colour wrapper; the Color property reads and writes through it, so it has to stay
        /// non-null.
        /// </summary>
        private TouchEditColor m_color;

        private double m_width;
        private bool m_highlightMeasuredValues ;
        private GraphGadget m_parentGadget;

        /// <summary>
        /// Identity written as the Guid attribute; the constructor creates a fresh one, and only
        /// LoadFromXML replaces it when a Guid attribute is present.
        /// </summary>
        private Guid m_guid;
        #endregion

        /// <summary>
        /// Parrent gadget
        /// </summary>
        [Browsable(false)]
        public GraphGadget ParentGadget
        {
            get { return m_parentGadget; }
            set { m_parentGadget = value; }
        }

        /// <summary>
        /// Graph line width
        /// </summary>
        public double Width
        {
            get
            {
                return m_width;
            }

            set
            {
                m_width = value;
            }
        }

        /// <summary>
        /// Color of line
        /// </summary>
        public Color Color
        {
            get { return m_color.Color; }
            set { m_color.Color = value; }
        }

        /// <summary>
        /// Description of line
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// Attached value to graph gadget which holds values
        /// </summary>
        public AttachedVariable AttachedValue
        {
            get { return m_attachedValue; }
            set { m_attachedValue = value; }
        }


        /// <summary>
        /// Flag to draw in graph measured values
        /// </summary>
        public bool HighlightMeasuredValues
        {
            get
            {
                return m_highlightMeasuredValues;
            }

            set
            {
                m_highlightMeasuredValues = value;
            }
        }

        /// <summary>
        /// Clones attachedValue, so a null argument throws NullReferenceException. Defaults are
        /// red, width 1 and no highlighting, with a new Guid; a null description becomes "no
        /// description".
        /// </summary>
        public GraphValue(GraphGadget parentGadget,AttachedVariable attachedValue, string description)
        {
           
            m_attachedValue = attachedValue.VirtualClone();

          
            m_description = description ?? "no description";
            m_color = new TouchEditColor(Color.Red);
            
            m_width = 1;
            m_highlightMeasuredValues = false;
            m_parentGadget = parentGadget;
            m_guid = Guid.NewGuid();
        }
        public GraphValue(GraphGadget parentGadget)
            : this(parentGadget,new AttachedVariable(),"no description")
        {
        }

        /// <summary>
        /// Parameterless form used by GetDefaultInstance; it leaves the parent gadget null.
        /// </summary>
        public GraphValue()
            : this(null)
        {
        }



        /// <summary>
        /// Show this graph value as a string
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Produces text such as (colour,description,variable), each part taken from its own
            // ToString.
            string result = "(" + m_color.ToString() + "," + m_description.ToString() + "," + m_attachedValue.ToString() + ")";
            return result;
        }

        public static GraphValue LoadFromXML(XmlNode node, GraphGadget parentGadget)
        {
            // Starting from defaults means any attribute or child element missing from the XML
            // keeps its default value.
            GraphValue graphValue = GetDefaultInstance();
            if (node.Attributes["Name"] != null)
            {
                // The Name attribute is read with the old-format loader; a Value child, if
                // present, replaces this result because children are processed after attributes.
                graphValue.AttachedValue = AttachedVariable.LoadFromXMLold(node.Attributes["Name"].Value);
            }
            if (node.Attributes["Description"] != null)
            {
                graphValue.m_description = node.Attributes["Description"].Value;
            }
            if (node.Attributes["Guid"] != null)
            {
                // The Guid constructor throws FormatException when the attribute text is not a
                // valid Guid.
                graphValue.m_guid = new Guid(node.Attributes["Guid"].Value);
            }

            foreach (XmlNode childNode in node.ChildNodes)
            {
                // Child elements with any other name are ignored.
                switch (childNode.Name)
                {
                    case "Value":
                        {
                            graphValue.AttachedValue = AttachedVariable.LoadFromXML(childNode);
                        }
                        break;
                    case "Width":
                        {
                            // XmlConvert parses culture-invariantly, matching XmlConvert.ToString
                            // in SaveToXML, so a width of 1.5 round-trips as "1.5" whatever the
                            // machine's locale.
                            graphValue.m_width = XmlConvert.ToDouble(childNode.InnerText);
                        }
                        break;
                    case "Color":
                        {
                            graphValue.m_color = TouchEditColor.LoadFromXML(childNode);
                        }
                        break;
                    case "HighlightMeasuredValues":
                        {
                            graphValue.m_highlightMeasuredValues = XmlConvert.ToBoolean(childNode.InnerText);
                        }
                        break;
                }
            }
            return graphValue;
            
        }

        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("GraphLine");
            // Attributes must follow WriteStartElement before any child content is written, so
            // Description and Guid come first.
            xmlWriter.WriteAttributeString("Description",m_description);
            xmlWriter.WriteAttributeString("Guid",m_guid.ToString()); 
            AttachedValue.SaveToXML(xmlWriter);
            xmlWriter.WriteStartElement("Color");
            m_color.SaveToXML(xmlWriter);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("Width");
            xmlWriter.WriteString(XmlConvert.ToString(m_width));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("HighlightMeasuredValues");
            xmlWriter.WriteString(XmlConvert.ToString(m_highlightMeasuredValues));
            xmlWriter.WriteEndElement();
            // Closes the GraphLine element; each inner WriteEndElement closes its own child
            // element.
            xmlWriter.WriteEndElement();
            

        }

        public static GraphValue GetDefaultInstance()
        {
            GraphValue graphValue = new GraphValue();
           

            return graphValue;
        }

        /// <summary>
        /// Clone object for copy paste under different reference
        /// </summary>
        /// <returns>cloned gadget</returns>
        public GraphValue VirtualClone(GraphGadget parentGadget)
        {
            // The object initializer runs after the constructor, so the clone takes this line's
            // colour, text, width and flag but keeps the new Guid the constructor made. Colour and
            // variable are cloned so the copy can be edited independently.
            return new GraphValue(parentGadget)
                        {
                            m_color = m_color.VirtualClone(),
                            Description = Description,
                            AttachedValue = AttachedValue.VirtualClone(),
                            m_width = m_width,
                            m_highlightMeasuredValues = m_highlightMeasuredValues,
                            m_parentGadget = parentGadget
                        };
        }
    }
}
