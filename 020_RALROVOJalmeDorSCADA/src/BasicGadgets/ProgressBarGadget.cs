/*
 * Displays a numeric value, or the current time, as formatted text, and keeps progress-bar
 * settings: border and fill colours, a min/max range, a style and a ShowText flag. The displayed
 * text comes from FormatString, which the Prefix, Unit and DefinedFormatString setters rebuild
 * through ComposeFormatString; that method also escapes '%' with a backslash so .NET custom
 * numeric formatting prints it literally instead of multiplying by 100. Most setters call
 * GadgetChanged. LoadFromXML writes the format parts straight into fields and composes
 * FormatString once at the end. SaveToXML writes every setting under element names that
 * LoadFromXML matches, and VirtualClone copies them into a new instance.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using System.ComponentModel;
using System.Drawing.Design;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
	/// <summary>
	/// SCADA gadget koji prikazuje progress bar za vrednost variable.
	/// </summary>
	public class ProgressBarGadget : GadgetBase, IGadgetValueContainer, IGadgetImages, IStretch,
		IAttachedVariables,IVisualAttributes
	{
		/// <summary>
		/// Construkt gadgeta
		/// </summary>
		/// <param name="gb">osnovni gadget iz koyeg se kreira</param>
		public ProgressBarGadget(GadgetBase gb) : base(gb)
		{
			// Properties are set in this order so that FormatString ends up composed. Unit first
			// gives ComposeFormatString(false, "°C", null) = " °C". DefinedFormatString "0.0" then
			// gives "0.0 °C", and Prefix recomposes the same string. Each of these setters calls
			// GadgetChanged during construction.
			AttachedValue = new AttachedVariable();
			Unit = "°C";
			DefinedFormatString = "0.0";
			Value = 0.0;
			Prefix = false;
			IsDateTime = false;
		}

		#region Gadget property-i

		private string m_formatString;
		private string m_definedFormatString;
		private double m_value;
		private AttachedVariable m_attachedValue;
		private string m_unit;
		private bool m_prefix;
		private bool m_isDateTime;
		/// <summary>
		/// Da li se iz variable dobija vreme ili datum
		/// </summary>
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
		/// Atributes variable za value property
		/// </summary>
		public AttachedVariable AttachedValue
		{
			get { return m_attachedValue; }
			set
			{
				m_attachedValue = value;
			}
		}
		/// <summary>
		/// Postavi printanje unit-a ispred value-a za "unit value" ili iza u suprotnom
		/// </summary>
		public bool Prefix
		{
			get { return m_prefix; }
			set
			{
				m_prefix = value;
				FormatString = ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
			}
		}
		/// <summary>
		/// Unit string
		/// </summary>
		[Editor(typeof (UnitEditor), typeof (UITypeEditor))]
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
		/// <summary>
		/// Format value-a
		/// </summary>
		[Editor(typeof (StringFormatEditor), typeof (UITypeEditor))]
		public string DefinedFormatString
		{
			get { return m_definedFormatString; }
			set
			{
				m_definedFormatString = value;
				FormatString = ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
				GadgetChanged();
			}
		}
		/// <summary>
		/// Kompletan string printa
		/// </summary>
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
		/// Value koji se printa
		/// </summary>
		[Browsable(false)]
		public double Value
		{
			get { return m_value; }
			set
			{
				m_value = value;
				GadgetChanged();
			}
		}
		/// <summary>
		/// Boja okvira progress bar-a
		/// </summary>
		public Color BorderColor
		{
			get { return m_BorderColor.Color; }
			set
			{
				m_BorderColor.Color = value;
				GadgetChanged();
			}
		}
		/// <summary>
		/// Boja ispune progress bar-a
		/// </summary>
		public Color FillStartColor
		{
			get { return m_FillStartColor.Color; }
			set
			{
				m_FillStartColor.Color = value;
				GadgetChanged();
			}
		}

		/// <summary>
		/// Boja ispune progress bar-a
		/// </summary>
		public Color FillEndColor
		{
			get { return m_FillEndColor.Color; }
			set
			{
				m_FillEndColor.Color = value;
				GadgetChanged();
			}
		}
		/// <summary>
		/// Each instance gets its own TouchEditColor objects. The colour setters change the Color
		/// of these objects, while LoadFromXML replaces the objects entirely.
		/// </summary>
		private TouchEditColor m_BorderColor = new TouchEditColor(Color.Silver);
		private TouchEditColor m_FillStartColor = new TouchEditColor(Color.Lime);
		private TouchEditColor m_FillEndColor = new TouchEditColor(Color.Lime);

		private double m_MinValue;
		/// <summary>
		/// With MinValue left at 0, the default range is 0 to 100.
		/// </summary>
		private double m_MaxValue = 100;
		public double MinValue
		{
			get { return m_MinValue; }
			set
			{
				m_MinValue = value;
				GadgetChanged();
			}
		}

		public double MaxValue
		{
			get { return m_MaxValue; }
			set
			{
				m_MaxValue = value;
				GadgetChanged();
			}
		}

		private bool m_ShowText = true;

		public bool ShowText
		{
			get{return m_ShowText;}
			set
			{
				m_ShowText = value;
				GadgetChanged();
			}
		}
		
		private ProgressBarStyle m_Style = ProgressBarStyle.rectRight;
		public ProgressBarStyle Style
		{
			get{return m_Style;}
			set
			{
				m_Style = value;
				GadgetChanged();
			}
		}
		/// <summary>
		/// Sastavlja formatString iz formata i jedinice
		/// </summary>
		public static string ComposeFormatString(bool prefix, string unit, string definedFormatString)
		{
			// Example: prefix false, unit "bar" and format "0.00" give "0.00 bar". Prefix true
			// gives "bar 0.00". A null unit or format is concatenated as empty.
			string retVal = "";
			if (prefix)
				retVal = unit + " " + definedFormatString;
			else
				retVal = definedFormatString + " " + unit;

			retVal = TagCharInString(retVal, '%', "\\");
			return retVal;
		}

		/// <summary>
		/// Ispred svakog pojavljivanja karaktera umece zadati string
		/// </summary>
		/// <param name="str">string koji se menja</param>
		/// <param name="taggedChar">karakter koji se oznacava</param>
		/// <param name="tagString">string koji se umece</param>
		/// <returns>izmenjeni string</returns>
		public static string TagCharInString(string str, char taggedChar, string tagString)
		{
			// The bound calls LastIndexOf on the current string at every pass, so it moves forward
			// as tags are inserted. For "0.0 %" the bound is 5; after the insertion at index 4 it
			// becomes 6.
			for (int i = 0; i < str.LastIndexOf(taggedChar) + 1; i++)
			{
				if (str[i] == taggedChar)
				{
					int j = i - tagString.Length;

					// A '%' that already has the tag just before it is left alone, so escaping an
					// already-escaped string does not double the backslash.
					if (j >= 0 && (str.Substring(j, tagString.Length) == tagString))
					{
					}
					else
					{
						str = str.Insert(i, tagString);
						// After the insert, the '%' sits at i + tagString.Length. Advancing i to
						// it lets the loop's i++ step past it, so the same character is not tagged
						// again.
						i += tagString.Length;
					}
				}
			}
			return str;
		}

		/// <summary>
		/// Cretas default instance
		/// </summary>
		/// <returns>default gadget</returns>
		public static ProgressBarGadget GetDefaultInstance()
		{
			ProgressBarGadget retVal =
				new ProgressBarGadget(new GadgetBase());
			return retVal;
		}

		/// <summary>
		/// Vadi gadget iz xml-a
		/// </summary>
		/// <param name="node">xml</param>
		/// <returns>gadget</returns>
		public static ProgressBarGadget LoadFromXML(XmlNode node)
		{
			// GadgetBase.LoadFromXml reads the base part of the node. The constructor then applies
			// its defaults, which are partly cleared below.
			ProgressBarGadget retVal = new ProgressBarGadget(GadgetBase.LoadFromXml(node));
			string temp_formatString = "";
			// Old project files have no DefinedFormatString or Unit: the constructor's defaults are
			// cleared so that their saved FormatString is kept below.
			retVal.m_definedFormatString = "";
			retVal.m_unit = "";
			// Format parts are written to fields directly, so FormatString is not recomposed from
			// half-loaded values. MinValue, MaxValue, Style and ShowText go through their setters,
			// and each of those calls GadgetChanged.
			for (int i = 0; i < node.ChildNodes.Count; i++)
			{
				switch (node.ChildNodes[i].Name)
				{
					case "FormatString":
						temp_formatString = node.ChildNodes[i].InnerText;
						break;
					case "Value":
						// The "Value" element holds the attached variable's settings, not a
						// number, so the numeric Value stays at 0 after loading.
						retVal.AttachedValue = AttachedVariable.LoadFromXML(node.ChildNodes[i]);
						break;
					case "DefinedFormatString":
						retVal.m_definedFormatString = node.ChildNodes[i].InnerText;
						break;
					case "Unit":
						retVal.m_unit = node.ChildNodes[i].InnerText;
						break;
					case "Prefix":
						retVal.m_prefix = XmlConvert.ToBoolean(node.ChildNodes[i].InnerText);
						break;
					case "IsDateTime":
						retVal.m_isDateTime = XmlConvert.ToBoolean(node.ChildNodes[i].InnerText);
						break;
					case "BorderColor":
						retVal.m_BorderColor = TouchEditColor.LoadFromXML(node.ChildNodes[i]);
						break;
					case "FillStartColor":
						retVal.m_FillStartColor = TouchEditColor.LoadFromXML(node.ChildNodes[i]);
						break;
					case "FillEndColor":
						retVal.m_FillEndColor = TouchEditColor.LoadFromXML(node.ChildNodes[i]);
						break;
					case "MinValue":
						retVal.MinValue = XmlConvert.ToDouble(node.ChildNodes[i].InnerText);
						break;
					case "MaxValue":
						retVal.MaxValue = XmlConvert.ToDouble(node.ChildNodes[i].InnerText);
						break;
					case "Style":
						retVal.Style = (ProgressBarStyle)Enum.Parse(typeof(ProgressBarStyle), node.ChildNodes[i].InnerText);
						break;
					case "ShowText":
						retVal.ShowText = XmlConvert.ToBoolean(node.ChildNodes[i].InnerText);
						break;
				}
			}
			// When both parts are empty, the FormatString saved in the file is used as it was
			// stored. Otherwise it is rebuilt, for example prefix false, Unit "bar" and
			// DefinedFormatString "0.00" give "0.00 bar", and the saved FormatString is ignored.
			if (retVal.DefinedFormatString == "" && retVal.Unit == "")
				retVal.FormatString = temp_formatString;
			else
				retVal.m_formatString = ComposeFormatString(retVal.m_prefix, retVal.m_unit, retVal.m_definedFormatString);
			return retVal;
		}
		#endregion

		#region Override-ovane fje

		/// <summary>
		/// Printa lepo gadget
		/// </summary>
		/// <returns>string</returns>
		public override string ToString()
		{
			string retVal = "ProgressBar";

			return retVal;
		}

		/// <summary>
		/// Override-ovan paint
		/// </summary>
		/// <param name="gr">graphics na koyi se crta</param>
		public override void Paint(Graphics gr)
		{
			// The base gadget is painted first, so the text is drawn on top of it.
			base.Paint(gr);

			VisualAttributes visualAttributes = VisualAttributes;

			RectangleGeometry rg = Geometry;

					// In date-time mode, DateTime.Now is formatted with FormatString, so
					// FormatString must then be a valid date/time format rather than a numeric
					// one.
					if (IsDateTime)
						DrawTextField(DateTime.Now.ToString(FormatString), gr, rg.Bounds, visualAttributes);
					else
						DrawTextField(Value.ToString(FormatString), gr, rg.Bounds, visualAttributes);
		}

		/// <summary>
		/// Snimi gadget u xml
		/// </summary>
		/// <param name="xmlWriter">xml writer u koyi se snima gadget</param>
		public override void SaveToXML(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("ProgressBar");
			base.SaveToXML(xmlWriter);
			AttachedValue.SaveToXML(xmlWriter);
			xmlWriter.WriteStartElement("FormatString");
			// FormatString is written together with the parts it is built from. On load it is only
			// used when Unit and DefinedFormatString are both empty.
			xmlWriter.WriteString(FormatString);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("DefinedFormatString");
			xmlWriter.WriteString(DefinedFormatString);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("Unit");
			xmlWriter.WriteString(Unit);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("Prefix");
			xmlWriter.WriteString(XmlConvert.ToString(Prefix));
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("IsDateTime");
			xmlWriter.WriteString(XmlConvert.ToString(IsDateTime));
			xmlWriter.WriteEndElement();

			#region Color

			xmlWriter.WriteStartElement("BorderColor");
			m_BorderColor.SaveToXML(xmlWriter);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("FillStartColor");
			m_FillStartColor.SaveToXML(xmlWriter);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("FillEndColor");
			m_FillEndColor.SaveToXML(xmlWriter);
			xmlWriter.WriteEndElement();

			#endregion

			xmlWriter.WriteElementString("MinValue", XmlConvert.ToString(m_MinValue));
			xmlWriter.WriteElementString("MaxValue", XmlConvert.ToString(m_MaxValue));
			xmlWriter.WriteElementString("ShowText", XmlConvert.ToString(m_ShowText));
			// Style is written as the enum member name, which LoadFromXML reads back with
			// Enum.Parse.
			xmlWriter.WriteElementString("Style", m_Style.ToString());
			
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Napravi kopiju gadgeta
		/// </summary>
		/// <returns>kopija gadgeta</returns>
		public override GadgetBase VirtualClone()
		{
			// The constructor applies its defaults first, and the initializer then overwrites
			// them. Colours are copied through setters into the clone's own TouchEditColor
			// objects, and AttachedValue is cloned, so the copy shares neither of these with the
			// source. Each setter used here calls GadgetChanged on the clone.
			return new ProgressBarGadget(base.VirtualClone())
			       	{
			       		AttachedValue = m_attachedValue.VirtualClone(),
			       		m_value = m_value,
			       		m_formatString = m_formatString,
			       		m_definedFormatString = DefinedFormatString,
			       		m_prefix = Prefix,
			       		m_unit = m_unit,
			       		m_isDateTime = m_isDateTime,
						BorderColor =BorderColor,
						FillStartColor=FillStartColor,
						FillEndColor = FillEndColor,
						MaxValue= m_MaxValue,
						MinValue= m_MinValue,
						ShowText= m_ShowText,
						Style = m_Style,
			       	};
		}
		#endregion

		#region IGadgetValueContainer Members
		public object[] GetValueList()
		{
			object[] val = new object[1];
				// Returns exactly one entry, a new surrogate object on every call.
				val[0] = new GadgetValueContainerSurrogate();
			return val;
		}
		#endregion

		#region IGadgetImages Members
		public TouchEditImage[] GetImagesList()
		{
			// Returns null, not an empty array, to mean the gadget has no images.
			return null;
		}

		#endregion

		#region IStretch Members
		public bool GetStretch()
		{
			// Stretch is always reported as on, and SetStretch ignores its argument.
			return true;
		}

		public void SetStretch(bool stretch)
		{
		}

		#endregion

		#region IAttachedVariables Members
		[Browsable(false)]
		public System.Collections.Generic.List<AttachedVariable> AttachedVariables
		{
			// A new single-item list is built on each read, so adding to or removing from it does
			// not change the gadget. The item itself is the gadget's own AttachedVariable.
			get { return new System.Collections.Generic.List<AttachedVariable>() { AttachedValue }; }
		}

		#endregion

		#region IVisualAttributes Members

		[Browsable(false)]
		public System.Collections.Generic.List<VisualAttributes> VisualAttributesList
		{
			// Like AttachedVariables, this returns a fresh one-item list that wraps the gadget's
			// own VisualAttributes object.
			get {return new System.Collections.Generic.List<VisualAttributes>(){VisualAttributes};}
		}
		
		#endregion
}
}
