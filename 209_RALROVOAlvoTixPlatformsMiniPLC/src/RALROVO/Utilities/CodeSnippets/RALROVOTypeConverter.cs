using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RALROVO.Utilities.CodeSnippets
{
    /// <summary>
    /// Example of use:
    /// 
    /// [TypeConverter(typeof(RALROVOTypeConverter))]   
    ///     public class PropertiesSorterDemo
    /// {
    /// [PropertyOrder(1)]
    ///   public int Property2 {get{return m_property2;} set{m_property2 = value;}}
    /// 
    /// [PropertyOrder(3)]
    ///   public int Property1 {get{return m_property1;} set{m_property1 = value;}}
    ///
    /// [PropertyOrder(5)]
    ///   public int Property3 {get{return m_property3;} set{m_property3 = value;}}
    /// 
    /// public PropertiesSorterDemo()
    /// {
    /// }
    /// private int m_property1;
    /// private int m_property2;
    /// private int m_property3;
    /// }
    /// </summary>
    public class RALROVOTypeConverter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// Shows properties in PropertyOrder order and then by name. A property with no attribute
        /// gets order 0, so it sorts before any positive order. For example, orders {3, none, 1}
        /// come out as none, 1, 3.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes) 
        { 
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
            List<PropertyOrderPair> orderedProperties = new List<PropertyOrderPair>();

            foreach ( PropertyDescriptor pd in pdc ) 
            {
                Attribute attr = pd.Attributes[typeof(PropertyOrderAttribute)];

                if ( attr != null )
                {
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attr;
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, poa.Order));
                }
                else
                {
                    orderedProperties.Add(new PropertyOrderPair(pd.Name,0));
                }
            }

            orderedProperties.Sort();
            {
                List<string> propertyNamesList = new List<string>();
                foreach ( PropertyOrderPair pop in orderedProperties ) 
                {
                    propertyNamesList.Add(pop.Name);
                }

                // Sorting by the name array gives the sorted order for the names that are listed.
                return pdc.Sort(propertyNamesList.ToArray());
            }
        }


        internal class PropertyOrderPair : IComparable 
        {
            private int m_order;
            private string m_name;

            public string Name { get{return m_name;} }
            public PropertyOrderPair(string name, int order) 
            {
                m_order = order;
                m_name = name;
            }
            /// <summary>
            /// Sorts ascending by order, then by culture-sensitive name comparison. Casting to
            /// another type throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) 
            {
                int otherOrder = ((PropertyOrderPair)obj).m_order;
                if ( otherOrder == m_order ) 
                {
                    string otherName = ((PropertyOrderPair)obj).m_name;
                    return String.Compare(m_name, otherName);
                }
                else if ( otherOrder > m_order ) 
                {
                    return -1;
                }
                return 1;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        private int m_order;

        public PropertyOrderAttribute(int order)
        {
            m_order = order;
        }

        public int Order
        {
            get
            {
                return m_order;
            }
        }
    }
}
