using System;

namespace RALROVO.Utilities.CodeSnippets
{
    /// <summary>
    /// PropertyOrderAttribute class
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        /// <summary>
        /// order index
        /// </summary>
        private int m_order;

        /// <summary>
        /// Construct and initialize an PropertyOrderAttribute instance.
        /// </summary> 
        public PropertyOrderAttribute(int order)
            : base()
        {
            m_order = order;
        }

        /// <summary>
        /// Order Value
        /// </summary>
        public int Order
        {
            get { return m_order; }
        }
    }
}
