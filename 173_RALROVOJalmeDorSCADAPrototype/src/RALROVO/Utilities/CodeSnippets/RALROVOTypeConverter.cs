using System.ComponentModel;
using System;
using System.Collections.Generic;

namespace RALROVO.Utilities.CodeSnippets
{
    /// <summary>
    /// Expands an object in the property grid and lists its properties sorted by
    /// PropertyOrderAttribute, then by name.
    /// </summary>
    public class RALROVOTypeConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Indicates whether this object supports properties using the 
        ///     specified context.
        /// </summary>
        /// <param name="context">
        /// An System.ComponentModel.ITypeDescriptorContext that provides a 
        ///     format context.
        /// </param>
        /// <returns>
        /// true if System.ComponentModel.TypeConverter.GetProperties(System.Object) 
        ///     should be called to find the properties of this 
        ///     object; otherwise, false.
        /// </returns>
        public override bool GetPropertiesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returns a collection of properties for the type of array specified 
        ///     by the value parameter, using the specified context and 
        ///     attributes.
        /// </summary>
        /// <param name="context">
        /// An System.ComponentModel.ITypeDescriptorContext that provides a 
        ///     format context.
        /// </param>
        /// <param name="value">
        /// An System.Object that specifies the type of array for which 
        ///     to get properties.
        /// </param>
        /// <param name="attributes">
        /// An array of type System.Attribute that is used as a filter.
        /// </param>
        /// <returns>
        /// A System.ComponentModel.PropertyDescriptorCollection with the 
        ///     properties that are exposed for this data type, or a null 
        ///     reference (Nothing in Visual Basic) if there are no 
        ///     properties.
        /// </returns>
        public override PropertyDescriptorCollection GetProperties(
            ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(
                value, attributes);
            List<PropertyOrderPair> orderedProperties = 
                new List<PropertyOrderPair>();
            foreach (PropertyDescriptor pd in pdc)
            {
                // A property without PropertyOrderAttribute gets order 0, so it sorts among the
                // ordered ones and ahead of any positive order.
                Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (attribute != null)
                {
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute;
                    orderedProperties.Add(new PropertyOrderPair(
                        pd.Name, poa.Order));
                }
                else
                {
                    orderedProperties.Add(new PropertyOrderPair(pd.Name, 0));
                }
            }
            // Sorts by order value, and on equal order by name using String.Compare with the
            // current culture.
            orderedProperties.Sort();
            List<string> stringList = new List<string>();
            foreach (PropertyOrderPair pop in orderedProperties)
            {
                stringList.Add(pop.Name);
            }

            // Sorting by the name list reorders the descriptors, and the grid shows them in this
            // order.
            return pdc.Sort(stringList.ToArray());
        }

        /// <summary>
        /// The PropertyOrderPair class holds the property name and the 
        ///     property order value.
        /// </summary>
        internal class PropertyOrderPair : IComparable
        {
            /// <summary>
            ///  Define a private instance of type Integer. 
            /// </summary>
            private int m_order;

            /// <summary>
            ///  Define a private instance of type String. 
            /// </summary>
            private string m_name;

            /// <summary>
            ///  Get a read only property of type String. 
            /// </summary>
            /// <value>Name</value>
            /// <returns>Property name</returns>
            public string Name
            {
                get
                {
                    return m_name;
                }
            }

            /// <summary>
            /// Constructor of type PropertyOrderPair(PropertyOrderPair.cs) 
            ///     programs should call to construct new instance.
            /// </summary>
            /// <param name="name"> Member name that exposes to the client.</param>
            /// <param name="order"> The order attribute of the member.</param>
            public PropertyOrderPair(string name, int order)
            {
                m_order = order;
                m_name = name;
            }

            /// <summary>
            /// Compares the current instance with another object of the same type.
            /// </summary>
            /// <param name="obj">An object to compare with this instance.</param>
            /// <returns>A 32-bit signed integer that indicates the relative order of the 
            ///     comparands.</returns>
            public int CompareTo(object obj)
            {
                // Casts without a check, so comparing against anything other than a
                // PropertyOrderPair throws InvalidCastException.
                int otherOrder = ((PropertyOrderPair)obj).m_order;
                if (otherOrder == this.m_order)
                {
                    String otherName = ((PropertyOrderPair)obj).m_name;
                    return (String.Compare(this.m_name, otherName));
                }
                else if (otherOrder > this.m_order)
                    return (-1);
                return (1);
            }
        }
    }
}
