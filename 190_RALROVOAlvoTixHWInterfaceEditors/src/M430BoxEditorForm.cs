/*
 * Edits a set of communication variables for a module whose 32 digital inputs are split across two
 * tab pages of 16. The constructor gathers the 32 input text boxes into one ordered array, keeps
 * the caller's variable array, and trims both limitation controls down to their negate checkboxes.
 * The selected tab is shared across instances through a static field, restored on construction and
 * saved on close.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using RALROVO.AlvoTix.HW.Interface;
using RALROVO.AlvoTix.HW.Interface.Editors;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using Janus.Windows.GridEX;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
  public partial class M430BoxEditorForm : Form
  {
    /// <summary>
    /// Static, so the next instance reopens the tab last shown; written in FormClosed and read
    /// right after InitializeComponent.
    /// </summary>
    internal static int LastSelectedTabIndex;

    CommunicationVariable[] m_EditedCommunicationVariables;
    internal TextBox[] m_DITbs;

    public M430BoxEditorForm(CommunicationVariable[] editedCommunicationVariables, HelperEditDelegates editDelegates)
    {
      InitializeComponent();

      // update the selected tab index
      tbM430Module.SelectedIndex = LastSelectedTabIndex;

      // Slot i holds the box for input i+1: slots 0 to 15 sit on the first page, 16 to 31 on the
      // second.
      m_DITbs = new TextBox[]{tbDI1, tbDI2, tbDI3, tbDI4,
  	                     tbDI5, tbDI6, tbDI7, tbDI8,
                         tbDI9, tbDI10, tbDI11, tbDI12,
	                     tbDI13, tbDI14, tbDI15, tbDI16,
                         tbDI17, tbDI18, tbDI19, tbDI20,
	                     tbDI21, tbDI22, tbDI23, tbDI24,
                         tbDI25, tbDI26, tbDI27, tbDI28,
	                     tbDI29, tbDI30, tbDI31, tbDI32};

      // hold a reference to the edited commucation variables
      m_EditedCommunicationVariables = editedCommunicationVariables;

      SetupWriteLimitsVisibility(editDelegates);
    }

    private void SetupWriteLimitsVisibility(HelperEditDelegates editDelegates)
    {
      // Drops the write-limit and analog pages so only the remaining pages of each limitation
      // control stay visible.
      writeLimitsDI_1_16.tbExtraProperties.TabPages.Remove(writeLimitsDI_1_16.pgWriteLimitations);
      writeLimitsDI_1_16.tbExtraProperties.TabPages.Remove(writeLimitsDI_1_16.pgAnalogTransformations);

      // Assumes m_chk_negate has at least 16 entries; fewer would throw IndexOutOfRangeException.
      for (int i = 0; i < 16; i++)
      {
        writeLimitsDI_1_16.m_chk_negate[i].Visible = true;
      }

      writeLimitsDI_17_32.tbExtraProperties.TabPages.Remove(writeLimitsDI_17_32.pgWriteLimitations);
      writeLimitsDI_17_32.tbExtraProperties.TabPages.Remove(writeLimitsDI_17_32.pgAnalogTransformations);

      for (int i = 0; i < 16; i++)
      {
        writeLimitsDI_17_32.m_chk_negate[i].Visible = true;
      }
    }

    /// <summary>
    /// Copies count consecutive entries starting at index, e.g. index 16 and count 16 yield entries
    /// 16 to 31; throws if index plus count exceeds the array length.
    /// </summary>
    private CommunicationVariable[] GetAnalogVariables(int index, int count)
    {
      CommunicationVariable[] list = new CommunicationVariable[count];

      for (int i = 0; i < count; i++)
        list[i] = m_EditedCommunicationVariables[i + index];

      return list;
    }

    private void M430BoxEditorForm_FormClosed(object sender, FormClosedEventArgs e)
    {
      LastSelectedTabIndex = tbM430Module.SelectedIndex;      
    }
  }
}
