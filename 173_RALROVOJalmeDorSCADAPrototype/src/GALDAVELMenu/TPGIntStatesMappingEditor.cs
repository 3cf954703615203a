/*
 * A modal dialog for editing a map from integers to text labels. The constructor copies the given
 * dictionary into a BindingList of MappingWarapper items, and that list is bound to the grid. Add
 * and Remove change only that list. The caller reads the edited result back through StatesMapping,
 * normally after the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
  public class TPGIntStatesMappingEditor : Form
  {
    private IContainer components;

    private DataGridView dgMapping;
    private Button btOK;
    private Button btCancel;
    private Button btAdd;
    private Button btRemove;

    #region Dispose

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    #endregion

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      dgMapping = new DataGridView();
      btOK = new Button();
      btCancel = new Button();
      btAdd = new Button();
      btRemove = new Button();
      ((ISupportInitialize) (dgMapping)).BeginInit();
      SuspendLayout();

      dgMapping.AllowUserToAddRows = false;
      dgMapping.AllowUserToDeleteRows = false;
      dgMapping.AllowUserToResizeRows = false;
      dgMapping.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom
                          | AnchorStyles.Left | AnchorStyles.Right);
      dgMapping.ColumnHeadersHeightSizeMode =
        DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      dgMapping.Location = new System.Drawing.Point(12, 12);
      dgMapping.MultiSelect = false;
      dgMapping.Name = "dgMapping";
      dgMapping.RowHeadersVisible = false;
      dgMapping.SelectionMode =
        DataGridViewSelectionMode.FullRowSelect;
      dgMapping.Size = new System.Drawing.Size(312, 298);
      dgMapping.TabIndex = 1;

      btOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
      btOK.DialogResult = DialogResult.OK;
      btOK.Location = new System.Drawing.Point(168, 376);
      btOK.Name = "btOK";
      btOK.Size = new System.Drawing.Size(75, 23);
      btOK.TabIndex = 4;
      btOK.Text = "OK";
      btOK.UseVisualStyleBackColor = true;

      btCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
      btCancel.DialogResult = DialogResult.Cancel;
      btCancel.Location = new System.Drawing.Point(249, 376);
      btCancel.Name = "btCancel";
      btCancel.Size = new System.Drawing.Size(75, 23);
      btCancel.TabIndex = 5;
      btCancel.Text = "Cancel";
      btCancel.UseVisualStyleBackColor = true;

      btAdd.Location = new System.Drawing.Point(12, 316);
      btAdd.Name = "btAdd";
      btAdd.Size = new System.Drawing.Size(75, 23);
      btAdd.TabIndex = 6;
      btAdd.Text = "Add";
      btAdd.UseVisualStyleBackColor = true;
      btAdd.Click += (btAdd_Click);

      btRemove.Location = new System.Drawing.Point(93, 316);
      btRemove.Name = "btRemove";
      btRemove.Size = new System.Drawing.Size(75, 23);
      btRemove.TabIndex = 7;
      btRemove.Text = "Remove";
      btRemove.UseVisualStyleBackColor = true;
      btRemove.Click += (btRemove_Click);

      AcceptButton = btOK;
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = btCancel;
      ClientSize = new System.Drawing.Size(336, 411);
      Controls.Add(btRemove);
      Controls.Add(btAdd);
      Controls.Add(btOK);
      Controls.Add(btCancel);
      Controls.Add(dgMapping);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "TPGIntStatesMappingEditor";
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "TPG Int States Mapping Editor";
      TopMost = true;
      ((ISupportInitialize) (dgMapping)).EndInit();
      ResumeLayout(false);
    }

    #endregion

    /// <summary>
    /// Backing list bound to dgMapping, so row i in the grid is item i in this list.
    /// </summary>
    private BindingList<MappingWarapper> m_StatesMapping;

    /// <summary>
    /// Builds a new dictionary on every read. If two rows share the same integer, the first row is
    /// kept, and a message box appears for each later one. For example, rows (1,"On") and (1,"Run")
    /// give {1:"On"} and one warning.
    /// </summary>
    public Dictionary<int, string> StatesMapping
    {
      get
      {
        Dictionary<int, string> mapping = new Dictionary<int, string>();

        foreach (MappingWarapper item in m_StatesMapping)
        {
          if (mapping.ContainsKey(item.Value))
          {
            MessageBox.Show(string.Format("There are mappings with the same integer value.\n\nMapping \"{0} - {1}\" will be ignored.", item.Value.ToString(), item.Label));
            continue;
          }

          mapping.Add(item.Value, item.Label);
        }

        return mapping;
      }
    }

    public TPGIntStatesMappingEditor(Dictionary<int, string> statesMapping)
    {
      InitializeComponent();

      m_StatesMapping = new BindingList<MappingWarapper>();

      foreach (KeyValuePair<int, string> map in statesMapping)
      {
        m_StatesMapping.Add(new MappingWarapper(map.Key, map.Value));
      }

      dgMapping.DataSource = m_StatesMapping;
    }

    private void btAdd_Click(object sender, EventArgs e)
    {
      m_StatesMapping.Add(new MappingWarapper());
    }

    /// <summary>
    /// Because MultiSelect is off and FullRowSelect is on, at most one row is selected. Its index
    /// is found by comparing grid rows and removed from the bound list. Nothing happens if no row
    /// is selected.
    /// </summary>
    private void btRemove_Click(object sender, EventArgs e)
    {
      if (dgMapping.SelectedRows.Count == 1)
      {
        for (int i = 0; i < dgMapping.Rows.Count; i++)
        {
          if (dgMapping.Rows[i] == dgMapping.SelectedRows[0])
          {
            m_StatesMapping.RemoveAt(i);
            return;
          }
        }
      }
    }
  }
}
