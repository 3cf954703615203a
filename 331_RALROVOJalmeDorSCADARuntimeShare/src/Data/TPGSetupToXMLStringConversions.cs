/*
 * Converts a TPGSetup to and from a compact XML string rooted at X. A TPGSetup is a value type tag
 * with optional min/max limits and a list of labelled, coloured selector items. SaveTPGSetupItems
 * writes TP, then MINA, MAXA, MIN and MAX only for the Double type, then one T element with N, V
 * and C children per item. LoadTPGSetupItems reads the same names case-insensitively and hands
 * each T to ParseXML_Item. A null input yields a default setup; malformed XML yields null.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	public class TPGSetupToXMLStringConversions
	{
		public class TPGSetup
		{
			public enum TPGType
			{
				Int, Double, Bool, Universal,
				INT = Int, // 181's name
			}
			/// <summary>
			/// The defaults Min 0 and Max 1 remain whenever the XML has no MIN or MAX, which is the
			/// case for every non-Double setup written by SaveTPGSetupItems.
			/// </summary>
			public double Min = 0, Max = 1;
			public bool MinApplied = false, MaxApplied = false;
			public TPGType Type = TPGType.Universal;
			public ArrayList SelectorItems = new ArrayList();

			public TPGSetup()
			{
				Type = TPGType.Universal;
			}

			public TPGSetup(TPGType tpg_type)
			{
				Type = tpg_type;
			}

			public class SelectorItem
			{
				public object Value = null;
				public string Label;
				public int ColorARGB;

				public SelectorItem() : this(null)
				{}
				public SelectorItem(object val) : this(val, "unknown")
				{}
				public SelectorItem(object val, string label) : this(val, label, 0)
				{}
				public SelectorItem(object val, string label, int item_color_argb)
				{
					Value = val;
					Label = label;
					ColorARGB = item_color_argb;
				}
				
				#region Equals and GetHashCode Methods

				/// <summary>
				/// Items compare by the boxed Value's own equality, so two items each boxing the
				/// number 5 are equal, and a null Value equals another null Value.
				/// </summary>
				public override bool Equals(object obj)
				{
					if (obj is SelectorItem)
					{
						SelectorItem selItem_obj = (SelectorItem)obj;
						return object.Equals(selItem_obj.Value, this.Value);
					}
					else
						return base.Equals (obj);
				}

				/// <summary>
				/// Hash follows the Value, so items equal by Value hash alike.
				/// </summary>
				public override int GetHashCode()
				{
					return Value == null ? 0 : Value.GetHashCode();
				}
				
				#endregion
			}
		}

		public TPGSetupToXMLStringConversions()
		{ }

		public static TPGSetup LoadTPGSetupItems(string xml_doc)
		{
			// Null input gives a Universal setup with default limits rather than null.
			if (xml_doc == null) return new TPGSetup();

			TPGSetup tpg_setup = new TPGSetup(TPGSetup.TPGType.Universal);

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			try
			{
				doc.LoadXml(xml_doc);

				// Expects the root element to be the first node; a leading declaration or comment
				// has no children, so nothing would be read.
				XmlNode root = doc.ChildNodes[0];
				foreach (XmlNode node in root)
				{
					switch(node.Name.ToUpper())
					{
						case "TP":
							// Unrecognised type text, including UNIVERSAL, leaves the type
							// Universal.
							switch(node.InnerText.ToUpper())
							{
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
							// Text other than true or false, in any case, leaves the flag at its
							// default of false.
							if (node.InnerText.ToUpper() == "FALSE") tpg_setup.MinApplied = false;
							if (node.InnerText.ToUpper() == "TRUE") tpg_setup.MinApplied = true;
							break;
						case "MAXA":
							if (node.InnerText.ToUpper() == "FALSE") tpg_setup.MaxApplied = false;
							if (node.InnerText.ToUpper() == "TRUE") tpg_setup.MaxApplied = true;
							break;
						case "MIN":
							tpg_setup.Min = XmlConvert.ToDouble(node.InnerText);
							break;
						case "MAX":
							tpg_setup.Max = XmlConvert.ToDouble(node.InnerText);
							break;
						case "T":
							TPGSetup.SelectorItem selItem = ParseXML_Item(node);
							if (selItem != null) tpg_setup.SelectorItems.Add(selItem);
							break;
					}
				}
			}
			catch(XmlException)
			{ 
				// Any XmlException, from parsing or from reading nodes, makes the whole result
				// null.
				return null;
			}

			return tpg_setup;
		}
		
		public static string SaveTPGSetupItems(TPGSetup tpg_setup)
		{
			StringBuilder str = new StringBuilder();

			// The type name is upper-cased so it matches the BOOL, INT and DOUBLE cases the loader
			// reads.
			str.Append("<X><TP>"+ tpg_setup.Type.ToString().ToUpper() +"</TP>");
			// Limits are written only for Double, so a Bool or Int setup reloads with Min 0, Max 1
			// and both flags false.
			if (tpg_setup.Type == TPGSetup.TPGType.Double)
			{
				str.Append("<MINA>"+ XmlConvert.ToString(tpg_setup.MinApplied) +"</MINA>");
				str.Append("<MAXA>"+ XmlConvert.ToString(tpg_setup.MaxApplied) +"</MAXA>");
				str.Append("<MIN>"+ XmlConvert.ToString(tpg_setup.Min) +"</MIN>");
				str.Append("<MAX>"+ XmlConvert.ToString(tpg_setup.Max) +"</MAX>");
			}

			foreach(TPGSetup.SelectorItem selItem in tpg_setup.SelectorItems)
			{
				// Angle brackets become underscores so the label cannot break the markup; an
				// ampersand is written as an entity, and a null Label throws.
				string label = selItem.Label.Replace("&","&amp;").Replace("<","_");
				label = label.Replace(">","_");
				// Values other than bool, double or int are written as an empty V, which
				// ParseXML_Item reads back as a null Value. For example, an item with Value 5,
				// label "A<B" and colour -1 becomes <T><N>A_B</N><V>5</V><C>-1</C></T>.
				string val = "";
				if (selItem.Value != null)
				{
					if (selItem.Value.GetType() == typeof(bool))
						val = XmlConvert.ToString((bool)selItem.Value);
					if (selItem.Value.GetType() == typeof(double))
						val = XmlConvert.ToString((double)selItem.Value);
					if (selItem.Value.GetType() == typeof(int))
						val = XmlConvert.ToString((int)selItem.Value);
				}

				str.Append("<T>");
				str.Append("<N>"+ label +"</N>");
				str.Append("<V>"+ val +"</V>");
				str.Append("<C>"+ XmlConvert.ToString(selItem.ColorARGB) +"</C>");
				str.Append("</T>");
			}
			str.Append("</X>");

			return str.ToString();
		}
		
		private static TPGSetup.SelectorItem ParseXML_Item(XmlNode item_node)
		{
			TPGSetup.SelectorItem selItem = new TPGSetup.SelectorItem();

			try
			{
				foreach(XmlNode node in item_node)
				{
					switch(node.Name.ToUpper())
					{
						case "N":
							selItem.Label = node.InnerText;
							break;
						case "V":
							// Matching is case-insensitive, so True or FALSE become bools. The
							// text "5" becomes the int 5, while "2.5" fails ToInt32 and becomes
							// the double 2.5.
							if (node.InnerText.ToLower()=="false") 
							{ 
								selItem.Value = false; 
							}
							else if (node.InnerText.ToLower()=="true") 
							{ 
								selItem.Value = true; 
							}
							else 
							{
								// Anything that is not true, false, an integer or a double leaves
								// Value null; integral text is read as an int, other numbers as a
								// double.
								try {selItem.Value = XmlConvert.ToInt32(node.InnerText);} 
								catch(Exception)
								{
									try {selItem.Value = XmlConvert.ToDouble(node.InnerText);} 
									catch(Exception){} 
								} 
							}								
							break;
						case "C":
							// Colour text that cannot be parsed keeps the default of 0.
							try {selItem.ColorARGB = XmlConvert.ToInt32(node.InnerText);} 
							catch(Exception){} 
							break;
					}
				}
			}
			catch(XmlException)
			{
				return null;
			}
			return selItem;
		}
	}
}
