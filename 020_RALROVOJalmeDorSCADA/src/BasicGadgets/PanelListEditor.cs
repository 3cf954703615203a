/*
 * Dropdown editor that lets the user pick one of the project's panels as a PanelLink. On each edit
 * it walks from the edited gadget to its container and on to the SchemasContainer, then builds a
 * PanelLink for every panel after a placeholder entry. It returns the clicked link, or keeps the
 * old value when nothing is chosen.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.BasicGadgets
{
    public class PanelListEditor : UITypeEditor
    {
        private IWindowsFormsEditorService edSvc = null;
        private PanelLink[] m_panels;
        
        private ListBox m_listBox = new ListBox();

        public PanelListEditor()
        {
            m_listBox.BorderStyle = BorderStyle.None;
            m_listBox.Click += new EventHandler(m_listBox_Click);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The edited object must be a GadgetBase whose ParentContainer already belongs to a
            // SchemasContainer; otherwise this line throws NullReferenceException.
            var schemasContainer = (context.Instance as Application.Shared.Gadgets.GadgetBase).ParentContainer.ParentSchemas;

            // One extra slot holds the placeholder at index 0, so three panels give four entries,
            // with the panels in slots 1 to 3. The links are built anew on each edit, so each one
            // copies its panel's name and ID at that moment.
            m_panels = new PanelLink[schemasContainer.Count + 1];
            m_panels[0] = PanelLink.GetDefaultInstance();
            int i = 1;
            foreach (Application.Shared.Gadgets.GadgetsContainer gc in schemasContainer)
            {
                m_panels[i] = new PanelLink(gc);
                i++;
            }
            
            m_listBox.Items.Clear();
            m_listBox.Items.AddRange(m_panels);
            // Shows ten rows at a time; a longer list scrolls.
            m_listBox.Height = m_listBox.ItemHeight * 10;
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            
            
            if (edSvc != null)
            {
                edSvc.DropDownControl(m_listBox);
                try
                {
                    // If nothing was picked, SelectedItem is null and the value stays as it was.
                    if (m_listBox.SelectedItem != null)
                        value = (PanelLink)m_listBox.SelectedItem;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    value = value.ToString();
                }
                catch
                {
                }
            }
            return value;
        }

        private void m_listBox_Click(object sender, EventArgs e)
        {
            // Any click closes the dropdown and ends the DropDownControl call in EditValue.
            edSvc.CloseDropDown();
        }
    }
}
