using System;
using System.Windows.Forms;
using Janus.Windows.UI;

namespace RALROVO.JalmeDor.SCADA.Prototype.MDIForms
{
    public partial class ProjectForm
    {
        /// <summary>
        /// Writes the project to its file (the project's path and name with the .touch extension).
        /// </summary>
        public void SaveProject()
        {
            m_project.SaveToXML();
            ProjectNotChanged();
        }

        /// <summary>
        /// Offers to save a changed project. The result is true when the user cancels, so that
        /// OnClosing keeps the form open.
        /// </summary>
        public bool CloseProject()
        {
            if (m_project.ProjectChangedFlag)
            {
                switch (MessageBox.Show("Save changes to project '" + m_project.Name + "'?", MainForm.APPLICATION_NAME, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                {
                    case DialogResult.Yes:
                        SaveProject();
                        break;
                    case DialogResult.Cancel:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The web panel export (the pages a platform's web panel shows for the project) is in no
        /// part, so the command reports it as not available.
        /// </summary>
        private void ExportToWeb(string platform)
        {
            MessageBox.Show("Export to " + platform + " is not available.", MainForm.APPLICATION_NAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A double-clicked gadget of the gadget list is put on the active panel, as a copy of the
        /// library's gadget (as a drag from the list does).
        /// </summary>
        private void lvGadgets_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListViewGadgetDescription item = lvGadgets.GetItemAt(e.X, e.Y) as ListViewGadgetDescription;
            if (item != null && m_ActivePanel != null)
            {
                m_ActivePanel.AddAndSelectGadget(item.GadgetDescription.FactoryGadget.VirtualClone());
            }
        }

        // While a property grid has the focus, the edit commands (cut, copy, paste, delete) are
        // off, so that their keys edit the grid's value and not the panel's gadgets.
        private void pgExistingGadgetProp_Enter(object sender, EventArgs e)
        {
            EnableEditCommands(false);
        }

        private void pgExistingGadgetProp_Leave(object sender, EventArgs e)
        {
            EnableEditCommands(true);
        }

        private void pgValueContainer_Enter(object sender, EventArgs e)
        {
            EnableEditCommands(false);
        }

        private void pgValueContainer_Leave(object sender, EventArgs e)
        {
            EnableEditCommands(true);
        }

        private void EnableEditCommands(bool enable)
        {
            InheritableBoolean enabled = enable ? InheritableBoolean.True : InheritableBoolean.False;
            cmCut.Enabled = enabled;
            cmCopy.Enabled = enabled;
            cmPaste.Enabled = enabled;
            cmDelete.Enabled = enabled;
        }
    }
}
