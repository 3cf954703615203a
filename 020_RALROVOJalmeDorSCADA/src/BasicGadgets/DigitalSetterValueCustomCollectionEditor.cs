/*
 * Collection editor for a DigitalSetterGadget's list of DigitalSetterValue items. EditValue must
 * run first because it records the gadget that every later override uses. When the editing form is
 * created, the editor saves clones of the current values and sets the numbering counter. New items
 * are numbered from that counter, and removed items are taken out of the gadget's list. Cancelling
 * puts the saved clones back in place of the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class DigitalSetterValueCustomCollectionEditor : CollectionEditor
    {
        /// <summary>
        /// Next number for a new item; set to the item count when the form is created and increased
        /// by each CreateInstance.
        /// </summary>
        private int indexer;
        DigitalSetterGadget m_parrentGadget;
        /// <summary>
        /// Clones saved when the form is created; CancelChanges installs them as the gadget's list.
        /// </summary>
        List<DigitalSetterValue> m_backupedValues;
        System.ComponentModel.PropertyDescriptor m_propertyDescriptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalSetterValueCustomCollectionEditor"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public DigitalSetterValueCustomCollectionEditor(Type type) : base(type)
        {
        }

        /// <summary>
        /// Destroys the instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        protected override void DestroyInstance(object instance)
        {
            base.DestroyInstance(instance);

            // The item is removed from the gadget's own list, and the gadget is told about the
            // change.
            m_parrentGadget.DigitalSetterValues.Remove((DigitalSetterValue)instance);
            m_parrentGadget.DigitalSetterValueChanged(null);
        }

        /// <summary>
        /// Creates a new item of the given type.
        /// </summary>
        /// <param name="itemType">Type of the item.</param>
        /// <returns></returns>
        protected override object CreateInstance(Type itemType)
        {

            if (itemType == typeof(DigitalSetterValue))
            {
                DigitalSetterValue dv = new DigitalSetterValue(m_parrentGadget);
                // With three existing values the counter starts at 3, so the first new item gets
                // the text "state3" and the value 3, and the counter moves on to 4.
                dv.Text = "state" + indexer.ToString();
                dv.Value = indexer++;
                dv.VisualAttributes.BackgroundColor = new TouchEditColor(System.Drawing.Color.Silver);
                dv.VisualAttributes.Font = new System.Drawing.Font("Arial", 9, System.Drawing.GraphicsUnit.Pixel);
                // Wired so that later edits to this item reach the gadget.
                dv.ValueChanged += new DigitalSetterValue.DigitalSetterValueChangedEventHandler(m_parrentGadget.DigitalSetterValueChanged);


                m_parrentGadget.DigitalSetterValueChanged(null);
                return dv;
            }
            return base.CreateInstance(itemType);
        }

        /// <summary>
        /// Creates the collection form.
        /// </summary>
        /// <returns></returns>
        protected override CollectionForm CreateCollectionForm()
        {
            // Counting from the current size keeps new numbers after the existing ones.
            indexer = m_parrentGadget.DigitalSetterValues.Count;
            m_backupedValues = new List<DigitalSetterValue>();
            DigitalSetterValue dsv;

            foreach (DigitalSetterValue cq in m_parrentGadget.DigitalSetterValues)
            {
                // Each backup is a clone wired to the gadget's handler, so restored values still
                // report their changes after a cancel.
                dsv = cq.VirtualClone();
                dsv.ValueChanged += new DigitalSetterValue.DigitalSetterValueChangedEventHandler(m_parrentGadget.DigitalSetterValueChanged);
                m_backupedValues.Add(dsv);
            }

            return base.CreateCollectionForm();
        }

        /// <summary>
        /// Edits the value.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="provider">The provider.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            m_propertyDescriptor = context.PropertyDescriptor;
            // The cast gives null if the edited object is not a DigitalSetterGadget, and the other
            // overrides use this field directly.
            m_parrentGadget = context.Instance as DigitalSetterGadget;

            return base.EditValue(context, provider, value);
        }

        protected override void CancelChanges()
        {
            // The gadget's list is replaced with the backups, and the gadget is told to refresh
            // before the base cancel runs.
            m_parrentGadget.DigitalSetterValues = m_backupedValues;
            m_parrentGadget.GadgetChanged();
            base.CancelChanges();
        }
    }
}
