/*
 * Holds one editor panel: an ordered list of gadgets plus panel settings (name, hidden flag,
 * background color, optional background bitmap with a stretch flag, and a Guid). Gadgets enter
 * through AddGadget, which sets their ParentContainer and raises GadgetAddedEvent. LoadFromXML and
 * LoadGadgets use the same path when reading back a Panel element written by SaveToXML. The
 * Get...MostGadget helpers sort the shared list in place, so they change the indexer, enumeration
 * and save order. Setters raise PanelNameChanged or PanelImageChanged so an owner can refresh.
 * TouchScreenFont pairs a font with a text color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using System.Xml;
using System.IO;

using RALROVO.JalmeDor.SCADA.Application.Shared.Schemas;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.Comparers;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.BasicGadgets;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;


namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
    /// <summary>
    /// Pairs a Font with a text color; only the color is exposed through a property, while the font
    /// is only set by the constructor.
    /// </summary>
    public class TouchScreenFont
    {
        private Font m_font;
        private Color m_textColor;

        public TouchScreenFont(Font font, Color textColor)
        {
            m_font = font;
            m_textColor = textColor;
        }

        public Color TextColor
        {
            get
            {
                return m_textColor;
            }
            set
            {
                m_textColor = value;
            }
        }
    }
    
    /// <summary>
    /// Enumerable collection of GadgetBase items for one panel; the TypeConverter attribute governs
    /// how it appears in a property grid, where the Browsable(false) members stay hidden.
    /// </summary>
    [TypeConverter(typeof(Gadgets.PropertyGridImplementation.GadgetsContainerTypeConverter))]
    [Description("Expand to change the visual attributes.")]
    public class GadgetsContainer : System.Collections.Generic.IEnumerable<GadgetBase>, System.Collections.IEnumerable
    {
        //
        // Datový atribut
        //

        // Delegáty a udalosti
        public delegate void ActionPerformedEventHandler(GadgetsContainer gc, String actionDescription);
        public event ActionPerformedEventHandler ActionPerformed;
        /// <summary>
        /// Raised once for each gadget passed to AddGadget, after the gadget is in the list and its
        /// ParentContainer points here.
        /// </summary>
        public event GadgetAddedEventHandler GadgetAddedEvent;
        /// <summary>
        /// Receives the new name only from the PanelName setter; toggling HeaderPanel changes the
        /// name without raising it.
        /// </summary>
        public event PanelNameChangedEventHandler PanelNameChanged;
        /// <summary>
        /// Fires after every assignment to BitmapPath or Stretch, even when the assigned value
        /// equals the old one.
        /// </summary>
        public event EventHandler PanelImageChanged;
         
        // Atributy
        private List<GadgetBase> m_gadgets;
        private SchemasContainer m_parentSchemas;
        private String m_panelName;
        /// <summary>
        /// Name to restore when HeaderPanel is switched off; the PanelName setter keeps it equal to
        /// the last name set through that property.
        /// </summary>
        private String m_panelName_backup;
        private TouchEditColor m_background_color;
        private bool m_hidden;
        private Bitmap m_bitmap;
        private bool m_stretch;
        private String m_bitmapPath;
        /// <summary>
        /// Filled by TouchEditImageLoader through ref arguments, together with m_bitmap.
        /// </summary>
        private bool m_bitmapLoaded;
        /// <summary>
        /// Identifies the panel across save and load; a new container gets a fresh Guid, and
        /// LoadFromXML replaces it with the Guid attribute when present.
        /// </summary>
        private Guid m_guid;

        /// <summary>
        /// New panels start named "New Panel", white, visible, without a bitmap and with an empty
        /// gadget list; m_bitmapPath and m_parentSchemas stay null until assigned.
        /// </summary>
        public GadgetsContainer()
        {
            // inicializácia dátových atribútov
            m_gadgets = new List<GadgetBase>();
            m_panelName = "New Panel";
            m_background_color = new TouchEditColor(Color.White);
            m_hidden = false;
            m_bitmap = null;
            m_stretch = false;
            m_bitmapLoaded = false;
            m_guid = Guid.NewGuid();
        }

        /// <summary>
        /// Raises GadgetAddedEvent only when a handler is attached, so AddGadget works with no
        /// subscribers.
        /// </summary>
        private void GadgetAdded(GadgetBase gb)
        {
            if (GadgetAddedEvent != null)
            {
                GadgetAddedEvent(gb);
            }
        }

        /// <summary>
        /// Creates unique ID for panel
        /// </summary>
        [Browsable(false)]
        public Guid Guid
        {
            get
            {
                return m_guid;
            }
            set
            {
                m_guid = value;
            }
        }

        [Browsable(false)]
        public Bitmap Bitmap
        {
            get { return m_bitmap; }
            set { m_bitmap = value; }
        }

        [Browsable(false)]
        public bool BitmapLoaded
        {
            get { return m_bitmapLoaded; }
            set { m_bitmapLoaded = value; }
        }

        [Browsable(false)]
        public SchemasContainer ParentSchemas
        {
            get
            {
                return m_parentSchemas;
            }
            set
            {
                m_parentSchemas = value;
            }
        }

        [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
        public String BitmapPath
        {
            get
            {
                return m_bitmapPath;
            }
            set
            {
                // SelectBitmap receives the requested path and the current stretch flag, and
                // updates m_bitmap and m_bitmapLoaded by reference; the path it returns is what
                // gets stored.
                m_bitmapPath = TouchEditImageLoader.SelectBitmap(this, value, ref m_bitmap, m_stretch, ref m_bitmapLoaded);

                // Notify owner that panel Image was changed
                if (PanelImageChanged != null)
                    PanelImageChanged(this, new EventArgs());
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
                // Only the flag changes here; the bitmap is not reloaded, and PanelImageChanged
                // listeners redraw with the new setting.
                m_stretch = value;

                // Notify owner that panel Image was changed
                if (PanelImageChanged != null)
                    PanelImageChanged(this, new EventArgs());
            }
        }

        [DisplayName("Hidden")]
        [Description("Hides panel.")]
        public bool Hidden
        {
            get
            {
                return m_hidden;
            }
            set
            {
                m_hidden = value;
            }
        }

        [Description("Name of this panel.")]
        [Browsable(true)]
        [DisplayName("Panel Name")]
        public String PanelName
        {
            get
            {
                return m_panelName;
            }
            set
            {
                m_panelName = value;
                // Setting the name also refreshes the backup, so a later HeaderPanel = false
                // restores this name.
                m_panelName_backup = value;
                
                // Notify owner that panel name was changed
                if (PanelNameChanged != null)
                {
                    PanelNameChanged(m_panelName);
                }
            }
        }

        /// <summary>
        /// The header state has no field of its own: it is true exactly while the panel name equals
        /// "#HeaderPanel#", so assigning that string to PanelName also makes the panel a header.
        /// </summary>
        [Description("If this panel is header panel, then is used just small top strip, that is vissible on all other panels.")]
        [DisplayName("Header Panel")]
        /// <summary>
        /// Returns true, if panel name is "#HeaderPanel#"
        /// </summary>
        public bool HeaderPanel
        {
            get
            {
                return m_panelName == "#HeaderPanel#";
            }
            set
            {
                if (value == true)
                {
                    // Example: with name "Main", setting true stores "Main" in the backup and
                    // renames the panel to the sentinel; setting false later puts "Main" back.
                    // Neither branch raises PanelNameChanged.
                    m_panelName_backup = m_panelName;
                    m_panelName = "#HeaderPanel#";
                }
                else
                {
                    m_panelName = m_panelName_backup;
                }
            }
        }

        [DisplayName("Gadgets Count")]
        [Description("Count of gadgets used in schema.")]
        public int Count
        {
            get
            {
                return m_gadgets.Count;
            }
        }

        [Description("Background color.")]
        [DisplayName("Background Color")]
        /// <summary>
        /// Common background color.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                // The stored alpha is replaced by 255, so a color set with alpha 100 reads back
                // fully opaque with the same RGB parts.
                Color color = Color.FromArgb(255, m_background_color.Color);
                return color;
            }
            set
            {
                m_background_color.Color = value;
            }
        }

        [Browsable(false)]
        public List<VisualAttributes> GadgetsVisualAttributesList
        {
            // Builds a new flat list on each call by walking the gadgets in container order and
            // appending each VisualAttributes of those implementing IVisualAttributes; other
            // gadgets add nothing, and an empty panel gives an empty list.
            get
            {
                List<VisualAttributes> newVisualAttributesList = new List<VisualAttributes>();

                foreach (GadgetBase g in this)
                {
                    if (g is IVisualAttributes)
                    {
                        foreach (VisualAttributes va in ((IVisualAttributes)g).VisualAttributesList)
                        {
                            newVisualAttributesList.Add(va);
                        }
                    }
                }

                return newVisualAttributesList;
            }
        }

        /// <summary>
        /// Indexes the current list order, which changes after any Sort... or Get...MostGadget
        /// call.
        /// </summary>
        public GadgetBase this[int index]
        {
            get
            {
                return m_gadgets[index];
            }
        }

        public void AddGadget(GadgetBase gadget)
        {
            // The gadget is in the list and has ParentContainer set before GadgetAddedEvent
            // handlers run, so they can read both.
            m_gadgets.Add(gadget);
            gadget.ParentContainer = this;

            GadgetAdded(gadget);
        }

        private void gadget_ActionPerformedEvent(GadgetBase gb, String actionDescription)
        {
        }

        /// <summary>
        /// Each gadget of the source container is added here and parented to this container, while
        /// it also stays in the source's list. Passing this container itself would modify m_gadgets
        /// during its own enumeration, which List&lt;T&gt; rejects with an exception.
        /// </summary>
        public void AddGadgets(GadgetsContainer gadgets)
        {
            foreach (GadgetBase gb in gadgets)
            {
                AddGadget(gb);
            }
        }

        public void RemoveGadget(GadgetBase gadget)
        {
            m_gadgets.Remove(gadget);
        }

        public void Clear()
        {
            m_gadgets.Clear();
        }

        /// <summary>
        /// Matches by Geometry.Equals rather than by reference, so a different gadget whose
        /// geometry equals testGadget's counts as contained; the scan stops at the first match.
        /// </summary>
        public bool Contains(GadgetBase testGadget)
        {
            foreach (GadgetBase g in m_gadgets)
            {
                if (g.Geometry.Equals(testGadget.Geometry))
                {
                    return true;
                }
            }

            return false;
        }

        public void SortLeftBoundXcoordinate()
        {
            // Sorts m_gadgets in place, so the indexer, enumeration and SaveToXML all follow the
            // new order afterwards.
            m_gadgets.Sort(new LeftBoundXcoordinateGadgetsComparer());
        }

        public void SortTopBoundYcoordinate()
        {
            m_gadgets.Sort(new TopBoundYcoordinateGadgetsComparer());
        }

        public void SortRightBoundXcoordinate()
        {
            m_gadgets.Sort(new RightBoundXcoordinateGadgetsComparer());
        }

        public void SortBottomBoundYcoordinate()
        {
            m_gadgets.Sort(new BottomBoundYcoordinateGadgetsComparer());
        }

        /// <summary>
        /// Ties keep the earlier gadget, because only a strictly greater Width replaces the current
        /// maximum; an empty panel returns null.
        /// </summary>
        public GadgetBase GetWidestGadget()
        {
            if (m_gadgets.Count > 0)
            {
                GadgetBase maxGadget = m_gadgets[0];

                foreach (GadgetBase g in m_gadgets)
                {
                    if (g.Geometry.Width > maxGadget.Geometry.Width)
                    {
                        maxGadget = g;
                    }
                }

                return maxGadget;
            }

            return null;
        }

        /// <summary>
        /// Same scan by Height as GetWidestGadget but without the empty check: at least one gadget
        /// is required, since m_gadgets[0] throws on an empty list.
        /// </summary>
        public GadgetBase GetHighestGadget()
        {
            GadgetBase maxGadget = m_gadgets[0];

            foreach (GadgetBase g in m_gadgets)
            {
                if (g.Geometry.Height > maxGadget.Geometry.Height)
                {
                    maxGadget = g;
                }
            }

            return maxGadget;
        }

        /// <summary>
        /// Finds the extreme gadget by sorting the whole list with the matching comparer and taking
        /// the first or last element, so this and the next three getters reorder the panel as a
        /// side effect and need at least one gadget.
        /// </summary>
        public GadgetBase GetLeftMostGadget()
        {
            if (m_gadgets != null)
            {
                SortLeftBoundXcoordinate();

                return m_gadgets[0];
            }

            return null;
        }

        public GadgetBase GetRightMostGadget()
        {
            if (m_gadgets != null)
            {
                SortRightBoundXcoordinate();

                return m_gadgets[m_gadgets.Count - 1];
            }

            return null;
        }

        public GadgetBase GetTopMostGadget()
        {
            if (m_gadgets != null)
            {
                SortTopBoundYcoordinate();

                return m_gadgets[0];
            }

            return null;
        }

        public GadgetBase GetBottomMostGadget()
        {
            if (m_gadgets != null)
            {
                SortBottomBoundYcoordinate();

                return m_gadgets[m_gadgets.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Needs at least two gadgets, as index 1 is read after sorting by top bound; the same
        /// holds for GetSecondLeftMostGadget.
        /// </summary>
        public GadgetBase GetSecondTopMostGadget()
        {
            if (m_gadgets != null)
            {
                SortTopBoundYcoordinate();

                return m_gadgets[1];
            }

            return null;
        }

        public GadgetBase GetSecondLeftMostGadget()
        {
            if (m_gadgets != null)
            {
                SortLeftBoundXcoordinate();

                return m_gadgets[1];
            }

            return null;
        }

        /// <summary>
        /// Returns a new array of the gadgets in current order; changing the array does not change
        /// the container.
        /// </summary>
        public object[] ToArray()
        {
            return m_gadgets.ToArray();
        }

        /// <summary>
        /// Shifts all geometries by given distances.
        /// </summary>
        /// <param name="x_shift">New value.</param>
        /// <param name="y_shift">New value.</param>
        /// <param name="x_max">New value.</param>
        /// <param name="y_max">New value.</param>
        public void MoveAllGadgets(double x_shift, double y_shift, float x_max, float y_max)
        {
            // Each gadget is shifted, then clamped into 0 to max minus its own size. Example: X =
            // 90, Width = 20, x_shift = 15, x_max = 100 gives 105, stays 105 after the Max step,
            // then Min(105, 80) yields 80. Because Min runs last, a gadget wider than x_max ends
            // with a negative X.
            foreach (GadgetBase schemaGadget in m_gadgets)
            {
                schemaGadget.Geometry.X += x_shift;
                schemaGadget.Geometry.Y += y_shift;

                // prevent geometry out of map while clonning
                schemaGadget.Geometry.X = Math.Max(schemaGadget.Geometry.X, 0);
                schemaGadget.Geometry.X = Math.Min(schemaGadget.Geometry.X, x_max - schemaGadget.Geometry.Width);
                schemaGadget.Geometry.Y = Math.Max(schemaGadget.Geometry.Y, 0);
                schemaGadget.Geometry.Y = Math.Min(schemaGadget.Geometry.Y, y_max - schemaGadget.Geometry.Height);
            }
        }


        /// <summary>
        /// Shifts all geometries by given distances.
        /// </summary>
        /// <param name="x_shift">New value.</param>
        /// <param name="y_shift">New value.</param>
        public void MoveAllGadgets(double x_shift, double y_shift)
        {
            // float.MaxValue keeps the upper clamp from ever taking effect in practice, so only
            // the lower bound of 0 applies.
            MoveAllGadgets(x_shift, y_shift, float.MaxValue, float.MaxValue);
        }

        /// <summary>
        /// Collects each gadget whose Geometry.LaysOn reports the point, in list order, so
        /// overlapping gadgets all come back; an empty result means nothing was hit.
        /// </summary>
        public List<GadgetBase> GetAllGadgets(double x, double y)
        {
            List<GadgetBase> gadgetsAtPosition = new List<GadgetBase>();

            for (int i = 0; i < m_gadgets.Count; i++)
            {
                if (m_gadgets[i].Geometry.LaysOn(x, y))
                {
                    gadgetsAtPosition.Add(m_gadgets[i]);
                }
            }

            return gadgetsAtPosition;
        }

        public GadgetsContainer VirtualClone(bool copyData)
        {
            // Prototype pattern

            GadgetsContainer newCont = new GadgetsContainer();

            // With copyData each gadget is cloned through its own VirtualClone and added via
            // AddGadget, so the clones get the new container as parent.
            if (copyData)
            {
                foreach (GadgetBase gadget in m_gadgets)
                {
                    newCont.AddGadget(gadget.VirtualClone());
                }
            }
            else
            {
                // Tu sa menia adresy instancii!
                newCont.m_gadgets = this.m_gadgets;
            }

            // Copy attributes
            newCont.m_background_color = m_background_color;
            // The clone keeps the fresh Guid from its constructor; the name backup and event
            // handlers are not carried over.
            newCont.m_hidden = m_hidden;
            newCont.m_panelName = m_panelName;
            newCont.m_parentSchemas = m_parentSchemas;
            newCont.m_stretch = m_stretch;
            newCont.m_bitmapPath = m_bitmapPath;
            // The clone reports its bitmap as loaded whatever the source's flag is.
            newCont.m_bitmapLoaded = true;

            if (Bitmap != null)
            {
                // Bitmap.Clone gives the clone its own image object, so disposing one bitmap
                // leaves the other usable.
                newCont.m_bitmap = (Bitmap)Bitmap.Clone();
            }

            return newCont;
        }

        /// <summary>
        /// Writes a Panel element with Guid, Name and Hidden attributes, then BackgroundImage
        /// (stretch flag, bitmap size or 0 when there is no bitmap, stored path as text),
        /// BackgroundColor, and Objects with each gadget in current list order; LoadFromXML reads
        /// these names back.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("Panel");
            xmlWriter.WriteAttributeString("Guid", m_guid.ToString());
            xmlWriter.WriteAttributeString("Name", m_panelName);
            xmlWriter.WriteAttributeString("Hidden", XmlConvert.ToString(m_hidden));

            xmlWriter.WriteStartElement("BackgroundImage");
            xmlWriter.WriteAttributeString("Stretch", XmlConvert.ToString(m_stretch));
            // Width and Height are written but LoadFromXML does not read them back.
            xmlWriter.WriteAttributeString("Width", XmlConvert.ToString(Bitmap != null ? Bitmap.Width : 0));
            xmlWriter.WriteAttributeString("Height", XmlConvert.ToString(Bitmap != null ? Bitmap.Height : 0));
            xmlWriter.WriteString(m_bitmapPath);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("BackgroundColor");
            m_background_color.SaveToXML(xmlWriter);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Objects");
            foreach (GadgetBase gb in m_gadgets)
            {
                gb.SaveToXML(xmlWriter);
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Gives the same state as the parameterless constructor.
        /// </summary>
        public static GadgetsContainer GetDefaultInstance()
        {
            GadgetsContainer result = new GadgetsContainer();

            return result;
        }

        /// <summary>
        /// Builds a new container from a Panel element; missing Name, Hidden or Guid attributes
        /// leave the constructor defaults in place.
        /// </summary>
        public static GadgetsContainer LoadFromXML(XmlNode panel, SchemasContainer schemas)
        {
            GadgetsContainer gadgetsContainer = new GadgetsContainer();

            if (panel.Attributes["Name"] != null)
            {
                // Goes through the PanelName setter so the header backup is filled as well; no
                // handler is attached yet to receive PanelNameChanged.
                gadgetsContainer.PanelName = panel.Attributes["Name"].Value;
            }

            if (panel.Attributes["Hidden"] != null)
            {
                gadgetsContainer.Hidden = XmlConvert.ToBoolean(panel.Attributes["Hidden"].Value);
            }

            if (panel.Attributes["Guid"] != null)
                gadgetsContainer.m_guid = new Guid(panel.Attributes["Guid"].Value);

            foreach (XmlNode childNode in panel.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "BackgroundImage":
                        gadgetsContainer.m_bitmapPath = childNode.InnerText;

                        // Nacitanie zo zlozky images po aktualnom mene suboru
                        try
                        {
                            // Only the file name of the stored path is kept: a stored path ending
                            // in logo.png is read from images\logo.png under the current working
                            // directory.
                            String filename = Path.GetFileName(childNode.InnerText);
                            String fileFullPath = "";

                            // An empty file name leaves fileFullPath empty, and it is still passed
                            // to LoadBitmap, which decides what that means.
                            if (filename != "")
                            {
                                fileFullPath = Directory.GetCurrentDirectory() + "\\images\\" + filename;

                            }

                            gadgetsContainer.m_bitmapPath = TouchEditImageLoader.LoadBitmap(fileFullPath, ref gadgetsContainer.m_bitmap, ref gadgetsContainer.m_bitmapLoaded);
                        }
                        catch
                        {
                            // A failed image load is reported in a message box and the panel goes
                            // on loading without the image.
                            System.Windows.Forms.MessageBox.Show("Loading background image failed.", "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        // Read after the try block, so the stretch flag is applied even when the
                        // image failed to load.
                        gadgetsContainer.m_stretch = XmlConvert.ToBoolean(childNode.Attributes["Stretch"].Value);
                        break;

                    case "BackgroundColor":
                        gadgetsContainer.m_background_color = TouchEditColor.LoadFromXML(childNode);
                        break;

                    case "Objects":
                        LoadGadgets(childNode, gadgetsContainer);
                        break;

                        // Ak je to neznamy format ignoruj ho
                    default: continue;
                }
            }

            return gadgetsContainer;
        }

        /// <summary>
        /// Turns each child of an Objects element into a gadget by its element name. A gadget whose
        /// loader throws is reported in a message box and skipped, unknown names are skipped
        /// silently, and loading continues with the next element. Each loaded gadget goes through
        /// AddGadget so it is parented and announced.
        /// </summary>
        private static void LoadGadgets(XmlNode objects, GadgetsContainer gadgetsContainer)
        {
            GadgetBase gadget;

            foreach (XmlNode childNode in objects.ChildNodes)
            {
                // Reset per element so a failed or unknown element never adds the gadget from the
                // previous iteration again.
                gadget = null;

                switch (childNode.Name)
                {
                    case "Label":
                        try
                        {
                            gadget = TextGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Label Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    case "Button":
                        try
                        {
                            gadget = ButtonGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Button Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    case "Indicator":
                        try
                        {
                            gadget = IndicatorGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Indicator Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    case "DigitalIndicator":
                        try
                        {
                            gadget = DigitalIndicatorGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Digital Indicator Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    case "AlarmIndicator":
                        try
                        {
                            gadget = AlarmIndicatorGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Alarm Indicator Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    // Matched literally, including the INIT suffix.
                    case "AnalogPlusMinusINIT":
                        try
                        {
                            gadget = AnalogPlusMinusGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Analog Plus Minus Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    case "DigitalSetter":
                        try
                        {
                            gadget = DigitalSetterGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Digital Setter Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    case "TPG":
                        try
                        {
                            gadget = TPGGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid TPG Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    case "Image":
                        try
                        {
                            gadget = ImageGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Image Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    case "Graph":
                        try
                        {
                            gadget = GraphGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Graph Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        break;

                    case "Meter":
                        try
                        {
                            gadget = MeterGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid Meter Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }
                        
                        break;
                    case "ProgressBar":
                        try
                        {
                            gadget = ProgressBarGadget.LoadFromXML(childNode);
                        }
                        catch (Exception)
                        {
                            System.Windows.Forms.MessageBox.Show("Invalid ProgressBar Gadget tags", "JalmeDor HMI Editor", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        }

                        break;
                }


                // null here means an unknown element name or a loader that threw.
                if (gadget != null)
                {
                    gadgetsContainer.AddGadget(gadget);
                }
            }
        }

        /// <summary>
        /// Returns the panel name, so the panel appears under its name wherever it is converted to
        /// text.
        /// </summary>
        public override string ToString()
        {
            return PanelName;
        }

        /// <summary>
        /// True only when every gadget reports stretch as true; an empty panel gives true. Each
        /// gadget must implement IStretch, otherwise the cast throws InvalidCastException.
        /// </summary>
        public bool GetStretch()
        {
            foreach (GadgetBase gb in m_gadgets)
            {
                if (((IStretch)gb).GetStretch() == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the same flag to every gadget, with the same IStretch requirement as GetStretch;
        /// the panel's own Stretch property is left unchanged.
        /// </summary>
        public void SetStretch(bool stretch)
        {
            foreach (GadgetBase gb in m_gadgets)
            {
                ((IStretch)gb).SetStretch(stretch);
            }
        }

        /// <summary>
        /// Enumerates the live list; adding, removing or sorting during a foreach invalidates the
        /// enumerator, and its next step throws.
        /// </summary>
        public IEnumerator<GadgetBase> GetEnumerator()
        {
            return m_gadgets.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_gadgets.GetEnumerator();
        }
    }
}
