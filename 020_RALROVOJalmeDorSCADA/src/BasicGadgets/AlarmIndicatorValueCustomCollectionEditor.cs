/*
 * Lets the property grid edit an alarm indicator gadget's list of values, creating new entries
 * owned by that gadget and restoring a cloned snapshot when the edit is cancelled. EditValue
 * records the gadget being edited, then the base class builds the form. CreateCollectionForm takes
 * the snapshot and the starting index, and CreateInstance and CancelChanges read those fields
 * afterwards.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class AlarmIndicatorValueCustomCollectionEditor: CollectionEditor 
    {
        #region Members
        private int indexer;
        private AlarmIndicatorGadget m_parrentGadget;
        private List<AccessoryClasses.AlarmIndicatorValue> m_backupedValues;
        #endregion Members
        public AlarmIndicatorValueCustomCollectionEditor(Type type)
              : base(type)
        {
        }

        /// <summary>
        /// A new value gets the gadget as owner and a text built from the count taken at form
        /// creation, so with three existing values a new one reads "state3".
        /// </summary>
        protected override object CreateInstance(Type itemType)
        {
            if (itemType == typeof(AccessoryClasses .AlarmIndicatorValue))
            {
                AccessoryClasses.AlarmIndicatorValue lr = new AccessoryClasses.AlarmIndicatorValue(m_parrentGadget);
                lr.Text = "state" + indexer;
                
                return lr ;
            }
            else
            {
                return base.CreateInstance(itemType);
            }
        }

        protected override CollectionEditor.CollectionForm CreateCollectionForm()
        {
            indexer = m_parrentGadget.AlarmIndicatorValues.Count;
            m_backupedValues = new List<AccessoryClasses.AlarmIndicatorValue>();
            foreach (AccessoryClasses.AlarmIndicatorValue a in m_parrentGadget.AlarmIndicatorValues)
            {
                m_backupedValues.Add(a.VirtualClone(m_parrentGadget));
            }
            return base.CreateCollectionForm();
        }


        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
                    IServiceProvider provider, object value)
        {
            m_parrentGadget = context.Instance as AlarmIndicatorGadget;
            return base.EditValue(context, provider, value);
        }


        /// <summary>
        /// Puts the cloned snapshot back on the gadget as its whole list and has the gadget refresh
        /// before the base undo runs.
        /// </summary>
        protected override void CancelChanges()
        {
            m_parrentGadget.AlarmIndicatorValues = m_backupedValues;
            m_parrentGadget.GadgetChanged();
            base.CancelChanges();
        }

    }
}
