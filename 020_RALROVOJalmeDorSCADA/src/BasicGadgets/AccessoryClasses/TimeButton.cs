/*
 * Holds two integers, Time and DefaultValue, that the property grid shows as an expandable object
 * through TimeButtonTypeConverter, and saves and loads them as XML.
 */
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Xml;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses.PropertyGridImplementation;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
    [TypeConverter(typeof(TimeButtonTypeConverter))]
    [Description("Expand to change digital indicator values.")]
    public class TimeButton
    {
        private int m_time;

        private int m_defaultValue;
        public int DefaultValue
        {
            get
            {
                return m_defaultValue;
            }
            set
            {
                m_defaultValue = value;
            }
        }

        public int Time
        {
            get
            {
                return m_time;
            }
            set
            {
                m_time = value;
            }
        }

        public TimeButton(int value, int defaultValue)
        {
            m_defaultValue = defaultValue;
            m_time = value;
        }

        public TimeButton()
            : this(0, 0)
        {
        }

        /// <summary>
        /// Summary for the collapsed grid row; Time 5 and DefaultValue 1 give "(5,1)".
        /// </summary>
        public override string ToString()
        {
            return "(" + m_time.ToString() + "," + DefaultValue.ToString() + ")";
        }

        /// <summary>
        /// Expects the TimeButton element that SaveToXML writes and reads its children. Unknown
        /// children are skipped, and a missing child leaves its field at 0. A child without a Value
        /// attribute throws NullReferenceException, and a non-integer value makes
        /// XmlConvert.ToInt32 throw FormatException.
        /// </summary>
        public static TimeButton LoadFromXML(XmlNode node)
        {
            TimeButton tb = GetDefaultInstance();
            foreach (XmlNode nd in node.ChildNodes)
            {
                switch (nd.Name)
                {
                    case "Time":
                        tb.Time = XmlConvert.ToInt32(nd.Attributes["Value"].Value);
                        break;
                    case "DefaultValue":
                        tb.DefaultValue = XmlConvert.ToInt32(nd.Attributes["Value"].Value);
                        break;
                }
            }
            return tb;
        }

        /// <summary>
        /// Writes a TimeButton element with Time and DefaultValue children, each holding its number
        /// in a Value attribute in XmlConvert's culture-independent format, the shape LoadFromXML
        /// reads.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("TimeButton");

            xmlWriter.WriteStartElement("Time");
            xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(this.Time));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("DefaultValue");
            xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(this.DefaultValue));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        public static TimeButton GetDefaultInstance()
        {
            return new TimeButton();
        }

        /// <summary>
        /// Both fields are plain integers, so the copy shares nothing with this instance.
        /// </summary>
        public TimeButton VirtualClone()
        {
            TimeButton tB = new TimeButton(this.m_time, this.m_defaultValue);
            return tB;
        }
    }
}
