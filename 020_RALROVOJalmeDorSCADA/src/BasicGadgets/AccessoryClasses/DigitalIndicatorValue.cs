/*
 * One selectable state of a digital indicator: an integer value paired with a text, an optional
 * bitmap, visual attributes, an attached variable and a format string. Edits to the text, bitmap
 * path, stretch flag and visual attributes are reported to the owning gadget through
 * ParrentGadgetChanged so it can redraw. Unit, Prefix and DefinedFormatString each rebuild
 * FormatString through IndicatorGadget.ComposeFormatString. LoadFromXML and SaveToXML read and
 * write one "State" element, VirtualClone copies a state for a new owner, and ResizeFont scales
 * its font.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Application.Shared;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using System;
using RALROVO.EvaluationEngine;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses
{
  public class DigitalIndicatorValue
  {
    private string m_text;
    private VisualAttributes m_visualAttributes;
    private Bitmap m_bitmap;
    private string m_bitmapPath;
    /// <summary>
    /// Null when built by the parameterless constructor or by LoadFromXML; every notification
    /// checks it first, and BitmapPath and Stretch only act on the parent when one is set.
    /// </summary>
    private IDigitalIndicatorValuesParrentGadget m_parrentGadget;
    private int m_value;
    /// <summary>
    /// Defaults to true in the constructor; switching it off resizes the parent geometry to the
    /// bitmap's size.
    /// </summary>
    private bool m_stretch;    
    private bool m_bitmapLoaded;
    private AttachedVariable m_attachedValue;
    /// <summary>
    /// Derived from m_prefix, m_unit and m_definedFormatString whenever one of those is set through
    /// its property; LoadFromXML and VirtualClone assign it directly instead.
    /// </summary>
    private string m_formatString;
    private string m_definedFormatString;
    private string m_unit;
    private bool m_prefix;

    [Browsable(false)]
    public bool BitmapLoaded
    {
      get
      {
        return m_bitmapLoaded;
      }
      set
      {
        m_bitmapLoaded = value;
      }
    }

    public VisualAttributes VisualAttributes
    {
      get
      {
        return m_visualAttributes;
      }
      set
      {
        m_visualAttributes = value;
        // The handler goes on the newly assigned instance, so later edits to these attributes
        // reach the parent gadget.
        value.OnVisualAttributesChanged += new EventHandler(value_OnVisualAttributesChanged);
      }
    }

    void value_OnVisualAttributesChanged(object sender, EventArgs e)
    {
      if (m_parrentGadget != null)
      {
        m_parrentGadget.ParrentGadgetChanged();
      }
    }

    public string Text
    {
      get
      {
        return m_text;
      }
      set
      {
        m_text = value;
        if (ParrentGadget != null)
        {
          ParrentGadget.ParrentGadgetChanged();
        }
      }
    }

    [Browsable(false)]
    public IDigitalIndicatorValuesParrentGadget ParrentGadget
    {
      get
      {
        return m_parrentGadget;
      }
      set
      {
        m_parrentGadget = value;
      }
    }

    [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
    public string BitmapPath
    {
      get
      {
        return m_bitmapPath;
      }
      set
      {
        // Without a parent the assignment is ignored and the old path stays. The parent is cast to
        // GadgetBase, so an owner implementing the interface must derive from it; the loader fills
        // m_bitmap and m_bitmapLoaded by reference and returns the path to keep.
        if (ParrentGadget != null)
        {
          m_bitmapPath = TouchEditImageLoader.SelectBitmap((GadgetBase)ParrentGadget, value, ref m_bitmap, m_stretch, ref m_bitmapLoaded);
          ParrentGadget.ParrentGadgetChanged();
        }
      }
    }
    [Browsable(false)]
    public Bitmap Bitmap
    {
      get
      {
        return m_bitmap;
      }
      set
      {
        m_bitmap = value;
      }
    }
    public bool Stretch
    {
      get
      {
        return m_stretch;
      }
      set
      {
        // Turning stretch off with a bitmap present sizes the parent to that bitmap. For example,
        // a 64x32 bitmap makes the geometry 64 wide and 32 high. This happens before m_stretch
        // changes.
        if ((value==false) && (m_bitmap != null) && (ParrentGadget != null))
        {
          ParrentGadget.ParrentGeometry.Width = m_bitmap.Width;
          ParrentGadget.ParrentGeometry.Height = m_bitmap.Height;
        }
        m_stretch = value;
        if (ParrentGadget != null)
        {
          ParrentGadget.ParrentGadgetChanged();
        }
      }
    }
    public int Value
    {
      get
      {
        return m_value;
      }
      set
      {
        // Unlike Text, changing the value does not notify the parent gadget.
        m_value = value;        
      }
    }
    public AttachedVariable VariableToShow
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

    [Editor(typeof(UnitEditor), typeof(UITypeEditor))]
    public string Unit
    {
      get
      {
        return m_unit;
      }
      set
      {
        m_unit = value;
        // Setting the unit recomposes FormatString from the current prefix, unit and defined
        // format; DefinedFormatString and Prefix below do the same.
        FormatString = IndicatorGadget.ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
      }
    }
    [Editor(typeof(StringFormatEditor), typeof(UITypeEditor))]
    public string DefinedFormatString
    {
      get
      {
        return m_definedFormatString;
      }
      set
      {
        m_definedFormatString = value;
        FormatString = IndicatorGadget.ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
      }
    }
    /// <summary>
    /// Read-only in the property grid, because it is composed by the Unit, DefinedFormatString and
    /// Prefix setters.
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
      }
    }
    public bool Prefix
    {
      get
      {
        return m_prefix;
      }
      set
      {
        m_prefix = value;
        FormatString = IndicatorGadget.ComposeFormatString(m_prefix, m_unit, m_definedFormatString);
      }
    }

    /// <summary>
    /// Main constructor. The state starts with no bitmap, an empty path, stretch on, default visual
    /// attributes and a new AttachedVariable built with false.
    /// </summary>
    public DigitalIndicatorValue(IDigitalIndicatorValuesParrentGadget parentGadget, string text, int value)
    {
      m_text = text;
      m_value = value;      
      m_bitmap = null;
      m_bitmapPath = "";
      m_stretch = true;      
      m_visualAttributes = VisualAttributes.GetDefaultInstance();
      m_bitmapLoaded = false;
      m_parrentGadget = parentGadget;
      m_attachedValue = new AttachedVariable(false);      
      // Subscribes to the default attributes; assigning new ones through the VisualAttributes
      // property subscribes a handler that does the same thing.
      VisualAttributes.OnVisualAttributesChanged += new EventHandler(VisualAttributes_OnVisualAttributesChanged);
    }
    /// <summary>
    /// Creates a state with the text "Digital Indicator" and value 0.
    /// </summary>
    public DigitalIndicatorValue(IDigitalIndicatorValuesParrentGadget parentGadget)
      : this(parentGadget, "Digital Indicator", 0)
    {
      ParrentGadget = parentGadget;
    }

    void VisualAttributes_OnVisualAttributesChanged(object sender, System.EventArgs e)
    {
      if (ParrentGadget != null)
      {
        ParrentGadget.ParrentGadgetChanged();
      }
    }

    /// <summary>
    /// Creates a state with no parent gadget; LoadFromXML starts from this.
    /// </summary>
    public DigitalIndicatorValue()
      : this(null)
    {      
    }

    public override string ToString()
    {
      // Shows the bitmap's file name instead of the text once a bitmap exists. For example, text
      // "On" with value 1 gives "(On,1)", while a bitmap from images\lamp.png with value 2 gives
      // "(lamp.png,2)".
      return "(" + (m_bitmap == null ? Text : Path.GetFileName(m_bitmapPath)) + "," + m_value.ToString() + ")";
    }
    
    public static DigitalIndicatorValue LoadFromXML(System.Xml.XmlNode node)
    {
      // The result has no parent gadget, so the Stretch assignment in the loop only stores the
      // flag.
      DigitalIndicatorValue result = GetDefaultInstance();
      // The Value attribute is required: a missing attribute or a non-integer text makes this
      // throw.
      result.Value = XmlConvert.ToInt32(node.Attributes["Value"].Value);
      foreach (XmlNode item in node.ChildNodes)
      {
        switch (item.Name)
        {
          case "Text":            
            // Written to the field directly, so no parent notification happens during loading.
            result.m_text = item.Attributes["Value"].Value;
            break;
          case "VisualAttributes":
            result.VisualAttributes = VisualAttributes.LoadFromXML(item);
            break;
          case "ImageFile":            
            // Only the file name of the saved path is kept, and the image is looked up in an
            // "images" folder under the current working directory. For example, a saved
            // "D:\x\lamp.png" becomes "<cwd>\images\lamp.png". An empty name passes an empty path
            // to the loader.
            string fileName = Path.GetFileName(item.Attributes["Value"].Value);            
            string fullPath = "";
            if (fileName != "")
            {
              fullPath = Directory.GetCurrentDirectory() + @"\images\" + Path.GetFileName(item.Attributes["Value"].Value);
            }
            result.m_bitmapPath = TouchEditImageLoader.LoadBitmap(fullPath, ref result.m_bitmap, ref result.m_bitmapLoaded);
            break;
          case "StretchImage":
            result.Stretch = XmlConvert.ToBoolean(item.Attributes["Value"].Value);
            break;
          case "ShownValue":
            {
              foreach (XmlNode valueNode in item.ChildNodes)
              {
                switch (valueNode.Name)
                {
                  case "Value":
                    result.VariableToShow = AttachedVariable.LoadFromXML(valueNode, false);
                    break;
                  case "ValueFormatString":
                    // The stored format string is taken as is; Unit, Prefix and
                    // DefinedFormatString are neither read nor written here, so a loaded state
                    // leaves them unset.
                    result.FormatString = valueNode.InnerText;
                    break;
                  default:
                    break;
                }
              }
            }
            break;
          default:
            break;
        }
      }
      
      return result;
    }
    public static DigitalIndicatorValue GetDefaultInstance()
    {
      return new DigitalIndicatorValue();
    }
    
    public void SaveToXML(XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("State");
      xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(Value));      
      // Image elements are written only when a path is set. As a side effect, m_bitmapPath is cut
      // down to its file name, which matches how LoadFromXML resolves it under "images".
      if (BitmapPath != "")
      {
        m_bitmapPath = Path.GetFileName(BitmapPath);
        xmlWriter.WriteStartElement("ImageFile");
        xmlWriter.WriteAttributeString("Value", BitmapPath);
        if (m_bitmap != null)
        {
          xmlWriter.WriteAttributeString("Width", m_bitmap.Width.ToString());
          xmlWriter.WriteAttributeString("Height", m_bitmap.Height.ToString());
        }
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement("StretchImage");
        xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(Stretch));
        xmlWriter.WriteEndElement();
      }
      xmlWriter.WriteStartElement("Text");
      xmlWriter.WriteAttributeString("Value", Text);
      xmlWriter.WriteEndElement();
      VisualAttributes.SaveToXML(xmlWriter);
      xmlWriter.WriteStartElement("ShownValue");
      // ShownValue wraps the attached variable and the format string; the final WriteEndElement
      // closes State.
      m_attachedValue.SaveToXML(xmlWriter);
      xmlWriter.WriteStartElement("ValueFormatString");
      xmlWriter.WriteString(m_formatString);
      xmlWriter.WriteEndElement();
      xmlWriter.WriteEndElement();
      xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Copies this state for another owner. Fields are set directly, so the new parent is not
    /// notified and the format string is not recomposed. The bitmap is cloned only when it was
    /// loaded; otherwise the clone keeps the constructor's null bitmap.
    /// </summary>
    public DigitalIndicatorValue VirtualClone(IDigitalIndicatorValuesParrentGadget parentGadget)
    {
      DigitalIndicatorValue result = new DigitalIndicatorValue(parentGadget, Text, Value);      
      result.m_bitmapPath = BitmapPath;
      result.m_stretch = m_stretch;
      // Goes through the property so the clone subscribes to its own attribute copy.
      result.VisualAttributes = m_visualAttributes.VirtualClone();
      result.m_bitmapLoaded = m_bitmapLoaded;      
      if (m_bitmapLoaded && m_bitmap != null)
      {
        result.m_bitmap = (Bitmap)m_bitmap.Clone();
      }
      if( m_attachedValue !=null)
      {
        result.m_attachedValue = m_attachedValue.VirtualClone();
      }
      result.m_definedFormatString = m_definedFormatString;
      result.m_formatString = m_formatString;
      result.m_prefix = m_prefix;
      result.m_unit = m_unit;
      return result;
    }

    /// <summary>
    /// Rebuilds the font at its size times the scale, keeping its name, unit and style flags. For
    /// example, 12 at scale 0.5 becomes 6.
    /// </summary>
    public void ResizeFont(double scale)
    {
      Color foreColor = VisualAttributes.TextColor;
      Color backColor = VisualAttributes.BackgroundColor;
      GraphicsUnit unit = VisualAttributes.Font.Unit;
      string fontName = VisualAttributes.Font.Name;
      bool isBold = VisualAttributes.Font.Bold;
      bool isItalic = VisualAttributes.Font.Italic;
      bool isStikeout = VisualAttributes.Font.Strikeout;
      bool isUnderline = VisualAttributes.Font.Underline;
      float fontSize = VisualAttributes.Font.Size * (float)scale;

      Font f;
      try
      {
        // FontStyle.Regular is zero, so every unset flag adds nothing to the combined style.
        f = new Font(fontName, fontSize, (isBold ? FontStyle.Bold : FontStyle.Regular) |
            (isItalic ? FontStyle.Italic : FontStyle.Regular) |
            (isStikeout ? FontStyle.Strikeout : FontStyle.Regular) |
            (isUnderline ? FontStyle.Underline : FontStyle.Regular), unit);
        VisualAttributes.Font = f;
      }
      catch 
      { 
        // on failure the font size remains unchanged
      }
    }
  }
}
