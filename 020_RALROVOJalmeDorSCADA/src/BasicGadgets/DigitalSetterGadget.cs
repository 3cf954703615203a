/*
 * A gadget that shows a row or column of selectable states, each a DigitalSetterValue, bound to
 * one attached variable. Values added through Add, including those added by LoadFromXML and
 * VirtualClone, have their ValueChanged wired to DigitalSetterValueChanged, which calls
 * GadgetChanged. Paint splits the geometry into equal slices, one per value, and draws each
 * value's bitmap or text. SaveToXML writes a "DigitalSetter" element holding colors, variable,
 * layout and a StatesDescription list. The accessory interfaces expose the values, images,
 * variable and visual attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Application.Shared;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Schemas;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses.PropertyGridImplementation;
using Northwoods.Go;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
  public class DigitalSetterGadget : GadgetBase, IEnumerable<DigitalSetterValue>, IGadgetValueContainer, IGadgetImages, IStretch, IAttachedVariables, IVisualAttributes
  {
    public enum SetterLayout { Horizontal, Vertical };

    /// <summary>
    /// List order is drawing order: index 0 is the leftmost slice, or the topmost in vertical
    /// layout.
    /// </summary>
    private List<DigitalSetterValue> m_digitalSetterValues;
    private SetterLayout m_layout;
    private AttachedVariable m_attachedValue;
    private TouchEditColor m_highlightedForeColor;
    private TouchEditColor m_highlightedBackColor;

    public Color HighlightedForeColor
    {
      get
      {
        return m_highlightedForeColor.Color;
      }
      set
      {
        m_highlightedForeColor.Color = value;
      }
    }
    public Color HighlightedBackColor
    {
      get
      {
        return m_highlightedBackColor.Color;
      }
      set
      {
        m_highlightedBackColor.Color = value;
      }
    }
    [Editor(typeof(DigitalSetterValueCustomCollectionEditor), typeof(UITypeEditor))]
    public List<DigitalSetterValue> DigitalSetterValues
    {
      get
      {
        return m_digitalSetterValues;
      }
      set
      {
        m_digitalSetterValues = value;
      }
    }
    public AttachedVariable AttachedValue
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
    public SetterLayout Layout
    {
      get
      {
        return m_layout;
      }
      set
      {
        // A layout change triggers GadgetChanged, including when LoadFromXML sets it.
        m_layout = value;
        GadgetChanged();
      }
    }
    
    public DigitalSetterGadget(GadgetBase gb)
      : base(gb)
    {
      m_digitalSetterValues = new List<DigitalSetterValue>();
      m_layout = SetterLayout.Horizontal;
      m_attachedValue = new AttachedVariable();
      m_highlightedBackColor = new TouchEditColor(Color.FromArgb(128, 255, 128));
      m_highlightedForeColor = new TouchEditColor(Color.Black);
    }
    
    /// <summary>
    /// Handler wired to each value's ValueChanged; it ignores which value changed.
    /// </summary>
    public void DigitalSetterValueChanged(DigitalSetterValue sender)
    {
      GadgetChanged();
    }
    public static DigitalSetterGadget GetDefaultInstance()
    {
      DigitalSetterGadget digitalSetterGadget = new DigitalSetterGadget(new GadgetBase());
      return digitalSetterGadget;
    }

    /// <summary>
    /// The handler is attached before the value joins the list; adding the same instance twice
    /// wires it twice.
    /// </summary>
    public void Add(DigitalSetterValue digitalSetterValue)
    {
      digitalSetterValue.ValueChanged += new DigitalSetterValue.DigitalSetterValueChangedEventHandler(DigitalSetterValueChanged);
      m_digitalSetterValues.Add(digitalSetterValue);
    }

    public static DigitalSetterGadget LoadFromXML(XmlNode node)
    {
      // GadgetBase.LoadFromXml reads the shared part from the same node before this loop reads the
      // gadget's own children.
      DigitalSetterGadget result = new DigitalSetterGadget(GadgetBase.LoadFromXml(node));
      foreach (XmlNode item in node.ChildNodes)
      {
        switch (item.Name)
        {
          case "HighlightedForeColor":
            result.m_highlightedForeColor = TouchEditColor.LoadFromXML(item);
            break;
          case "HighlightedBackColor":
            result.m_highlightedBackColor = TouchEditColor.LoadFromXML(item);
            break;
          case "Value":
              result.m_attachedValue = AttachedVariable.LoadFromXML(item);
            break;
          case "Layout":
            // Any text other than "Horizontal" yields Vertical, and a missing Layout attribute
            // throws.
            if (item.Attributes["Layout"].Value == SetterLayout.Horizontal.ToString())
            {
              result.Layout = SetterLayout.Horizontal;
            }
            else
            {
              result.Layout = SetterLayout.Vertical;
            }
            break;
          case "StatesDescription":
            {
              foreach (XmlNode dsState in item.ChildNodes)
              {
                // Only "State" children are loaded, each with this gadget as owner, and they are
                // added through Add so their changes reach the gadget.
                if (dsState.Name == "State")
                {
                  result.Add(DigitalSetterValue.LoadFromXML(dsState, result));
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

    public override string ToString()
    {
      string result = "Digital Setter";
      return result;
    }    
    /// <summary>
    /// Fonts scale by the mean of both factors. For example, scaleX 2 and scaleY 1 give 1.5.
    /// </summary>
    public override void Resize(double scaleX, double scaleY)
    {
      base.Resize(scaleX, scaleY);
      foreach (DigitalSetterValue dsv in m_digitalSetterValues)
      {
        dsv.ResizeFont((scaleX + scaleY) / 2);
      }
    }

    /// <summary>
    /// A stretched image fills the slice. Otherwise it is drawn at its own size from the slice's
    /// top-left corner, clipped to the slice so it cannot spill into neighbours. The previous clip
    /// is restored afterwards.
    /// </summary>
    private void DrawImage(Graphics g, RectangleF rectF, DigitalSetterValue dsv)
    {
      if (dsv.Stretch)
      {
        g.DrawImage(dsv.Bitmap, rectF);
      }
      else
      {
        Region oldClip = g.Clip;
        Rectangle rect = new Rectangle((Int32)rectF.X, (Int32)rectF.Y, (Int32)rectF.Width, (Int32)rectF.Height);
        g.Clip = new Region(rectF);
        g.DrawImageUnscaled(dsv.Bitmap, rect);       
        g.Clip = oldClip;        
      }
    }

    public override void Paint(Graphics g)
    {
      base.Paint(g);
      // With no values, nothing is drawn beyond the base.
      int noOfStates = m_digitalSetterValues.Count;
      if (noOfStates > 0)
      {
        // On every paint, the gadget's VisualAttributes are replaced with those of the first
        // value.
        VisualAttributes = m_digitalSetterValues[0].VisualAttributes;
        // Only the dimension along the layout is divided. For example, width 120 with 3 states
        // gives slices 40 wide, and slice i starts at X + 40i.
        double sliceWidth = m_geometry.Width / noOfStates;
        double sliceHeight = m_geometry.Height / noOfStates;
        for (int i = 0; i < noOfStates; i++)
        {
          switch (m_layout)
          {
            case SetterLayout.Horizontal:
              {
                float posX = (float)(m_geometry.X + i * sliceWidth);
                float posY = (float)m_geometry.Y;
                float width = (float)sliceWidth;
                float height = (float)m_geometry.Height;
                DigitalSetterValue dsv = DigitalSetterValues[i];
                VisualAttributes visualAttributes = dsv.VisualAttributes;
                RectangleF rectF = new RectangleF(posX, posY, width, height);
                if(dsv.BitmapLoaded)
                {
                  DrawImage(g, rectF, dsv);
                }
                else
                {
                  DrawTextField(dsv.Text, g, rectF, visualAttributes);
                }
                // A separator is drawn after every slice but the last, so 3 slices get 2 lines.
                if (i + 1 < noOfStates)
                {
                  g.DrawLine(Pens.Black, new PointF(posX + width, posY), new PointF(posX + width, posY + height));
                }
              }
              break;
            case SetterLayout.Vertical:
              {
                float posX = (float)m_geometry.X;
                float posY = (float)(m_geometry.Y + i * sliceHeight);
                float width = (float)m_geometry.Width;
                float height = (float)sliceHeight;
                DigitalSetterValue dsv = DigitalSetterValues[i];
                VisualAttributes visualAttributes = dsv.VisualAttributes;
                RectangleF rectF = new RectangleF(posX, posY, width, height);
                if (dsv.BitmapLoaded)
                {
                  DrawImage(g, rectF, dsv);
                }
                else
                {
                  DrawTextField(dsv.Text, g, rectF, visualAttributes);
                }
                if (i + 1 < noOfStates)
                {
                  g.DrawLine(Pens.Black, new PointF(posX, posY + height), new PointF(posX + width, posY + height));
                }
              }
              break;
            default:
              break;
          }
        }
      }
    }
    public override void SaveToXML(XmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement("DigitalSetter");
      // The base part is nested inside DigitalSetter so LoadFromXML can read both from the same
      // node.
      base.SaveToXML(xmlWriter);
      xmlWriter.WriteStartElement("HighlightedForeColor");
      m_highlightedForeColor.SaveToXML(xmlWriter);
      xmlWriter.WriteEndElement();
      xmlWriter.WriteStartElement("HighlightedBackColor");
      m_highlightedBackColor.SaveToXML(xmlWriter);
      xmlWriter.WriteEndElement();
      // Written without a wrapper element; LoadFromXML reads it back from a child named "Value".
      m_attachedValue.SaveToXML(xmlWriter);
      xmlWriter.WriteStartElement("Layout");
      xmlWriter.WriteAttributeString("Layout", Layout.ToString());
      xmlWriter.WriteEndElement();
      xmlWriter.WriteStartElement("StatesDescription");
      foreach (DigitalSetterValue dsv in DigitalSetterValues)
      {
        dsv.SaveToXML(xmlWriter);
      }
      xmlWriter.WriteEndElement();
      xmlWriter.WriteEndElement();
    }
    /// <summary>
    /// Each cloned value is wired to the new gadget's handler rather than to this one. The layout
    /// field is copied directly, so no GadgetChanged fires on the clone.
    /// </summary>
    public override GadgetBase VirtualClone()
    {
      DigitalSetterGadget dc = new DigitalSetterGadget(base.VirtualClone());
      dc.m_attachedValue = m_attachedValue.VirtualClone();
      foreach (DigitalSetterValue dsv in m_digitalSetterValues)
      {
        DigitalSetterValue c = dsv.VirtualClone();
        c.ValueChanged += new DigitalSetterValue.DigitalSetterValueChangedEventHandler(dc.DigitalSetterValueChanged);
        dc.m_digitalSetterValues.Add(c);
      }
      dc.m_highlightedBackColor = m_highlightedBackColor;
      dc.m_highlightedForeColor = m_highlightedForeColor;
      dc.m_layout = m_layout;
      return dc;
    }

    public IEnumerator<DigitalSetterValue> GetEnumerator()
    {
      return m_digitalSetterValues.GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
      return m_digitalSetterValues.GetEnumerator();
    }
    /// <summary>
    /// The array keeps list order, one entry per value.
    /// </summary>
    public object[] GetValueList()
    {
      object[] result = new object[m_digitalSetterValues.Count];
      for (int i = 0; i < m_digitalSetterValues.Count; i++)
      {
        result[i] = m_digitalSetterValues[i];
      }
      return result;
    }

    /// <summary>
    /// For each value, the active bitmap comes before the normal one, and values without bitmaps
    /// add nothing. For example, two values that have both bitmaps give four images.
    /// </summary>
    public TouchEditImage[] GetImagesList()
    {
        List<TouchEditImage> result = new List<TouchEditImage>();
        foreach (DigitalSetterValue dsv in DigitalSetterValues)
        {
            if (dsv.BitmapActive != null)
            {
                result.Add(new TouchEditImage(dsv.BitmapActive, dsv.BitmapActivePath));
            }
            if (dsv.Bitmap != null)
            {
                result.Add(new TouchEditImage(dsv.Bitmap, dsv.BitmapPath));
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Reports true no matter what the values' own flags are.
    /// </summary>
    public bool GetStretch()
    {
      //this gadget uses dsv.Stretch
      return true;
    }
    public void SetStretch(bool stretch)
    { 
      //this gadget uses dsv.Stretch
    }

    /// <summary>
    /// A new one-element list is built on each call, so changing the list does not change the
    /// gadget.
    /// </summary>
    [Browsable(false)]
    public List<AttachedVariable> AttachedVariables
    {
        get
        {
            return new List<AttachedVariable>() { AttachedValue };
        }
    }

    /// <summary>
    /// A new list is built on each call, in value order.
    /// </summary>
    [Browsable(false)]
    public List<VisualAttributes> VisualAttributesList
    {
      get
      {
        List<VisualAttributes> result = new List<VisualAttributes>();
        foreach (DigitalSetterValue dsv in m_digitalSetterValues)
        {
          result.Add(dsv.VisualAttributes);
        }
        return result;
      }
    }
  }
}
