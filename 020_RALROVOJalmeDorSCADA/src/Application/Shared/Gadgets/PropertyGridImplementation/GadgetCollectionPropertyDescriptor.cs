/*
 * Exposes one element of a gadget list as a read-only pseudo-property, so a PropertyGrid can show
 * each gadget as its own row. Each descriptor stores the shared list and its index. The name is
 * "#" plus the index, and the label is the gadget's ToString. GetValue and PropertyType read the
 * list at that index each time they are called, so they follow later changes to the list.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;
using System.ComponentModel;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.PropertyGridImplementation
{
    class GadgetCollectionPropertyDescriptor : PropertyDescriptor
    {
        List<GadgetBase> m_gadgets;
        /// <summary>
        /// Position in m_gadgets that this descriptor stands for; the only constructor sets it, so
        /// the -1 initializer is always overwritten.
        /// </summary>
        int index = -1;

        public GadgetCollectionPropertyDescriptor(List<GadgetBase> gadgets, int index)
            : base("#" + index.ToString(), null)//name is "#"+index //,null - without atributes
        {
            this.m_gadgets = gadgets;
            this.index = index;
        }
        public override AttributeCollection Attributes
        {
            // No attributes to return.
            get { return new AttributeCollection(null); }
        }

        public override bool CanResetValue(object component)
        {
            return true;
        }

        public override Type ComponentType
        {
            // The type of the gadget list itself.
            get { return m_gadgets.GetType(); }

        }

        public override string DisplayName
        {
            // Return the gadget's tag as the name to display in
            // the PropertyGrid.
            get
            {
                // Guards against the list having shrunk since the descriptor was made: index 3
                // with a list of 3 gadgets shows "error" instead of throwing.
                if (index < m_gadgets.Count)
                {
                    GadgetBase t = m_gadgets[index];
                    return t.ToString();//выводится на английском
                }
                return "error";
            }
        }

        /// <summary>
        /// The component argument is ignored and the value comes from the shared list; an index
        /// past its end throws ArgumentOutOfRangeException.
        /// </summary>
        public override object GetValue(object component)
        {
            return m_gadgets[index];
        }

        public override bool IsReadOnly
        {
            // Read-only, so that SetValue is not invoked.
            get { return true; }
        }

        public override string Name
        {
            get { return "#" + index.ToString(); }
        }

        public override Type PropertyType
        {
            // The row's type is the runtime type of the gadget now at the index, so different rows
            // can report different gadget classes.
            get { return m_gadgets[index].GetType(); }
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        public override void SetValue(object component, object value)
        {
        }
    }
}
