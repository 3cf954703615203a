/*
 * Holds the font, colours, text alignment, border and layer of a visual object, with static
 * helpers that read these from the XML definition. LoadFromXML walks a VisualAttributes element
 * with an XmlReader and fills an instance made by the defaults constructor, using
 * ColorFromXMLAttr, StringToFontUnit and the other converters. ColorFromXMLAttr accepts R, G, B
 * and A attributes, an eight-digit hex AARRGGBB text, or a color name, tried in that order.
 * AnyTransparency is a static flag that any parsed non-opaque colour sets and that no code shown
 * here clears. FontFromXMLNode reads the same font settings from an XmlNode.
 */
namespace RALROVO.AlvoTix.Touchscreen
{
	using System;
	using System.Xml;
	using System.Drawing;
	using System.Windows.Forms;

    using DataAccess.RemoteAccess;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;


	public struct ObjectVisualAttributes
	{
		/// <summary>
		/// Process-wide flag set by ColorFromXMLAttr whenever a colour with alpha other than 255 is
		/// parsed.
		/// </summary>
		public static bool		AnyTransparency = false;

		public float			FontSize;
		public string			FontFace;
		public FontStyle		FontStyle;
		public GraphicsUnit		FontUnit;
		
		public Color			TextColor;
		public Color			BackgroundColor;
		public ContentAlignment	TextAlignment;
		public BorderStyle		Border;

		public int				Layer;

		/// <summary>
		/// The bool argument is never read; it only selects this constructor, which fills in the
		/// defaults, instead of the zeroing default one.
		/// </summary>
		public ObjectVisualAttributes( bool neco )
		{
			FontSize = 12;
			FontFace = "Microsoft Sans Serif";
			FontStyle = FontStyle.Bold;
			FontUnit = GraphicsUnit.Pixel;
		
			TextColor = Color.Black;
			BackgroundColor = Color.Silver;
			TextAlignment = ContentAlignment.TopLeft;
			Border = BorderStyle.FixedSingle;

			Layer = 3;
		}

		public static Color ColorFromXMLAttr( System.Xml.XmlReader reader )
		{
			return ColorFromXMLAttr( reader, false );
		}

		/// <summary>
		/// Tries attributes first, then hex text, then a color name; a null reader gives black.
		/// </summary>
		public static Color ColorFromXMLAttr( System.Xml.XmlReader reader, bool noTransparency )
		{
			if (reader != null)
			{
				if (reader.HasAttributes)
				{
				    try
				    {
				        string strR;
				        string strG;
				        string strB;
				        string strA;
				        
				        // GetAttribute returns null for a missing attribute; a missing A becomes
				        // 255, while a missing R, G or B makes XmlConvert throw, and the catch
				        // falls through to text parsing.
				        try {strR = reader.GetAttribute("R");} catch {strR = "255";}
				        try {strG = reader.GetAttribute("G");} catch {strG = "255";}
				        try {strB = reader.GetAttribute("B");} catch {strB = "255";}
				        try {strA = reader.GetAttribute("A");} catch {strA = "255";}
				        
				        // With noTransparency the alpha is forced to 255 whatever the attribute
				        // says.
				        if (noTransparency || strA == null)
				        {
				        	strA = "255";
                        }
                        if (strA != "255")
                        {
                        	AnyTransparency = true;
                        }
					    return Color.FromArgb(
						    XmlConvert.ToInt32( strA ),
						    XmlConvert.ToInt32( strR ),
						    XmlConvert.ToInt32( strG ),
						    XmlConvert.ToInt32( strB ));
					}
					catch (Exception e)
					{
					}
				}

				// Reached when there are no attributes or they could not be converted; ReadString
				// takes the element's text.
				string value = reader.ReadString();

				try // convert from hex
				{
					// Example: "FF336699" gives alpha 255, red 51, green 102 and blue 153; shorter
					// or non-hex text throws and falls through to Color.FromName.
					int alpha = Convert.ToInt32(value.Substring(0, 2), 16);
					Color hexColor = Color.FromArgb(
						noTransparency ? 255 : alpha,
						Convert.ToInt32(value.Substring(2, 2), 16),
						Convert.ToInt32(value.Substring(4, 2), 16),
						Convert.ToInt32(value.Substring(6, 2), 16));
					if (hexColor.A != 255)
					{
						AnyTransparency = true;
					}
					return hexColor;
				}
				catch (Exception e)
				{
				}                                

                return Color.FromName( value );
			}

			return Color.Black;
		}

		/// <summary>
		/// Sets the style bits when how is true and clears them otherwise; for example, clearing
		/// Bold from Bold|Italic leaves Italic.
		/// </summary>
		public static void SetFontStyle( ref FontStyle target, FontStyle applied_style, bool how )
		{
			if (how)
				target = target|applied_style;
			else
				target = target&(~applied_style);
		}

		/// <summary>
		/// Any unrecognised string, including null, maps to Pixel.
		/// </summary>
		public static GraphicsUnit StringToFontUnit( string font_unit_string )
		{
			switch (font_unit_string)
			{
				case "Display":
					return GraphicsUnit.Display;
				case "Document":
					return GraphicsUnit.Document;
				case "Inch":
					return GraphicsUnit.Inch;
				case "Millimeter":
					return GraphicsUnit.Millimeter;
				case "Pixel":
					return GraphicsUnit.Pixel;
                case "Point":
					return GraphicsUnit.Point;
                case "World":
					return GraphicsUnit.World;
				default:
					return GraphicsUnit.Pixel;
			}
		}

		/// <summary>
		/// Handles the same font elements as LoadFromXML but from an XmlNode; a bad FontSize is not
		/// caught here and its exception reaches the caller.
		/// </summary>
		public static void FontFromXMLNode( ref ObjectVisualAttributes visual_attributes, XmlNode node )
		{
			if (node != null)
			{
				foreach (XmlNode chn in node.ChildNodes)	
				{
				    switch (chn.LocalName)
				    {
					    case "FontSize":				visual_attributes.FontSize = XmlConvert.ToSingle( chn.InnerText );	break;
					    case "FontFace":				visual_attributes.FontFace = chn.InnerText;							break;
					    case "FontUnit":				visual_attributes.FontUnit = StringToFontUnit( chn.InnerText );		break;
					    case "FontBold":				try {SetFontStyle( ref visual_attributes.FontStyle, FontStyle.Bold, XmlConvert.ToBoolean( chn.InnerText ) );} catch { }			break;
					    case "FontItalic":				try {SetFontStyle( ref visual_attributes.FontStyle, FontStyle.Italic, XmlConvert.ToBoolean( chn.InnerText ) );} catch { }			break;
					    case "FontSrikeout":			try {SetFontStyle( ref visual_attributes.FontStyle, FontStyle.Strikeout, XmlConvert.ToBoolean( chn.InnerText ) );} catch { }			break;
					    case "FontUnderline":			try {SetFontStyle( ref visual_attributes.FontStyle, FontStyle.Underline, XmlConvert.ToBoolean( chn.InnerText ) );} catch { }			break;
                    }
				}
			}
		}

		public static ObjectVisualAttributes LoadFromXML( XmlReader reader )
		{
			return LoadFromXML( reader, false);
		}

		public static ObjectVisualAttributes LoadFromXML( XmlReader reader, bool strictlyNoTransparency )
		{
			// Track which settings the XML supplied, so that only the missing ones are reset after
			// the loop.
			bool no_text_color = true;
			bool no_back_color = true;
			bool no_align = true;
			bool no_border = true;
			bool no_layer = true;

			// Font fields not found in the XML keep this constructor's defaults.
			ObjectVisualAttributes ret_val = new ObjectVisualAttributes( true );

			if (!reader.IsEmptyElement)
			{
				while ( Auxiliary.ReadAndMoveToContent( reader ) )
				{
				    // An exception from one element is swallowed and the loop goes on with the
				    // next node.
				    try
					{
						if (reader.NodeType != XmlNodeType.EndElement)
						{
						    switch (reader.LocalName)
						    {
							    case "TextColor":		ret_val.TextColor = ColorFromXMLAttr( reader, strictlyNoTransparency ); no_text_color = false;			break;
							    case "BackgroundColor":	ret_val.BackgroundColor = ColorFromXMLAttr( reader, strictlyNoTransparency ); no_back_color = false;	break;
							    case "TextAlignment":	ret_val.TextAlignment = StringToContentAlignment( reader.ReadString() ); no_align = false;			break;
							    case "Border":			ret_val.Border = StringToBorderStyle( reader.ReadString() ); no_border = false;						break;
							    case "Layer":			ret_val.Layer = XmlConvert.ToInt32( reader.ReadString() ); no_layer = false;						break;
							    case "FontSize":		try { ret_val.FontSize = XmlConvert.ToSingle( reader.ReadString() );} catch {}						break;
							    case "FontFace":		ret_val.FontFace = reader.ReadString();																break;
							    case "FontUnit":		ret_val.FontUnit = StringToFontUnit( reader.ReadString() );											break;
							    case "FontBold":		try {SetFontStyle( ref ret_val.FontStyle, FontStyle.Bold, XmlConvert.ToBoolean( reader.ReadString() ) );} catch { }				break;
							    case "FontItalic":		try {SetFontStyle( ref ret_val.FontStyle, FontStyle.Italic, XmlConvert.ToBoolean( reader.ReadString() ) );} catch { }			break;
							    case "FontSrikeout":	try {SetFontStyle( ref ret_val.FontStyle, FontStyle.Strikeout, XmlConvert.ToBoolean( reader.ReadString() ) );} catch { }			break;
							    case "FontUnderline":	try {SetFontStyle( ref ret_val.FontStyle, FontStyle.Underline, XmlConvert.ToBoolean( reader.ReadString() ) );} catch { }			break;
                            }
						}
					}
					catch {;}

					// Stop at the VisualAttributes end tag so the caller's reader continues after
					// it.
					if (reader.LocalName == "VisualAttributes" && reader.NodeType == XmlNodeType.EndElement)
						break;
				}
			}
			
			// Each missing setting ends up with the same value the constructor gave it: Black,
			// Silver, TopLeft, FixedSingle and layer 3.
			if (no_text_color)
				ret_val.TextColor = Color.Black;

			if (no_back_color)
				ret_val.BackgroundColor = Color.Silver;

			if (no_align)
				ret_val.TextAlignment = ContentAlignment.TopLeft;

			if (no_border)
				ret_val.Border = BorderStyle.FixedSingle;

			if (no_layer)
				ret_val.Layer = 3;

			return ret_val;
		}

		/// <summary>
		/// Unknown or null strings map to TopLeft.
		/// </summary>
		private static ContentAlignment StringToContentAlignment( string align )
		{
			switch (align)
			{
				case "BottomCenter":	return ContentAlignment.BottomCenter;
				case "BottomLeft":		return ContentAlignment.BottomLeft;
				case "BottomRight":		return ContentAlignment.BottomRight;
				case "MiddleCenter":	return ContentAlignment.MiddleCenter;
				case "MiddleLeft":		return ContentAlignment.MiddleLeft;
				case "MiddleRight":		return ContentAlignment.MiddleRight;	
				case "TopCenter":		return ContentAlignment.TopCenter;		
				case "TopLeft":			return ContentAlignment.TopLeft;
				case "TopRight":		return ContentAlignment.TopRight;
				default:				return ContentAlignment.TopLeft;
			}
		}

		/// <summary>
		/// Unknown or null strings map to FixedSingle.
		/// </summary>
		private static BorderStyle StringToBorderStyle( string border )
		{
			switch (border)
			{
				case "FixedSingle": return BorderStyle.FixedSingle;
				case "Fixed3D":		return BorderStyle.Fixed3D;
				case "None":		return BorderStyle.None;
			}		
	
			return BorderStyle.FixedSingle;
		}
	}
}
