/*
 * Describes an LCD menu as a tree of gadgets and persists it under its own LCD namespace rather
 * than the HMI one used elsewhere. LcdMenu holds the backlight delay, the scroll speed and the
 * top-level gadget list; each LcdMenuGadget holds sub-gadgets, so reading and writing recurse
 * through SubItems. Lists are read as abstract objects filtered to gadgets, but written with
 * WriteListOfObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData.MenuModel
{
    /// <summary>
    /// Subclasses supply DefaultName and can extend ReadFrom and WriteTo; the base handles only the
    /// sub-item tree.
    /// </summary>
    public abstract class LcdMenuGadget : IRalrovoSerializable
    {
        public List<LcdMenuGadget> SubItems { get; set; }

        public LcdMenuGadget()
        {
            SubItems = new List<LcdMenuGadget>();
        }

        public const string XML_ELEMENT_subItems = "subItems";
        protected const string XML_ELEMENT_text = "text";
        protected const string XML_ELEMENT_stringFormat = "stringFormat";
        protected const string XML_ELEMENT_valueStateMappings = "valueStateMappings";
        protected const string XML_ELEMENT_variable = "variable";

        public abstract string DefaultName { get; }

        public virtual Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public virtual void ReadFrom(IReader reader)
        {
            // read sub items
            var objs = reader.ReadListOfAbstractObjects("http://lcd.example/xml/lcd", XML_ELEMENT_subItems);
            // SubItems is replaced only when at least one gadget was read. Otherwise the existing
            // list is kept, which on a new gadget is the empty list from the constructor.
            if (objs != null && objs.OfType<LcdMenuGadget>().Any())
            {
                SubItems = objs.OfType<LcdMenuGadget>().ToList();
            }
        }

        public virtual void WriteTo(IWriter writer)
        {
            // Null or empty sub-item lists are skipped, so leaf gadgets write no subItems element.
            if (SubItems != null && SubItems.Count > 0)
            {
                writer.WriteListOfObjects("http://lcd.example/xml/lcd", XML_ELEMENT_subItems, SubItems);
            }
        }
    }

    public class LcdMenu : IRalrovoSerializable
    {
        public int BacklightDelay { get; set; }
        public int ScrollSpeed { get; set; }

        public List<LcdMenuGadget> Menu { get; set; }

        public LcdMenu()
        {
            BacklightDelay = DEFAULT_BacklightDelay;
            ScrollSpeed = DEFAULT_ScrollSpeed;
            Menu = new List<LcdMenuGadget>();
        }

        public const string XML_ELEMENT_menu = "menu";
        public const string XML_ELEMENT_lcdMenu = "lcdMenu";
        public const string XML_ELEMENT_backlightDelay = "backlightDelay";
        public const string XML_ELEMENT_scrollSpeed = "scrollSpeed";
        /// <summary>
        /// Used both by the constructor and as the fallback values passed to ReadValueAsElement in
        /// ReadFrom.
        /// </summary>
        public const int DEFAULT_BacklightDelay = 30;
        public const int DEFAULT_ScrollSpeed = 5;

        public string DefaultName => XML_ELEMENT_lcdMenu;

        /// <summary>
        /// Returns Guid.Empty rather than looking up a SerializationGuid attribute; this class
        /// carries none.
        /// </summary>
        public Guid TypeId => Guid.Empty;

        public void ReadFrom(IReader reader)
        {
            BacklightDelay = reader.ReadValueAsElement<int>("http://lcd.example/xml/lcd", XML_ELEMENT_backlightDelay, DEFAULT_BacklightDelay);
            ScrollSpeed = reader.ReadValueAsElement<int>("http://lcd.example/xml/lcd", XML_ELEMENT_scrollSpeed, DEFAULT_ScrollSpeed);
            // Unlike SubItems in the gadget base, Menu is always replaced, and read objects that
            // are not gadgets are dropped.
            Menu = reader.ReadListOfAbstractObjects("http://lcd.example/xml/lcd", XML_ELEMENT_menu).OfType<LcdMenuGadget>().ToList();
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement<int>("http://lcd.example/xml/lcd", XML_ELEMENT_backlightDelay, BacklightDelay);
            writer.WriteValueAsElement<int>("http://lcd.example/xml/lcd", XML_ELEMENT_scrollSpeed, ScrollSpeed);
            // An empty or null menu writes no menu element; both numeric settings are always
            // written.
            if (Menu != null && Menu.Count > 0)
            {
                writer.WriteListOfObjects("http://lcd.example/xml/lcd", XML_ELEMENT_menu, Menu);
            }
        }
    }
}
