/*
 * Owns the ordered list of panels (GadgetsContainer objects) of a project and applies work across
 * all of them: XML saving and loading, stretch settings, cloning and counting. Add links each
 * panel back to this container and subscribes to its GadgetAddedEvent, so a gadget added to any
 * panel is raised again from this container's own GadgetAddedEvent. The ICustomTypeDescriptor
 * members answer for the inner list but replace its properties with one
 * SchemaCollectionPropertyDescriptor per panel, so a PropertyGrid shows the panels as numbered
 * rows.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;
using System.Windows.Forms;
using System.ComponentModel;
using RALROVO.JalmeDor.SCADA.Application.Shared.Schemas.PropertyGridImplementation;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Schemas
{
    public class SchemasContainer : IEnumerable<GadgetsContainer>, ICustomTypeDescriptor
    {
        /// <summary>
        /// Panel list in display and save order. Schemas returns this same list, so code that adds
        /// through it skips the ParentSchemas link and event wiring that Add does.
        /// </summary>
        List<GadgetsContainer> m_schemas;
        TouchEditProject m_parent_project;

        public event GadgetAddedEventHandler GadgetAddedEvent;

        public int Count //не видно из PropertyGrid'а
        {
            get
            {
                return m_schemas.Count;
            }
        }

        public GadgetsContainer this[int index]//не видно из PropertyGrid'а
        {
            get
            {
                return m_schemas[index];
            }
        }
        
        public List<GadgetsContainer> Schemas
        {
            get
            {
                return m_schemas;
            }
        }

        public SchemasContainer()
        {
            m_schemas = new List<GadgetsContainer>();
        }

        /// <summary>
        /// Cсылка на проект
        /// </summary>
        [Browsable(false)]
        public TouchEditProject ParentProject
        {
            get
            {
                return m_parent_project;
            }
            set
            {
                m_parent_project = value;
            }
        }

        /// <summary>Определяет кол-во панелей за исключением панели с именем #HeaderPanel#</summary>
        /// <returns></returns>
        public int GetPanelsCountWithoutHeaderPanels()
        {
            // Counts panels whose name is not exactly "#HeaderPanel#". The comparison is ordinal
            // and case-sensitive, so panels named Main, #HeaderPanel# and Pumps give 2.
            int count = 0;
            foreach (GadgetsContainer gg in this)
            {
                if (gg.PanelName != "#HeaderPanel#")
                {
                    count++;
                }
            }
            return count;
        }

        void GadgetAdded(GadgetBase gb)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (GadgetAddedEvent != null)
            {
                GadgetAddedEvent(gb);
            }
        }

        /// <summary>
        /// Duplicates are not checked: adding the same panel twice lists it twice and subscribes
        /// the handler twice, so each gadget added to it is reported twice.
        /// </summary>
        public void Add(GadgetsContainer gadgets)
        {
            m_schemas.Add(gadgets);
            gadgets.ParentSchemas = this;

            gadgets.GadgetAddedEvent += new GadgetAddedEventHandler(gadgets_GadgetAddedEvent);
        }

        void gadgets_GadgetAddedEvent(GadgetBase addedGadget)
        {
            GadgetAdded(addedGadget);
        }

        /// <summary>
        /// Removes only the first matching entry; the ParentSchemas link and the event subscription
        /// made by Add are left as they are.
        /// </summary>
        public void Remove(GadgetsContainer gadgets)
        {
            m_schemas.Remove(gadgets);
        }


        public void ClearAll()
        {
            m_schemas.Clear();
        }
        
        public void SaveToXML(System.Xml.XmlWriter xmlWriter)
        {
            // Every panel is written in list order inside one TouchScreenObjects element, and
            // LoadFromXML receives that element back as its node.
            xmlWriter.WriteStartElement("TouchScreenObjects");//root element of all below schemas
            foreach (GadgetsContainer schema in m_schemas)
            {
                schema.SaveToXML(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }


        public static SchemasContainer LoadFromXML(System.Xml.XmlNode touchScreenObjects)
        {
            SchemasContainer result = new SchemasContainer();
            GadgetsContainer gc;
            // Every child node becomes a panel, in document order. The new container is passed to
            // GadgetsContainer.LoadFromXML before the panel is added to it.
            foreach (System.Xml.XmlNode node in touchScreenObjects.ChildNodes)
            {
                gc = GadgetsContainer.LoadFromXML(node, result);
                result.Add(gc);
            }
            return result;
        }

        public bool GetStretch()
        {
            // Returns true only if every panel reports stretch. The first panel that does not ends
            // the loop with false, and an empty container gives true.
            foreach (GadgetsContainer gc in m_schemas)
            {
                if (!gc.GetStretch())
                {
                    return false;
                }
            }
            return true;
        }

        public void SetStretch(bool stretch)
        {
            // Passes the same setting to every panel; whether a panel actually changes is up to
            // its own SetStretch.
            foreach (GadgetsContainer gc in m_schemas)
            {
                gc.SetStretch(stretch);
            }

        }

        public SchemasContainer VirtualClone()
        {
            // Each panel is cloned with VirtualClone(true) and added through Add, so the clone's
            // panels point to the clone and forward their gadget events to it. ParentProject and
            // this container's event subscribers are not carried over.
            SchemasContainer clone = new SchemasContainer();
            foreach (GadgetsContainer gc in m_schemas)
            {
                clone.Add(gc.VirtualClone(true));
            }
            return clone;
        }

        #region IEnumerable<GadgetsContainer> Members

        public IEnumerator<GadgetsContainer> GetEnumerator()
        {
            return m_schemas.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_schemas.GetEnumerator();
        }

        #endregion

        #region ICustomTypeDescriptor Members

        public string GetClassName()
        {
            // The descriptor members answer for the inner list, and passing true tells
            // TypeDescriptor not to consult a custom type descriptor for it.
            return TypeDescriptor.GetClassName(m_schemas, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(m_schemas, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(m_schemas, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(m_schemas, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(m_schemas, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(m_schemas, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(m_schemas, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(m_schemas, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(m_schemas, true);
        }

        /// <summary>
        /// The grid is told that the inner list owns every row, whatever descriptor is passed.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return m_schemas;
        }

        /// <summary>
        /// Attribute filters are ignored, so the grid gets the same per-panel rows either way.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        /// <summary>
        /// Builds a fresh collection on every call, with one descriptor per panel index: three
        /// panels give rows for indexes 0, 1 and 2, and an empty container gives no rows.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            // Create a collection object to hold property descriptors.
            PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);

            // Iterate the list of schemas.
            for (int i = 0; i < m_schemas.Count; i++)
            {
                // Create a property descriptor for the schema item and add
                // to the property descriptor collection.
                SchemaCollectionPropertyDescriptor spd = new SchemaCollectionPropertyDescriptor(m_schemas, i);
                pds.Add(spd);
            }
            return pds;
        }
        #endregion
    }
}
