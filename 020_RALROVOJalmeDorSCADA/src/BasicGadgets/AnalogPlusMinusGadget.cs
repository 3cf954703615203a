/*
 * Holds a SCADA screen gadget that draws up to three buttons (minus, plus and init) side by side
 * across its bounds, together with the minimum, maximum and step values and the attached variable
 * it carries. Paint splits the bounds into equal slices for the visible buttons. Each visible
 * button shows its bitmap, stretched or centred, or else a text label. LoadFromXML and SaveToXML
 * read and write the same element layout, and VirtualClone copies every setting into a new
 * instance. The init button's display format is rebuilt from its prefix, unit and defined format
 * whenever one of them changes, and again at the end of loading.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using RALROVO.AlvoTix.DataAccess;
using RALROVO.EvaluationEngine;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class AnalogPlusMinusGadget : GadgetBase, IGadgetValueContainer, IGadgetImages, IStretch,
      RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses.IAttachedVariables,
      RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses.IVisualAttributes
    {
        #region Data Members

        /// <summary>
        /// Range and step values are only stored, loaded, saved and cloned here; no code in this
        /// class clamps against them or steps by them.
        /// </summary>
        private double m_maxValue;
        private double m_minValue;
        private double m_stepValue;
        /// <summary>
        /// The one variable the gadget binds to; it is what AttachedVariables reports.
        /// </summary>
        private AttachedVariable m_attachedValue;

        private bool mPlusButtonVisible;
        private string mPlusButtonText;
        private Bitmap mPlusButtonBitmap;
        /// <summary>
        /// Paint draws the bitmap only when this flag is set; otherwise it falls back to the button
        /// text or to the file name of the path.
        /// </summary>
        private bool mPlusBitmapLoaded;
        /// <summary>
        /// Path that goes with the bitmap; when it is empty and nothing is loaded, Paint shows the
        /// plain button text instead.
        /// </summary>
        private string mPlusBitmapPath;
        /// <summary>
        /// When true the bitmap fills the whole button slice; when false it is drawn at its own
        /// size, centred and clipped to the slice.
        /// </summary>
        private bool mStretchPlusBitmap;

        private bool mMinusButtonVisible;
        private string mMinusButtonText;
        private Bitmap mMinusButtonBitmap;
        private bool mMinusBitmapLoaded;
        private string mMinusBitmapPath;
        private bool mStretchMinusBitmap;

        private bool mInitButtonVisible;
        private string mInitButtonText;
        private Bitmap mInitButtonBitmap;
        private bool mInitBitmapLoaded;
        private string mInitBitmapPath;
        private bool mStretchInitBitmap;
        /// <summary>
        /// Only stored, saved, loaded and cloned here; Paint draws the init button the same way
        /// whether or not it is set.
        /// </summary>
        private bool mInitButtonShowsValue;
        
        /// <summary>
        /// The composed format actually used for display; the three fields below feed
        /// IndicatorGadget.ComposeFormatString to rebuild it.
        /// </summary>
        private string m_InitButtonValueFormatString;
        private string m_InitButtonValueDefinedFormatString;
        private string m_InitButtonValueUnit;
        private bool m_InitButtonValuePrefix;

        #endregion Data Members

        /// <summary>
        /// Replaced whole by LoadFromXML and VirtualClone, so the instance built by the constructor
        /// does not survive those paths.
        /// </summary>
        public AttachedVariable AttachedValue
        {
            get
            {
                return this.m_attachedValue;
            }
            set
            {
                this.m_attachedValue = value;
            }
        }

        /// <summary>
        /// Unlike the button settings, the three numeric properties do not call GadgetChanged when
        /// set.
        /// </summary>
        public double StepValue
        {
            get { return this.m_stepValue; }
            set { this.m_stepValue = value; }
        }

        public double MaxValue
        {
            get { return this.m_maxValue; }
            set { this.m_maxValue = value; }
        }

        public double MinValue
        {
            get { return this.m_minValue; }
            set { this.m_minValue = value; }
        }

        /// <summary>
        /// Like most setters below, this one calls GadgetChanged after storing the value so the
        /// gadget is flagged as changed.
        /// </summary>
        public bool PlusButtonVisible
        {
            get { return this.mPlusButtonVisible; }
            set { this.mPlusButtonVisible = value; GadgetChanged(); }
        }

        public string PlusButtonText
        {
            get { return this.mPlusButtonText; }
            set { this.mPlusButtonText = value; GadgetChanged(); }
        }

        /// <summary>
        /// Hidden from the property grid; the image is chosen through PlusButtonBitmapPath instead.
        /// This setter changes neither the loaded flag nor calls GadgetChanged.
        /// </summary>
        [
        Browsable(false)
        ]
        public Bitmap PlusButtonBitmap
        {
            get { return this.mPlusButtonBitmap; }
            set { this.mPlusButtonBitmap = value; }
        }

        /// <summary>
        /// The setter passes the new path to TouchEditImageLoader.SelectBitmap together with the
        /// bitmap field and the loaded flag by reference. The path that call returns, not the raw
        /// value, is what gets stored. The current stretch setting is read at that moment, so
        /// setting the stretch flag after the path does not re-run the selection.
        /// </summary>
        [
        Editor(typeof(FileNameEditor), typeof(UITypeEditor))
        ]
        public string PlusButtonBitmapPath
        {
            get { return this.mPlusBitmapPath; }
            set { mPlusBitmapPath = TouchEditImageLoader.SelectBitmap(this.Geometry, this.ParentContainer, value, ref mPlusButtonBitmap, mStretchPlusBitmap, ref mPlusBitmapLoaded,false); GadgetChanged(); }
        }

        public bool PlusButtonBitmapStretch
        {
            get { return this.mStretchPlusBitmap; }
            set { this.mStretchPlusBitmap = value; GadgetChanged(); }
        }

        public bool MinusButtonVisible
        {
            get { return this.mMinusButtonVisible; }
            set { this.mMinusButtonVisible = value; GadgetChanged(); }
        }

        public string MinusButtonText
        {
            get { return this.mMinusButtonText; }
            set { this.mMinusButtonText = value; GadgetChanged(); }
        }

        /// <summary>
        /// Same pattern as the plus button: hidden from the grid and set without a change
        /// notification.
        /// </summary>
        [
        Browsable(false)
        ]
        public Bitmap MinusButtonBitmap
        {
            get { return this.mMinusButtonBitmap; }
            set { this.mMinusButtonBitmap = value; }
        }

        /// <summary>
        /// Same selection flow as PlusButtonBitmapPath, using the minus button's bitmap, loaded
        /// flag and stretch setting.
        /// </summary>
        [
        Editor(typeof(FileNameEditor), typeof(UITypeEditor))
        ]
        public string MinusButtonBitmapPath
        {
            get { return this.mMinusBitmapPath; }
            set { mMinusBitmapPath = TouchEditImageLoader.SelectBitmap(this.Geometry, this.ParentContainer, value, ref mMinusButtonBitmap, mStretchMinusBitmap, ref mMinusBitmapLoaded, false); GadgetChanged(); }
        }

        public bool MinusButtonBitmapStretch
        {
            get { return this.mStretchMinusBitmap; }
            set { this.mStretchMinusBitmap = value; GadgetChanged(); }
        }

        public bool InitButtonVisible
        {
            get { return this.mInitButtonVisible; }
            set { this.mInitButtonVisible = value; GadgetChanged(); }
        }

        public string InitButtonText
        {
            get { return this.mInitButtonText; }
            set { this.mInitButtonText = value; GadgetChanged(); }
        }

        [
        Browsable(false)
        ]
        public Bitmap InitButtonBitmap
        {
            get { return this.mInitButtonBitmap; }
            set { this.mInitButtonBitmap = value; }
        }

        /// <summary>
        /// Same selection flow as the other two bitmap paths, using the init button's fields.
        /// </summary>
        [
        Editor(typeof(FileNameEditor), typeof(UITypeEditor))
        ]
        public string InitButtonBitmapPath
        {
            get { return this.mInitBitmapPath; }
            set { mInitBitmapPath = TouchEditImageLoader.SelectBitmap(this.Geometry, this.ParentContainer, value, ref mInitButtonBitmap, mStretchInitBitmap, ref mInitBitmapLoaded, false); GadgetChanged(); }
        }

        public bool InitButtonBitmapStretch
        {
            get { return this.mStretchInitBitmap; }
            set { this.mStretchInitBitmap = value; GadgetChanged(); }
        }

        public bool InitButtonShowsValue
        {
            get { return this.mInitButtonShowsValue; }
            set { this.mInitButtonShowsValue = value; GadgetChanged(); }
        }

        /// <summary>
        /// Setting the prefix recomposes the display format. The change notification comes from the
        /// InitButtonValueFormatString setter, which this setter goes through.
        /// </summary>
        public bool InitButtonValuePrefix
        {
            get
            {
                return this.m_InitButtonValuePrefix;
            }
            set
            {
                this.m_InitButtonValuePrefix = value;
                this.InitButtonValueFormatString = IndicatorGadget.ComposeFormatString(m_InitButtonValuePrefix, m_InitButtonValueUnit, m_InitButtonValueDefinedFormatString);
            }
        }

        /// <summary>
        /// Each of the three inputs (prefix, unit, defined format) triggers a recompose, so the
        /// composed string always follows the last one set. This setter and the next also call
        /// GadgetChanged directly, which means a second notification on top of the one from
        /// InitButtonValueFormatString.
        /// </summary>
        [
           Editor(typeof(UnitEditor), typeof(UITypeEditor))
        ]
        public string InitButtonValueUnit
        {
            get
            {
                return this.m_InitButtonValueUnit;
            }
            set
            {
                this.m_InitButtonValueUnit = value;
                this.InitButtonValueFormatString = IndicatorGadget.ComposeFormatString(m_InitButtonValuePrefix, m_InitButtonValueUnit, m_InitButtonValueDefinedFormatString);
                GadgetChanged();
            }
        }

        [
          Editor(typeof(StringFormatEditor), typeof(UITypeEditor))
        ]
        public string InitButtonValueDefinedFormatString
        {
            get
            {
                return this.m_InitButtonValueDefinedFormatString;
            }
            set
            {
                this.m_InitButtonValueDefinedFormatString = value;
                this.InitButtonValueFormatString = IndicatorGadget.ComposeFormatString(m_InitButtonValuePrefix, m_InitButtonValueUnit, m_InitButtonValueDefinedFormatString);
                GadgetChanged();
            }
        }

        /// <summary>
        /// Read-only in the property grid because it is derived from prefix, unit and defined
        /// format. LoadFromXML still writes it straight from the stored formatString element when
        /// neither a defined format nor a unit is present.
        /// </summary>
        [
        ReadOnly(true)
        ]
        public string InitButtonValueFormatString
        {
            get
            {
                return this.m_InitButtonValueFormatString;
            }
            set
            {
                this.m_InitButtonValueFormatString = value;
                GadgetChanged();
            }
        }

        /// <summary>
        /// The base state comes from the passed GadgetBase. The plus and minus buttons start
        /// visible with texts "+" and "-", and the init button starts hidden with text "INIT". The
        /// range starts at 0..0 with a step of 1. The four format fields are left null until a
        /// setter or LoadFromXML fills them.
        /// </summary>
        public AnalogPlusMinusGadget(GadgetBase gb)
          : base(gb)
        {

            m_attachedValue = new AttachedVariable();

            m_maxValue = 0;
            m_minValue = 0;
            m_stepValue = 1;

            mPlusButtonVisible = true;
            mPlusBitmapLoaded = false;
            mPlusBitmapPath = "";
            mPlusButtonText = "+";
            mStretchPlusBitmap = true;

            mMinusButtonVisible = true;
            mMinusBitmapLoaded = false;
            mMinusBitmapPath = "";
            mMinusButtonText = "-";
            mStretchMinusBitmap = true;

            mInitButtonVisible = false;
            mInitBitmapLoaded = false;
            mInitBitmapPath = "";
            mInitButtonText = "INIT";
            mStretchInitBitmap = true;
            mInitButtonShowsValue = false;
        }

        /// <summary>
        /// Returns 0 to 3. GetButtonRectangle uses it both as the divisor for slice width and to
        /// recognise the last slice.
        /// </summary>
        private int GetVisibleButtonsCount()
        {
            int visibleButtons = 0;
            if (mPlusButtonVisible) visibleButtons++;
            if (mMinusButtonVisible) visibleButtons++;
            if (mInitButtonVisible) visibleButtons++;

            return visibleButtons;
        }
        /// <summary>
        /// Hands out the next horizontal slice and advances both counters through ref. Calls must
        /// come in drawing order, one per visible button. Each slice except the last is Width /
        /// count wide. The last runs to Bounds.Right, so the truncation of lastButtonX to int is
        /// absorbed there. Example with X = 10, Width = 100 and three visible buttons: the slices
        /// are 10–43.33 (next X 43), 43–76.33 (next X 76), and 76–110 with width 34.
        /// </summary>
        private RectangleF GetButtonRectangle(ref int lastButtonX, ref int buttonIndex)
        {
            RectangleF rect = new RectangleF();
            if (GetVisibleButtonsCount() > 0)
            {
                buttonIndex++;
                rect.X = lastButtonX;
                rect.Y = this.Geometry.Bounds.Y;
                // buttonIndex was incremented just above, so it equals the visible count exactly
                // on the final call.
                if (buttonIndex == GetVisibleButtonsCount()) rect.Width = this.Geometry.Bounds.Right - lastButtonX;
                else rect.Width = (float)this.Geometry.Bounds.Width / GetVisibleButtonsCount();
                rect.Height = this.Geometry.Bounds.Height;
                lastButtonX = (int)rect.Right;
            }
            else
            {
                // Only reached when no button is visible. Paint never calls this method in that
                // state, because each call is guarded by a visibility flag.
                rect = this.Geometry.BoundsF;
            }
            return rect;
        }
        /// <summary>
        /// Builds an instance on a fresh GadgetBase, so it carries only the constructor defaults.
        /// </summary>
        public static AnalogPlusMinusGadget GetDefaultInstance()
        {
            AnalogPlusMinusGadget newObj = new AnalogPlusMinusGadget(new GadgetBase());
            return newObj;
        }
        /// <summary>
        /// Builds the base part from the same node, then walks the child elements by name; unknown
        /// names are skipped. The Value, MaxValue, MinValue and Step elements need a "Value"
        /// attribute, and each button element needs a "visible" attribute. The bool and double
        /// attributes are parsed with XmlConvert, so text that does not parse throws. Texts, images
        /// and format parts are written straight to the fields, bypassing the setters.
        /// </summary>
        public static AnalogPlusMinusGadget LoadFromXML(System.Xml.XmlNode node)
        {
            AnalogPlusMinusGadget analogPlusMinus = new AnalogPlusMinusGadget(GadgetBase.LoadFromXml(node));
            // Collects the init button's stored formatString element. It is applied only after all
            // children are read, because whether it is used depends on the defined format and
            // unit, which may come later in the element.
            string legacyValueFormatString = "";
            foreach (System.Xml.XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "Value":
                        analogPlusMinus.AttachedValue = AttachedVariable.LoadFromXML(n);
                        break;
                    case "MaxValue":
                        analogPlusMinus.MaxValue = XmlConvert.ToDouble(n.Attributes["Value"].Value);
                        break;
                    case "MinValue":
                        analogPlusMinus.MinValue = XmlConvert.ToDouble(n.Attributes["Value"].Value);
                        break;
                    case "Step":
                        analogPlusMinus.StepValue = XmlConvert.ToDouble(n.Attributes["Value"].Value);
                        break;
                    case "plusButton":
                        // Visibility goes through the property setter, so GadgetChanged runs
                        // during loading.
                        analogPlusMinus.PlusButtonVisible = XmlConvert.ToBoolean(n.Attributes["visible"].Value);
                        foreach (System.Xml.XmlNode buttonNode in n)
                        {
                            switch (buttonNode.LocalName)
                            {
                                case "text":
                                    analogPlusMinus.mPlusButtonText = buttonNode.InnerText;
                                    break;
                                case "image":
                                    // Only the file name of the stored path is kept and is rebased
                                    // under an "images" folder in the current working directory.
                                    // Example: a stored "C:\old\plus.png" is looked up as
                                    // "<current dir>\images\plus.png". An empty element leaves the
                                    // path empty.
                                    String fileName = System.IO.Path.GetFileName(buttonNode.InnerText);
                                    String path = "";
                                    if (fileName != "") path = System.IO.Directory.GetCurrentDirectory() + "\\images\\" + fileName;
                                    // LoadBitmap fills the bitmap and the loaded flag through ref.
                                    // Its return value becomes the stored path, which is what
                                    // Paint and SaveToXML later use.
                                    analogPlusMinus.mPlusBitmapPath = TouchEditImageLoader.LoadBitmap(path, ref analogPlusMinus.mPlusButtonBitmap, ref analogPlusMinus.mPlusBitmapLoaded);
                                    // The image element must carry a stretch attribute, since it
                                    // is read without a presence check.
                                    analogPlusMinus.mStretchPlusBitmap = XmlConvert.ToBoolean(buttonNode.Attributes["stretch"].Value);
                                    break;
                            }
                        }

                        break;
                    case "minusButton":
                        analogPlusMinus.MinusButtonVisible = XmlConvert.ToBoolean(n.Attributes["visible"].Value);
                        foreach (System.Xml.XmlNode buttonNode in n)
                        {
                            switch (buttonNode.LocalName)
                            {
                                case "text":
                                    analogPlusMinus.mMinusButtonText = buttonNode.InnerText;
                                    break;
                                case "image":
                                    // Same path rebasing and bitmap load as for the plus button.
                                    String fileName = System.IO.Path.GetFileName(buttonNode.InnerText);
                                    String path = "";
                                    if (fileName != "") path = System.IO.Directory.GetCurrentDirectory() + "\\images\\" + fileName;
                                    analogPlusMinus.mMinusBitmapPath = TouchEditImageLoader.LoadBitmap(path, ref analogPlusMinus.mMinusButtonBitmap, ref analogPlusMinus.mMinusBitmapLoaded);
                                    analogPlusMinus.mStretchMinusBitmap = XmlConvert.ToBoolean(buttonNode.Attributes["stretch"].Value);
                                    break;
                            }
                        }

                        break;
                    case "initButton":
                        analogPlusMinus.InitButtonVisible = XmlConvert.ToBoolean(n.Attributes["visible"].Value);
                        // showsValue is optional: if the attribute is missing or does not parse,
                        // the exception is swallowed and the current value (false from the
                        // constructor) stays.
                        try
                        {
                            analogPlusMinus.InitButtonShowsValue = XmlConvert.ToBoolean(n.Attributes["showsValue"].Value);
                        }
                        catch { }
                        foreach (System.Xml.XmlNode buttonNode in n)
                        {
                            switch (buttonNode.LocalName)
                            {
                                case "text":
                                    analogPlusMinus.mInitButtonText = buttonNode.InnerText;
                                    break;
                                case "image":
                                    // Same path rebasing and bitmap load as for the plus button.
                                    String fileName = System.IO.Path.GetFileName(buttonNode.InnerText);
                                    String path = "";
                                    if (fileName != "") path = System.IO.Directory.GetCurrentDirectory() + "\\images\\" + fileName;
                                    analogPlusMinus.mInitBitmapPath = TouchEditImageLoader.LoadBitmap(path, ref analogPlusMinus.mInitButtonBitmap, ref analogPlusMinus.mInitBitmapLoaded);
                                    analogPlusMinus.mStretchInitBitmap = XmlConvert.ToBoolean(buttonNode.Attributes["stretch"].Value);
                                    break;
                                case "formatString":
                                    legacyValueFormatString = buttonNode.InnerText;
                                    break;
                                case "definedFormatString":
                                    // Writing the fields directly avoids recomposing the format
                                    // after each of these elements; the composition is done once
                                    // after the loop.
                                    analogPlusMinus.m_InitButtonValueDefinedFormatString = buttonNode.InnerText;
                                    break;
                                case "unit":
                                    analogPlusMinus.m_InitButtonValueUnit = buttonNode.InnerText;
                                    break;
                                case "prefix":
                                    analogPlusMinus.m_InitButtonValuePrefix = XmlConvert.ToBoolean(buttonNode.InnerText);
                                    break;
                            }
                        }
                        break;
                }
            }
            // When neither a defined format nor a unit was stored, the plain formatString element
            // is used as the display format; otherwise the display format is rebuilt from the
            // defined format, unit and prefix and the stored formatString is ignored.
            if (String.IsNullOrEmpty(analogPlusMinus.InitButtonValueDefinedFormatString) && String.IsNullOrEmpty(analogPlusMinus.InitButtonValueUnit))
            {
                // Goes through the property setter, so GadgetChanged is called here, while the
                // else branch writes the field without a notification.
                analogPlusMinus.InitButtonValueFormatString = legacyValueFormatString;
            }
            else
            {
                analogPlusMinus.m_InitButtonValueFormatString = IndicatorGadget.ComposeFormatString(analogPlusMinus.m_InitButtonValuePrefix, analogPlusMinus.m_InitButtonValueUnit, analogPlusMinus.m_InitButtonValueDefinedFormatString);
            }
            return analogPlusMinus;
        }
        /// <summary>
        /// The base part is drawn first. Slices are then taken in the order minus, plus, init, so
        /// minus is leftmost whenever it is visible and hidden buttons take no space. The drawing
        /// order below differs from the layout order, but each button uses its own precomputed
        /// rectangle. For a hidden button, the full bounds are only a placeholder and are never
        /// drawn.
        /// </summary>
        public override void Paint(Graphics g)
        {
            base.Paint(g);

            int lastButtonX = Geometry.Bounds.X;
            int buttonIndex = 0;
            RectangleF minusRect = (mMinusButtonVisible) ? GetButtonRectangle(ref lastButtonX, ref buttonIndex) : Geometry.BoundsF;
            RectangleF plusRect = (mPlusButtonVisible) ? GetButtonRectangle(ref lastButtonX, ref buttonIndex) : Geometry.BoundsF;
            // Holds the init button's slice.
            RectangleF downButtonRect = (mInitButtonVisible) ? GetButtonRectangle(ref lastButtonX, ref buttonIndex) : Geometry.BoundsF;
            if (mPlusButtonVisible)
            {
                if (mPlusBitmapLoaded)
                {
                    if (mStretchPlusBitmap)
                    {
                        g.DrawImage(mPlusButtonBitmap, plusRect);
                    }
                    else
                    {
                        // The previous clip is saved and restored so the clipping for this button
                        // does not leak into later drawing on the same Graphics.
                        Region oldClip = g.Clip;
                        Rectangle bounds = new Rectangle((int)plusRect.X, (int)plusRect.Y, (int)plusRect.Width, (int)plusRect.Height);
                        g.Clip = new Region(plusRect);
                        // Centres the unscaled bitmap using integer halves. Example: for a slice
                        // at X = 10, Y = 0, 40 × 20 and a 16 × 16 bitmap, it is drawn at (22, 2).
                        // A bitmap larger than the slice is cut off by the clip.
                        g.DrawImageUnscaled(mPlusButtonBitmap, bounds.Left + bounds.Width / 2 - mPlusButtonBitmap.Width / 2, bounds.Top + bounds.Height / 2 - mPlusButtonBitmap.Height / 2);
                        g.Clip = oldClip;
                    }
                }
                else
                {
                    // An empty path with no loaded bitmap means no image was chosen, so the button
                    // text is drawn with the gadget's visual attributes.
                    if (mPlusBitmapPath == "")
                    {
                        DrawTextField(mPlusButtonText, g, plusRect, this.VisualAttributes);
                    }
                    else
                    {
                        // A path is set but no bitmap is loaded, so the file name of that path is
                        // drawn in a 12-point monospace font in place of the image.
                        DrawTextField(Path.GetFileName(mPlusBitmapPath), Brushes.White, ContentAlignment.MiddleCenter, g, new Font(FontFamily.GenericMonospace, 12), Brushes.Black, plusRect);
                    }
                }
                // A divider is drawn at the right edge of each visible button's slice, including
                // the last one, where the line falls on the gadget's right border.
                g.DrawLine(Pens.Black, (int)plusRect.Right, (int)plusRect.Y, (int)plusRect.Right, (int)(plusRect.Y + plusRect.Height));
            }
            if (mMinusButtonVisible)
            {
                if (mMinusBitmapLoaded)
                {
                    if (mStretchMinusBitmap)
                    {
                        g.DrawImage(mMinusButtonBitmap, minusRect);
                    }
                    else
                    {
                        // Same save, clip, draw centred and restore sequence as for the plus
                        // button.
                        Region oldClip = g.Clip;
                        Rectangle bounds = new Rectangle((int)minusRect.X, (int)minusRect.Y, (int)minusRect.Width, (int)minusRect.Height);
                        g.Clip = new Region(minusRect);
                        g.DrawImageUnscaled(mMinusButtonBitmap, bounds.Left + bounds.Width / 2 - mMinusButtonBitmap.Width / 2, bounds.Top + bounds.Height / 2 - mMinusButtonBitmap.Height / 2);
                        g.Clip = oldClip;
                    }
                }
                else
                {
                    if (mMinusBitmapPath == "")
                    {
                        DrawTextField(mMinusButtonText, g, minusRect, this.VisualAttributes);
                    }
                    else
                    {
                        DrawTextField(Path.GetFileName(mMinusBitmapPath), Brushes.White, ContentAlignment.MiddleCenter, g, new Font(FontFamily.GenericMonospace, 12), Brushes.Black, minusRect);
                    }
                }
                g.DrawLine(Pens.Black, (int)minusRect.Right, (int)minusRect.Y, (int)minusRect.Right, (int)(minusRect.Y + minusRect.Height));
            }
            if (mInitButtonVisible)
            {
                if (mInitBitmapLoaded)
                {
                    if (mStretchInitBitmap)
                    {
                        g.DrawImage(mInitButtonBitmap, downButtonRect);
                    }
                    else
                    {
                        // Same save, clip, draw centred and restore sequence as for the plus
                        // button.
                        Region oldClip = g.Clip;
                        Rectangle bounds = new Rectangle((int)downButtonRect.X, (int)downButtonRect.Y, (int)downButtonRect.Width, (int)downButtonRect.Height);
                        g.Clip = new Region(downButtonRect);
                        g.DrawImageUnscaled(mInitButtonBitmap, bounds.Left + bounds.Width / 2 - mInitButtonBitmap.Width / 2, bounds.Top + bounds.Height / 2 - mInitButtonBitmap.Height / 2);
                        g.Clip = oldClip;
                    }
                }
                else
                {
                    if (mInitBitmapPath == "")
                    {
                        DrawTextField(mInitButtonText, g, downButtonRect, this.VisualAttributes);
                    }
                    else
                    {
                        DrawTextField(Path.GetFileName(mInitBitmapPath), Brushes.White, ContentAlignment.MiddleCenter, g, new Font(FontFamily.GenericMonospace, 12), Brushes.Black, downButtonRect);
                    }
                }
                g.DrawLine(Pens.Black, (int)downButtonRect.Right, (int)downButtonRect.Y, (int)downButtonRect.Right, (int)(downButtonRect.Y + downButtonRect.Height));
            }
        }

        /// <summary>
        /// Writes everything inside one AnalogPlusMinusINIT element, after the base gadget data and
        /// the attached variable. The child names and attributes match what LoadFromXML looks for.
        /// The composed formatString is written alongside its inputs, so a reader without a defined
        /// format or unit can still use it.
        /// </summary>
        public override void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("AnalogPlusMinusINIT");
            base.SaveToXML(xmlWriter);
            AttachedValue.SaveToXML(xmlWriter);
            xmlWriter.WriteStartElement("Step");
            xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(StepValue));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("MinValue");
            xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(MinValue));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("MaxValue");
            xmlWriter.WriteAttributeString("Value", XmlConvert.ToString(MaxValue));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("plusButton");
            xmlWriter.WriteAttributeString("visible", XmlConvert.ToString(PlusButtonVisible));
            xmlWriter.WriteStartElement("text");
            xmlWriter.WriteString(mPlusButtonText);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("image");
            xmlWriter.WriteAttributeString("stretch", XmlConvert.ToString(mStretchPlusBitmap));
            // The full stored path is written. LoadFromXML later keeps only its file name and
            // rebases it under the images folder.
            xmlWriter.WriteString(mPlusBitmapPath);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("minusButton");
            xmlWriter.WriteAttributeString("visible", XmlConvert.ToString(MinusButtonVisible));
            xmlWriter.WriteStartElement("text");
            xmlWriter.WriteString(mMinusButtonText);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("image");
            xmlWriter.WriteAttributeString("stretch", XmlConvert.ToString(mStretchMinusBitmap));
            xmlWriter.WriteString(mMinusBitmapPath);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("initButton");
            xmlWriter.WriteAttributeString("visible", XmlConvert.ToString(InitButtonVisible));
            xmlWriter.WriteAttributeString("showsValue", XmlConvert.ToString(InitButtonShowsValue));
            xmlWriter.WriteStartElement("text");
            xmlWriter.WriteString(InitButtonText);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("image");
            xmlWriter.WriteAttributeString("stretch", XmlConvert.ToString(mStretchInitBitmap));
            xmlWriter.WriteString(mInitBitmapPath);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("formatString");
            // The composed string is saved as well as its parts, because LoadFromXML falls back to
            // it when the defined format and unit are empty.
            xmlWriter.WriteString(InitButtonValueFormatString);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("definedFormatString");
            xmlWriter.WriteString(InitButtonValueDefinedFormatString);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("unit");
            xmlWriter.WriteString(InitButtonValueUnit);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("prefix");
            xmlWriter.WriteString(XmlConvert.ToString(InitButtonValuePrefix));
            xmlWriter.WriteEndElement();
            // The first of these two closes initButton and the second closes the
            // AnalogPlusMinusINIT element opened at the start.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

        }

        /// <summary>
        /// Builds the copy on a cloned base and a cloned attached variable, then copies every
        /// setting. Bitmaps are deep-copied with Bitmap.Clone only when both the loaded flag is set
        /// and the bitmap exists, so the copy never shares a Bitmap with the original. Visibility
        /// and showsValue go through the setters and so call GadgetChanged on the copy; the rest is
        /// written to fields directly.
        /// </summary>
        public override GadgetBase VirtualClone()
        {
            AnalogPlusMinusGadget newObj = new AnalogPlusMinusGadget(base.VirtualClone());
            newObj.AttachedValue = AttachedValue.VirtualClone() as AttachedVariable;
            newObj.MaxValue = this.MaxValue;
            newObj.MinValue = this.MinValue;
            newObj.StepValue = this.StepValue;

            newObj.PlusButtonVisible = mPlusButtonVisible;
            newObj.MinusButtonVisible = mMinusButtonVisible;
            newObj.InitButtonVisible = mInitButtonVisible;

            newObj.mPlusBitmapLoaded = mPlusBitmapLoaded;
            if (mPlusBitmapLoaded && mPlusButtonBitmap != null) newObj.mPlusButtonBitmap = (Bitmap)mPlusButtonBitmap.Clone();
            newObj.mPlusBitmapPath = mPlusBitmapPath;
            newObj.mStretchPlusBitmap = mStretchPlusBitmap;
            newObj.mPlusButtonText = mPlusButtonText;

            newObj.mMinusBitmapLoaded = mMinusBitmapLoaded;
            if (mMinusBitmapLoaded && mMinusButtonBitmap != null) newObj.mMinusButtonBitmap = (Bitmap)mMinusButtonBitmap.Clone();
            newObj.mMinusBitmapPath = mMinusBitmapPath;
            newObj.mStretchMinusBitmap = mStretchMinusBitmap;
            newObj.mMinusButtonText = mMinusButtonText;

            newObj.mInitBitmapLoaded = mInitBitmapLoaded;
            if (mInitBitmapLoaded && mInitButtonBitmap != null) newObj.mInitButtonBitmap = (Bitmap)mInitButtonBitmap.Clone();
            newObj.mInitBitmapPath = mInitBitmapPath;
            newObj.mStretchInitBitmap = mStretchInitBitmap;
            newObj.mInitButtonText = mInitButtonText;
            newObj.InitButtonShowsValue = mInitButtonShowsValue;

            // The composed format is copied as is, not recomposed, so the copy keeps exactly the
            // original's display format.
            newObj.m_InitButtonValueFormatString = this.m_InitButtonValueFormatString;
            newObj.m_InitButtonValueDefinedFormatString = this.InitButtonValueDefinedFormatString;
            newObj.m_InitButtonValuePrefix = this.InitButtonValuePrefix;
            newObj.m_InitButtonValueUnit = this.m_InitButtonValueUnit;
            return newObj;
        }

        /// <summary>
        /// Returns a fixed display name regardless of the gadget's settings.
        /// </summary>
        public override String ToString()
        {
            String text = null;
            text = "Analog Plus Minus";

            return text;
        }

        #region IGadgetValueContainer Implementation

        /// <summary>
        /// Always offers a single GadgetValueContainerSurrogate rather than the gadget's own
        /// values.
        /// </summary>
        public Object[] GetValueList()
        {
            Object[] myList = { new GadgetValueContainerSurrogate() };

            return myList;
        }

        #endregion Implementation

        #region IGadgetImages Implementation

        /// <summary>
        /// Returns one entry per non-null bitmap, or null when there are none, so callers must
        /// handle null. The loaded flags are not consulted. The array is filled from the end with a
        /// pre-decremented counter, which gives the order init, minus, plus when all three exist.
        /// Example: with all three present the count is 3, so plus goes to index 2, minus to 1 and
        /// init to 0.
        /// </summary>
        public TouchEditImage[] GetImagesList()
        {
            int countButtonImages = 0;
            if (mPlusButtonBitmap != null) countButtonImages++;
            if (mMinusButtonBitmap != null) countButtonImages++;
            if (mInitButtonBitmap != null) countButtonImages++;

            if (countButtonImages > 0)
            {
                TouchEditImage[] myList = new TouchEditImage[countButtonImages];
                if (mPlusButtonBitmap != null)
                {
                    myList[--countButtonImages] = new TouchEditImage(mPlusButtonBitmap, mPlusBitmapPath);
                }
                if (mMinusButtonBitmap != null)
                {
                    myList[--countButtonImages] = new TouchEditImage(mMinusButtonBitmap, mMinusBitmapPath);
                }
                if (mInitButtonBitmap != null)
                {
                    myList[--countButtonImages] = new TouchEditImage(mInitButtonBitmap, mInitBitmapPath);
                }

                return myList;
            }

            return null;
        }

        #endregion Implementation

        #region IStretch Implementation

        /// <summary>
        /// Always reports stretching as on; the stretch requested through SetStretch is not stored,
        /// and the per-button stretch flags are separate from it.
        /// </summary>
        public bool GetStretch()
        {
            return true;
        }

        public void SetStretch(bool stretch)
        {

        }

        #endregion IStretch Implementation
        #region IAttachedVariables implementation
        /// <summary>
        /// create list of all contained / attached variables
        /// </summary>
        [Browsable(false)]
        public List<AttachedVariable> AttachedVariables
        {
            // Builds a new list on every read, holding just the one attached variable.
            get
            {
                // create list
                List<AttachedVariable> tlist = new List<AttachedVariable>();

                // add variables of gadget
                tlist.Add(AttachedValue);
                // return result

                return tlist;
            }
        }
        #endregion
        #region visual attributes
        /// <summary>
        /// Hidden from the property grid; builds a new list on every read, holding just the
        /// gadget's single VisualAttributes.
        /// </summary>
        [Browsable(false)]
        public List<VisualAttributes> VisualAttributesList
        {
            get
            {
                // create list
                List<VisualAttributes> tlist = new List<VisualAttributes>();

                // add visual attributes of gadget
                tlist.Add(VisualAttributes);

                // return result
                return tlist;
            }
        }
        #endregion
    }
}
