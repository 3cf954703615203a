/*
 * Gadget that shows a number, or the current time, as text through a .NET format string. That
 * string is composed from a user pattern, a unit and a prefix flag. The gadget also carries an
 * attached variable and dial settings: value range, angles, center, radius and scale. Setting
 * Prefix, Unit or DefinedFormatString rebuilds FormatString through ComposeFormatString, and most
 * setters call GadgetChanged. Paint draws only the formatted text. Loading and cloning write the
 * format fields directly instead of going through the setters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Xml;
using System.ComponentModel;

using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class MeterGadget : GadgetBase, IGadgetValueContainer, IGadgetImages, IStretch, IAttachedVariables, IVisualAttributes
    {
        /// <summary>
        /// Holds the composed string handed to ToString; m_definedFormatString holds only the
        /// user's number or date pattern.
        /// </summary>
        private string m_formatString;
        private string m_definedFormatString;
        /// <summary>
        /// The displayed number is neither saved nor loaded, so a loaded meter shows 0 until Value
        /// is set.
        /// </summary>
        private double m_value;
        private AttachedVariable m_attachedValue;
        private string m_unit;
        private bool m_prefix;
        private bool m_isDateTime;
        private double m_MinValue;
        /// <summary>
        /// The default range of 0 to 100 and angles of 90 to 180 apply until they are set or
        /// loaded.
        /// </summary>
        private double m_MaxValue = 100;
        private int m_MinAngle = 90;
        private int m_MaxAngle = 180;
        private double m_CenterX;
        private double m_CenterY;
        private double m_Radius;
        private ScaleDefinition m_Scale;

        public bool IsDateTime
        {
            get { return m_isDateTime; }
            set
            {
                m_isDateTime = value;
                GadgetChanged();
            }
        }

        /// <summary>
        /// AttachedValue raises no change event. It is saved, loaded and cloned, but Paint does not
        /// read it.
        /// </summary>
        public AttachedVariable AttachedValue
        {
            get { return m_attachedValue; }
            set { m_attachedValue = value; }
        }

        public bool Prefix
        {
            get { return m_prefix; }
            set
            {
                m_prefix = value;
                // Prefix only recomposes; the FormatString setter it calls reports the change.
                this.FormatString = ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
            }
        }

        [Editor(typeof(UnitEditor), typeof(UITypeEditor))]
        public string Unit
        {
            get { return this.m_unit; }
            set
            {
                this.m_unit = value;
                this.FormatString = ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
                GadgetChanged();
            }
        }

        [Editor(typeof(StringFormatEditor), typeof(UITypeEditor))]
        public string DefinedFormatString
        {
            get { return m_definedFormatString; }
            set
            {
                m_definedFormatString = value;
                this.FormatString = ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
                GadgetChanged();
            }
        }

        [ReadOnly(true)]
        public string FormatString
        {
            get { return m_formatString; }
            set
            {
                m_formatString = value;
                GadgetChanged();
            }
        }

        /// <summary>
        /// Each set of Value triggers a redraw through GadgetChanged.
        /// </summary>
        [Browsable(false)]
        public double Value
        {
            get
            {
                return this.m_value;
            }
            set
            {
                m_value = value;
                this.GadgetChanged();
            }
        }

        public double MinValue
        {
            get
            {
                return this.m_MinValue;
            }
            set
            {
                m_MinValue = value;
                GadgetChanged();
            }
        }

        public double MaxValue
        {
            get
            {
                return this.m_MaxValue;
            }
            set
            {
                m_MaxValue = value;
                GadgetChanged();
            }
        }

        public int MinAngle
        {
            get
            {
                return this.m_MinAngle;
            }
            set
            {
                m_MinAngle = value;
                GadgetChanged();
            }
        }

        public int MaxAngle
        {
            get
            {
                return this.m_MaxAngle;
            }
            set
            {
                m_MaxAngle = value;
                GadgetChanged();
            }
        }

        public double CenterX
        {
            get
            {
                return this.m_CenterX;
            }
            set
            {
                m_CenterX = value;
                GadgetChanged();
            }
        }

        public double CenterY
        {
            get
            {
                return this.m_CenterY;
            }
            set
            {
                m_CenterY = value;
                GadgetChanged();
            }
        }

        public double Radius
        {
            get
            {
                return this.m_Radius;
            }
            set
            {
                m_Radius = value;
                GadgetChanged();
            }
        }

        public ScaleDefinition ScaleDefinition
        {
            get
            {
                return m_Scale;
            }
            set
            {
                m_Scale = value;
                GadgetChanged();
            }
        }

        /// <summary>
        /// Unit is set while m_definedFormatString is still null, so FormatString is briefly a
        /// space followed by °C. Setting DefinedFormatString then gives 0.0 °C, which Prefix false
        /// rebuilds unchanged.
        /// </summary>
        public MeterGadget(GadgetBase gb)
            : base(gb)
        {
            this.AttachedValue = new AttachedVariable();

            this.Unit = "°C";
            this.DefinedFormatString = "0.0";
            this.Value = 0;
            this.Prefix = false;
            this.IsDateTime = false;

            ScaleDefinition = new ScaleDefinition();
        }

        /// <summary>
        /// Puts the unit before or after the pattern with one space, then escapes each % so .NET
        /// reads it as literal text rather than as multiply by 100. Example: prefix false, unit %
        /// and pattern 0.0 give 0.0 \%, and 12.34 displays as 12.3 %. With prefix true and °C the
        /// result is °C 0.0.
        /// </summary>
        public static string ComposeFormatString(bool prefix, string unit, string definedFormatString)
        {
            string tmpStr = "";
            if (prefix)
            {
                tmpStr = unit + " " + definedFormatString;
            }
            else
            {
                tmpStr = definedFormatString + " " + unit;
            }
            tmpStr = TagCharInString(tmpStr, '%', "\\");
            return tmpStr;
        }

        /// <summary>
        /// Inserts tagString before each taggedChar not already preceded by it. The loop bound is
        /// recomputed from LastIndexOf on every pass, so it grows with each insert, and i skips
        /// past the inserted text. Example with % and a backslash: a%b% becomes a\%b\%, while a\%
        /// is left as it is.
        /// </summary>
        public static string TagCharInString(string str, char taggedChar, string tagString)
        {
            for (int i = 0; i < (str.LastIndexOf(taggedChar) + 1); i++)
            {
                if (str[i] == taggedChar)
                {
                    int index = i - tagString.Length;
                    if ((index < 0) || !(str.Substring(index, tagString.Length) == tagString))
                    {
                        str = str.Insert(i, tagString);
                        i += tagString.Length;
                    }
                }
            }
            return str;
        }

        public static MeterGadget GetDefaultInstance()
        {
            MeterGadget tmp = new MeterGadget(new GadgetBase());

            return tmp;
        }

        public static MeterGadget LoadFromXML(XmlNode node)
        {
            MeterGadget gadget = new MeterGadget(GadgetBase.LoadFromXml(node));

            string formatString = "";
            // Old project files have no DefinedFormatString or Unit: the constructor's defaults
            // are cleared so that their saved FormatString is kept below.
            gadget.m_definedFormatString = "";
            gadget.m_unit = "";

            foreach (XmlNode attributeNode in node.ChildNodes)
            {
                switch (attributeNode.Name)
                {
                    case "FormatString":
                        // The saved string is held aside and applied only by the check after the
                        // loop.
                        formatString = attributeNode.InnerText;
                        break;
                    case "Value":
                        // The Value element feeds the attached variable, not the displayed number.
                        gadget.AttachedValue = AttachedVariable.LoadFromXML(attributeNode);
                        break;
                    case "DefinedFormatString":
                        // Format parts and flags go straight into fields, so nothing is recomposed
                        // until the loop ends.
                        gadget.m_definedFormatString = attributeNode.InnerText;
                        break;
                    case "Unit":
                        gadget.m_unit = attributeNode.InnerText;
                        break;
                    case "Prefix":
                        gadget.m_prefix = System.Xml.XmlConvert.ToBoolean(attributeNode.InnerText);
                        break;
                    case "IsDateTime":
                        gadget.m_isDateTime = System.Xml.XmlConvert.ToBoolean(attributeNode.InnerText);
                        break;
                    case "ScaleDefinition":
                        // Replaces the default scale created by the constructor; without this
                        // element the default stays.
                        gadget.ScaleDefinition = ScaleDefinition.LoadFromXml(attributeNode);
                        break;
                    case "MinValue":
                        // XmlConvert parses independently of culture, matching the
                        // XmlConvert.ToString calls in SaveToXML. The dial setters each call
                        // GadgetChanged.
                        gadget.MinValue = System.Xml.XmlConvert.ToDouble(attributeNode.InnerText);
                        break;
                    case "MaxValue":
                        gadget.MaxValue = System.Xml.XmlConvert.ToDouble(attributeNode.InnerText);
                        break;
                    case "MinAngle":
                        gadget.MinAngle = System.Xml.XmlConvert.ToInt32(attributeNode.InnerText);
                        break;
                    case "MaxAngle":
                        gadget.MaxAngle = System.Xml.XmlConvert.ToInt32(attributeNode.InnerText);
                        break;
                    case "CenterX":
                        gadget.CenterX = System.Xml.XmlConvert.ToDouble(attributeNode.InnerText);
                        break;
                    case "CenterY":
                        gadget.CenterY = System.Xml.XmlConvert.ToDouble(attributeNode.InnerText);
                        break;
                    case "Radius":
                        gadget.Radius = System.Xml.XmlConvert.ToDouble(attributeNode.InnerText);
                        break;
                }
            }

            // When either part is present, the saved FormatString is discarded and rebuilt from
            // prefix, unit and pattern. A FormatString edited alone in a file therefore has no
            // effect.
            if ((gadget.DefinedFormatString == "") && (gadget.Unit == ""))
            {
                // Only this branch goes through the setter and so calls GadgetChanged.
                gadget.FormatString = formatString;
            }
            else
            {
                gadget.m_formatString = ComposeFormatString(gadget.m_prefix, gadget.m_unit, gadget.m_definedFormatString);
            }

            return gadget;
        }

        public override string ToString()
        {
            string tag = "Meter";
            return tag;
        }

        /// <summary>
        /// Only text is drawn. With IsDateTime, the current clock time is formatted with
        /// FormatString, which must then hold a date pattern such as HH:mm with an empty unit.
        /// Otherwise Value is formatted with the current culture, so 21.46 with 0.0 °C gives 21.5
        /// °C.
        /// </summary>
        public override void Paint(Graphics gr)
        {
            base.Paint(gr);

            VisualAttributes vdesc = this.VisualAttributes;
            RectangleGeometry rg = this.Geometry;
            if (IsDateTime)
            {
                this.DrawTextField(DateTime.Now.ToString(this.FormatString), gr, rg.Bounds, vdesc);
            }
            else
            {
                this.DrawTextField(Value.ToString(this.FormatString), gr, rg.Bounds, vdesc);
            }
        }

        /// <summary>
        /// Saves the composed FormatString and its parts side by side. Strings go out as element
        /// text, and booleans and numbers go through XmlConvert. Value is not written.
        /// </summary>
        public override void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("Meter");
            base.SaveToXML(xmlWriter);

            this.AttachedValue.SaveToXML(xmlWriter);

            xmlWriter.WriteStartElement("FormatString");
            xmlWriter.WriteString(this.FormatString);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("DefinedFormatString");
            xmlWriter.WriteString(this.DefinedFormatString);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Unit");
            xmlWriter.WriteString(this.Unit);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Prefix");
            xmlWriter.WriteString(System.Xml.XmlConvert.ToString(this.Prefix));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("IsDateTime");
            xmlWriter.WriteString(System.Xml.XmlConvert.ToString(this.IsDateTime));
            xmlWriter.WriteEndElement();

            this.ScaleDefinition.SaveToXML(xmlWriter);

            xmlWriter.WriteElementString("MinValue", System.Xml.XmlConvert.ToString(this.m_MinValue));
            xmlWriter.WriteElementString("MaxValue", System.Xml.XmlConvert.ToString(this.m_MaxValue));
            xmlWriter.WriteElementString("MinAngle", System.Xml.XmlConvert.ToString(this.m_MinAngle));
            xmlWriter.WriteElementString("MaxAngle", System.Xml.XmlConvert.ToString(this.m_MaxAngle));
            xmlWriter.WriteElementString("CenterX", System.Xml.XmlConvert.ToString(this.m_CenterX));
            xmlWriter.WriteElementString("CenterY", System.Xml.XmlConvert.ToString(this.m_CenterY));
            xmlWriter.WriteElementString("Radius", System.Xml.XmlConvert.ToString(this.m_Radius));

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Starts from the constructor's defaults. Format fields and flags are copied into fields,
        /// so FormatString is taken as it is rather than recomposed. Dial numbers go through the
        /// setters, each raising GadgetChanged, and the attached variable and scale are copied with
        /// their own VirtualClone.
        /// </summary>
        public override GadgetBase VirtualClone()
        {
            MeterGadget cloned = new MeterGadget(base.VirtualClone());
            cloned.AttachedValue = this.m_attachedValue.VirtualClone();
            cloned.m_value = this.m_value;
            cloned.m_formatString = this.m_formatString;
            cloned.m_definedFormatString = this.DefinedFormatString;
            cloned.m_prefix = this.Prefix;
            cloned.m_unit = this.m_unit;
            cloned.m_isDateTime = this.m_isDateTime;

            cloned.CenterX = this.m_CenterX;
            cloned.CenterY = this.m_CenterY;
            cloned.MaxAngle = this.m_MaxAngle;
            cloned.MaxValue = this.m_MaxValue;
            cloned.MinAngle = this.m_MinAngle;
            cloned.MinValue = this.m_MinValue;
            cloned.Radius = this.m_Radius;
            cloned.ScaleDefinition = this.m_Scale.VirtualClone();

            return cloned;
        }

        /// <summary>
        /// Returns one new surrogate object on every call.
        /// </summary>
        public object[] GetValueList()
        {
            object[] result = null;

            result = new object[1];
            result[0] = new GadgetValueContainerSurrogate();

            return result;
        }

        /// <summary>
        /// The meter has no images: the image list is null, GetStretch always returns true, and
        /// SetStretch ignores its argument.
        /// </summary>
        public TouchEditImage[] GetImagesList()
        {
            return null;
        }

        public bool GetStretch()
        {
            return true;
        }
        public void SetStretch(bool stretch)
        {

        }

        /// <summary>
        /// Both list properties build a new one-item list on every read.
        /// </summary>
        [Browsable(false)]
        public List<AttachedVariable> AttachedVariables
        {
            get
            {
                return new List<AttachedVariable>() { this.AttachedValue };
            }
        }

        [Browsable(false)]
        public List<VisualAttributes> VisualAttributesList
        {
            get
            {
                return new List<VisualAttributes>() { this.VisualAttributes };
            }
        }
    }
}
