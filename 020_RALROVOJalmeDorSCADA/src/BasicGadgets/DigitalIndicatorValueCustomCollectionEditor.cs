/*
 * Edits a digital indicator gadget's state list in the property grid collection editor. EditValue
 * records the parent gadget and, for a DigitalIndicatorGadget, its variable selector dialog before
 * the base editor runs. CreateCollectionForm snapshots clones of the current states, and
 * CreateInstance makes numbered new states. CancelChanges puts the snapshot back and notifies the
 * gadget.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using RALROVO.JalmeDor.SCADA.BasicGadgets.AccessoryClasses;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class DigitalIndicatorValueCustomCollectionEditor : CollectionEditor
    {
        /// <summary>
        /// Number for the next new state; reset to the existing count when a form is created.
        /// </summary>
        private int indexer = 0;
        private IDigitalIndicatorValuesParrentGadget m_parrentGadget;
        private VariableSelectorDialog mVariableSelectorDialog;

        private List<DigitalIndicatorValue> m_backupedValues;
        
        
        public DigitalIndicatorValueCustomCollectionEditor(Type type)
            : base(type)
        {
            mVariableSelectorDialog = null;

        }

        protected override object CreateInstance(Type itemType)
        {
            if (itemType == typeof(DigitalIndicatorValue))
            {
                DigitalIndicatorValue newValue = new DigitalIndicatorValue(m_parrentGadget);
                
                // With three existing states, for example, the next new ones are state3 with Value
                // 3, then state4 with Value 4.
                newValue.Text = "state" + indexer.ToString();
                newValue.Value = indexer++;
                // New states share the gadget's variable selector dialog.
                newValue.VariableToShow.VariableSelectorDialog = this.mVariableSelectorDialog;
                
                return newValue;
            }
            return base.CreateInstance(itemType);
        }

        protected override CollectionForm CreateCollectionForm()
        {
            indexer = m_parrentGadget.DigitalIndicatorValues.Count;

            m_backupedValues = new List<DigitalIndicatorValue>();
            foreach (DigitalIndicatorValue curValue in m_parrentGadget.DigitalIndicatorValues)
            {
                // Clones rather than references, so edits made in the form do not alter the
                // backup.
                m_backupedValues.Add(curValue.VirtualClone(m_parrentGadget));
            }

            return base.CreateCollectionForm();
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Captured before base.EditValue, which creates the form and the items that read it.
            m_parrentGadget = context.Instance as IDigitalIndicatorValuesParrentGadget;
            
            if (context.Instance != null && context.Instance is DigitalIndicatorGadget)
            {
                mVariableSelectorDialog = (context.Instance as DigitalIndicatorGadget).AttachedValue.VariableSelectorDialog;
            }            

            return base.EditValue(context, provider, value);
        }

        protected override void CancelChanges()
        {
            // Restores the pre-edit list and tells the gadget its contents changed.
            m_parrentGadget.DigitalIndicatorValues = m_backupedValues;
            m_parrentGadget.ParrentGadgetChanged();
            base.CancelChanges();
        }

    }
}
