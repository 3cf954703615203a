/*
 * Lets the property grid edit a graph gadget's line list, giving each new line the next colour
 * from a fixed 16-colour palette and restoring a cloned snapshot on cancel. EditValue records the
 * gadget, then the base class builds the form. Building the form fills the palette and takes the
 * snapshot and the starting index, and CreateInstance and CancelChanges read those fields
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class GraphValueValueCustomCollectionEditor : CollectionEditor
    {
        #region Members
        private int indexer;
        private GraphGadget m_parrentGadget;
        private List<AccessoryClasses.GraphValue> m_backupedValues;
        #endregion Private Members

        #region Accesors

        /// <summary>
        /// Filled in CreateCollectionForm; CreateInstance indexes into it, so it is only ready once
        /// the form has been built.
        /// </summary>
        private Color[] m_defaultColors;
        private void SetDefaultColors()
        {
            m_defaultColors = new Color[16];
            m_defaultColors[0] = Color.Blue;
            m_defaultColors[1] = Color.Red;
            m_defaultColors[2] = Color.Green;
            m_defaultColors[3] = Color.Magenta;
            m_defaultColors[4] = Color.Turquoise;
            m_defaultColors[5] = Color.Yellow;
            m_defaultColors[6] = Color.BlanchedAlmond;
            m_defaultColors[7] = Color.DarkGoldenrod;
            m_defaultColors[8] = Color.Firebrick;
            m_defaultColors[9] = Color.DimGray;
            m_defaultColors[10] = Color.GhostWhite;
            m_defaultColors[11] = Color.Brown;
            m_defaultColors[12] = Color.BurlyWood;
            m_defaultColors[13] = Color.ForestGreen;
            m_defaultColors[14] = Color.Gray;
            m_defaultColors[15] = Color.LemonChiffon;
        }
        #endregion Accesors

        public GraphValueValueCustomCollectionEditor(Type type)
            : base(type)
        {

        }

        /// <summary>
        /// The colour index starts at the line count, grows by one for each new line and wraps at
        /// 16. With 17 existing lines, the first new line gets index 1, Red, and the next gets
        /// Green. A new line also takes the counter's variable selector dialog when one is set.
        /// </summary>
        protected override object CreateInstance(Type itemType)
        {
            if (itemType == typeof(AccessoryClasses.GraphValue))
            {
                AccessoryClasses.GraphValue lr = new AccessoryClasses.GraphValue(m_parrentGadget);
                lr.Color = m_defaultColors[indexer++ % 16];
                if (m_parrentGadget.Counter.VariableSelectorDialog != null)
                {
                    lr.AttachedValue.VariableSelectorDialog = m_parrentGadget.Counter.VariableSelectorDialog;
                }
                return lr;
            }
            else
            {
                return base.CreateInstance(itemType);
            }
        }

        protected override CollectionEditor.CollectionForm CreateCollectionForm()
        {
            indexer = m_parrentGadget.GraphValues.Count ;
            m_backupedValues = new List<AccessoryClasses.GraphValue>();
            SetDefaultColors();

            foreach (AccessoryClasses.GraphValue a in m_parrentGadget.GraphValues)
            {
                m_backupedValues.Add(a.VirtualClone(m_parrentGadget));
            }
            return base.CreateCollectionForm();

        }

        public override object EditValue(ITypeDescriptorContext context,
                    IServiceProvider provider, object value)
        {
            GraphGadget gg = context.Instance as GraphGadget;
            m_parrentGadget = gg;
            return base.EditValue(context, provider, value);
        }

        /// <summary>
        /// Replaces the gadget's list with the snapshot clones and has the gadget refresh before
        /// the base undo runs.
        /// </summary>
        protected override void CancelChanges()
        {
            m_parrentGadget.GraphValues = m_backupedValues;
            m_parrentGadget.GadgetChanged();
            base.CancelChanges();
        }

   

    }
}
