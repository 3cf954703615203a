/*
 * Shows one number, or the current date and time, as text in the gadget's rectangle, formatted by
 * a .NET format string built from a chosen format, a unit and a prefix flag. Setting Unit,
 * DefinedFormatString or Prefix rebuilds FormatString through ComposeFormatString, which places
 * the unit before or after the format and escapes each % with a backslash, so the sign prints
 * literally instead of scaling the number by 100. Paint falls back to plain ToString text when a
 * format is rejected. SaveToXML writes both the composed string and its parts; LoadFromXML
 * rebuilds from the parts when present and otherwise keeps the saved FormatString.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class IndicatorGadget : GadgetBase, IGadgetValueContainer, IGadgetImages, IStretch, IAttachedVariables, IVisualAttributes
    {
        /// <summary>
        /// Composed format used by Paint. The setters of its three parts keep it up to date; it is
        /// not computed on read.
        /// </summary>
        private string m_formatString;
        private string m_definedFormatString;
        private double m_value;
        /// <summary>
        /// Variable bound to the indicator; it is saved under its own element and is the only entry
        /// in AttachedVariables.
        /// </summary>
        private RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses.AttachedVariable m_attachedValue;
        private string m_unit;
        private bool m_prefix;
        private bool m_isDateTime;

        public bool IsDateTime
        {
            get { return m_isDateTime; }
            set { m_isDateTime = value; GadgetChanged(); }
        }
        
        /// <summary>
        /// Значение - переменная AlvoTix, значение которой подключено к индикатору.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses.AttachedVariable AttachedValue
        {
            get
            {
                return m_attachedValue;
            }
            set
            {
                m_attachedValue = value;
            }
        }


        public bool Prefix
        {
            get { return m_prefix; }
            // Rebuilding FormatString is what announces this change, because the FormatString
            // setter calls GadgetChanged.
            set
            {
                m_prefix = value;
                FormatString = ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
            }
        }

        [Editor(typeof(UnitEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Unit
        {
            get { return m_unit; }
            set
            {
                m_unit = value;
                FormatString = ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
                GadgetChanged();
            }
        }


        [Editor(typeof(StringFormatEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string DefinedFormatString
        {
            get
            {
                return m_definedFormatString;
            }
            set
            {
                m_definedFormatString = value;
                FormatString = ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
                GadgetChanged();
            }
        }

        
        /// <summary>
        /// Строка форматирования - фактическое значение DefinedFormatString
        /// в которой символ % обрабатывается спец. образом
        /// %45 - %%45
        /// %%45 - %%45
        /// </summary>
        [ReadOnly(true)]
        public string FormatString
        {
            get
            {
                return m_formatString;
            }
            set
            {
                m_formatString = value;
                GadgetChanged();
            }
        }

        [Browsable(false)]
        public double Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                GadgetChanged();
            }
        }

        public IndicatorGadget(GadgetBase gb)
            : base(gb)
        {
            // Each setter runs in turn. Unit first composes " °C", because DefinedFormatString is
            // still null and concatenates as empty; DefinedFormatString then gives "0.0 °C", and
            // Prefix false leaves it as "0.0 °C".
            AttachedValue = new AttachedVariable();
            Unit = "°C";
            DefinedFormatString = "0.0";
            Value = 0;
            Prefix = false;
            IsDateTime = false;
        }

        public static string ComposeFormatString(bool prefix, string unit, string definedFormatString)
        {
            string formatString = "";
            
            // With prefix the unit goes first: unit "kPa" with format "0.00" gives "kPa 0.00", and
            // without prefix "0.00 kPa". A unit "%RH" comes out as "0.0 \%RH" after escaping.
            if (prefix)
            {
                formatString = unit + " " + definedFormatString;
            }
            else
            {
                formatString = definedFormatString + " " + unit;
            }
            
            formatString = TagCharInString(formatString, '%', "\\");
            return formatString;
        }
        /// <summary>
        /// Обрабатывает заданый символ добавлением particularString перед ним
        /// Первоначально были добавлены проверки предшествующих символов.
        /// Это позволяло писать 3 варианта для одного - "%14", "% 14", "% %14"
        /// Также "%\\\\\\14"
        /// Но при использовании этого метода понижалась производительность
        /// т.к. требовалось дополнительно выделять подстроку (в этом случае с двойным размером относительно числа предшествующих первоначально указанных символов),
        /// необходимых для проверки.
        /// Вместе с тем уменьшилась кол-во возможных вариаций обработки чисел с %.
        /// Теперь есть только 2-й вариант (с точки зрения написания в конфигураторе).
        /// поэтому метод был изменен
        /// </summary>
        /// <param name="str"></param>
        /// <param name="taggedChar"></param>
        /// <param name="tagString"></param>
        /// <returns></returns>
        public static string TagCharInString(string str, char taggedChar, string tagString)
        {
            // The bound is read again on each pass, because every insertion moves the last
            // occurrence right by tagString.Length. An empty string, or one without the character,
            // gives a bound of 0 and is returned unchanged.
            for (int a = 0; a < (str.LastIndexOf(taggedChar) + 1); a++)
            {
                //если был найден знак - обработать
                if (str[a] == taggedChar)
                {
                    //получить выделенное слева от знака
                    int left = a - tagString.Length;//количество символов, которые нужно проверить
                    // A character already preceded by tagString is left alone, so escaping is not
                    // doubled: "5\%" stays as it is, while "%%" becomes "\%\%".
                    if (left >=0 && str.Substring(left, tagString.Length) == tagString)
                    {
                        //skip
                    }
                    else
                    {
                        str = str.Insert(a, tagString);
                        // After the insert the tagged character sits at a + tagString.Length;
                        // moving a there lets the loop's a++ step past it instead of examining it
                        // again.
                        a += tagString.Length;
                    }
                }
            }
            return str;
        }
        
        public static IndicatorGadget GetDefaultInstance()
        {
            // Starting from a fresh GadgetBase means the constructor's defaults apply: unit °C,
            // format 0.0, value 0 and prefix off.
            IndicatorGadget ig = new IndicatorGadget(new GadgetBase());
            return ig;
        }

        public static IndicatorGadget LoadFromXML(XmlNode node)
        {
            IndicatorGadget iGadget = new IndicatorGadget(GadgetBase.LoadFromXml(node));
            string formatString = "";
            // Old project files have no DefinedFormatString or Unit: the constructor's defaults
            // are cleared so that their saved FormatString is kept below.
            iGadget.m_definedFormatString = "";
            iGadget.m_unit = "";
            // Fields are written directly instead of through the setters, so reading does not
            // rebuild FormatString or raise GadgetChanged for each element. Unknown elements are
            // skipped.
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "FormatString":
                        formatString = n.InnerText;
                        break;
                    case "Value":
                        iGadget.AttachedValue = RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses.AttachedVariable.LoadFromXML(n);
                        break;

                    case "DefinedFormatString":
                        iGadget.m_definedFormatString = n.InnerText;
                        break;
                    case "Unit":
                        iGadget.m_unit = n.InnerText;
                        break;
                    case "Prefix":
                        // XmlConvert.ToBoolean accepts only true, false, 1 or 0 and throws
                        // FormatException on anything else.
                        iGadget.m_prefix = System.Xml.XmlConvert.ToBoolean(n.InnerText);
                        break;
                    case "IsDateTime":
                        iGadget.m_isDateTime = XmlConvert.ToBoolean(n.InnerText);
                        break;
                       
                    default:
                        break;
                }
            }
            //for support of old project files
            if (iGadget.DefinedFormatString == "" && iGadget.Unit == "")
            {
                iGadget.FormatString = formatString;
            }
            else
            {
                iGadget.m_formatString = ComposeFormatString(iGadget.m_prefix, iGadget.m_unit, iGadget.m_definedFormatString);
            }
            return iGadget;
        }

        /// <summary>
        /// Возвращает строковой тег, которым будет обозначен гаджет в дереве верхних гаджетов
        /// </summary>
        /// <returns>строковой тег</returns>
        public override string ToString()
        {
            string tag = "Indicator";
            return tag;
        }

        public override void Paint(Graphics gr)
        {
            base.Paint(gr);
            VisualAttributes va = this.VisualAttributes;
            RectangleGeometry rg = this.Geometry;

            // In date-time mode Value is ignored and the current clock time is formatted. If
            // ToString rejects the format, the catch draws the default date text instead.
            if (IsDateTime)
            {
                try
                {
                    DrawTextField(DateTime.Now.ToString(FormatString), gr, rg.Bounds, va);
                }
                catch
                {
                    DrawTextField(DateTime.Now.ToString(), gr, rg.Bounds, va);
                }
            }
            else
            {
                try
                {
                    // With the format "0.0 °C", a Value of 21.456 draws "21.5 °C", using the
                    // current culture's decimal separator.
                    DrawTextField(Value.ToString(FormatString), gr, rg.Bounds, va);
                }
                catch
                {
                    DrawTextField(Value.ToString(), gr, rg.Bounds, va);
                }
            }
        }
        
        public override void SaveToXML(System.Xml.XmlWriter xmlWriter)
        {
            // The children follow this order: base data, variable, composed format, then the
            // parts. LoadFromXML here matches the elements by name, not by position.
            xmlWriter.WriteStartElement("Indicator");
            base.SaveToXML(xmlWriter);
            AttachedValue.SaveToXML(xmlWriter);
            xmlWriter.WriteStartElement("FormatString");
            xmlWriter.WriteString(FormatString);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("DefinedFormatString");
            xmlWriter.WriteString(this.DefinedFormatString);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Unit");
            xmlWriter.WriteString(this.Unit);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Prefix");
            xmlWriter.WriteString(XmlConvert.ToString(this.Prefix));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("IsDateTime");
            xmlWriter.WriteString(XmlConvert.ToString(this.IsDateTime));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        public override GadgetBase VirtualClone()
        {
            // The initializer runs after the constructor and overwrites its defaults field by
            // field without another GadgetChanged call. The attached variable is copied through
            // its own VirtualClone.
            return new IndicatorGadget((GadgetBase)base.VirtualClone()) { 
                AttachedValue = m_attachedValue.VirtualClone(),
                m_value = m_value,
                m_formatString = m_formatString,
                m_definedFormatString = this.DefinedFormatString,
                m_prefix = this.Prefix,
                m_unit = m_unit,
                m_isDateTime = m_isDateTime
            };
        }

        #region IGadgetValueContainer Members

        public object[] GetValueList()
        {
            // Always a one-element array holding a new GadgetValueContainerSurrogate, whatever the
            // gadget's state.
            object[] o = new Object[1];
            GadgetValueContainerSurrogate gvcs = new GadgetValueContainerSurrogate();
            o[0] = gvcs;
            return o;
        }
        #endregion

        #region IGadgetImages Members

        public TouchEditImage[] GetImagesList()
        {
            // Reports null, not an empty array, so callers must check for null.
            return null;
        }
        #endregion

        #region IStretch Members

        /// <summary>
        /// Reports true, and SetStretch does nothing, so stretching cannot be switched off for this
        /// gadget.
        /// </summary>
        public bool GetStretch()
        {
            return true;
        }

        public void SetStretch(bool stretch)
        {
        }

        #endregion

        #region IAttachedVariables Members

        [Browsable(false)]
        public List<AttachedVariable> AttachedVariables
        {
            // Builds a new one-element list on each read, so adding to the returned list does not
            // attach anything to the gadget.
            get { return new List<AttachedVariable>() { AttachedValue }; }
        }

        #endregion

        #region IVisualAttributes Members

        [Browsable(false)]
        public List<VisualAttributes> VisualAttributesList
        {
            // Like AttachedVariables, this is a new list on each read, holding the gadget's single
            // VisualAttributes.
            get { return new List<VisualAttributes>() { VisualAttributes }; }
        }
        #endregion
    }
}
