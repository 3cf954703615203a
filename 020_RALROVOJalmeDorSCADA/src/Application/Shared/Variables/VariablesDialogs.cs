using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Variables
{
    /// <summary>
    /// Picks the kind of a variables provider (AlvoTix project file or remote runtime) and edits its settings.
    /// Ends with OK (connect and retrieve), Yes (edit mode only: keep the settings without retrieving) or Cancel.
    /// The provider passed in is edited in place.
    /// </summary>
    public class ConnectAndRetreiveVariablesDialog : Form
    {
        private IVariablesProvider m_provider;
        private ComboBox cbType = new ComboBox();
        private TextBox tbConnectionString = new TextBox();
        private PropertyGrid pgProvider = new PropertyGrid();

        public ConnectAndRetreiveVariablesDialog(IVariablesProvider provider, bool edit)
        {
            m_provider = provider;
            Text = "Variables connection";
            cbType.Dock = tbConnectionString.Dock = DockStyle.Top;
            pgProvider.Dock = DockStyle.Fill;
            cbType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbType.Items.AddRange(new object[] { VariablesProviderTypeEnum.AlvoTixProject, VariablesProviderTypeEnum.Remote });
            cbType.SelectedItem = provider.VariablesConnectionType;
            cbType.SelectedIndexChanged += delegate
            {
                if ((VariablesProviderTypeEnum)cbType.SelectedItem == m_provider.VariablesConnectionType)
                    return;
                if ((VariablesProviderTypeEnum)cbType.SelectedItem == VariablesProviderTypeEnum.Remote)
                    m_provider = RemoteVariablesProvider.LastUsedConnection.VirtualClone();
                else
                    m_provider = AlvoTixProjectVariablesProvider.GetDefaultInstance();
                m_provider.ConnectionString = tbConnectionString.Text;
                pgProvider.SelectedObject = m_provider;
            };
            tbConnectionString.Text = provider.ConnectionString;
            tbConnectionString.TextChanged += delegate { m_provider.ConnectionString = tbConnectionString.Text; };
            pgProvider.SelectedObject = provider;
            FlowLayoutPanel buttons = DialogButtons(this, "Connect", DialogResult.OK, "Cancel", DialogResult.Cancel);
            if (edit)
                buttons.Controls.Add(new Button { Text = "Save", DialogResult = DialogResult.Yes });
            Controls.AddRange(new Control[] { pgProvider, tbConnectionString, cbType, buttons });
        }

        /// <summary>Shows the connection string (the connection's name) for editing.</summary>
        public bool ShowConnectinString
        {
            get { return tbConnectionString.Visible; }
            set { tbConnectionString.Visible = value; }
        }

        public IVariablesProvider VariablesProvider
        {
            get { return m_provider; }
        }

        /// <summary>A bottom row of buttons, each closing the form with its result.</summary>
        internal static FlowLayoutPanel DialogButtons(Form form, params object[] textsAndResults)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            for (int i = 0; i < textsAndResults.Length; i += 2)
                panel.Controls.Add(new Button { Text = (string)textsAndResults[i], DialogResult = (DialogResult)textsAndResults[i + 1] });
            form.AcceptButton = (Button)panel.Controls[0];
            return panel;
        }
    }

    /// <summary>Shows the result of a variables check.</summary>
    public class VariablesMessageDialog : Form
    {
        private TextBox tbMessage = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };

        public VariablesMessageDialog()
        {
            Controls.AddRange(new Control[] { tbMessage, ConnectAndRetreiveVariablesDialog.DialogButtons(this, "OK", DialogResult.OK) });
        }

        public void SetMessage(string message)
        {
            tbMessage.Text = message;
        }
    }

    /// <summary>
    /// Lists variables that are to be deleted but are used in the project; selecting one shows where it is used.
    /// Ends with Yes (delete anyway) or No.
    /// </summary>
    public class DeleteUsedVariablesDialog : Form
    {
        public delegate void OnSelectedVariableChanged(VariableDescriptor variable);
        public event OnSelectedVariableChanged SelectedVariableChanged;

        public DeleteUsedVariablesDialog(List<VariableDescriptor> usedVariables)
        {
            Text = "These variables are used in the project. Delete them anyway?";
            ListBox lbVariables = new ListBox { Dock = DockStyle.Fill };
            lbVariables.Items.AddRange(usedVariables.ToArray());
            lbVariables.SelectedIndexChanged += delegate
            {
                if (SelectedVariableChanged != null && lbVariables.SelectedItem != null)
                    SelectedVariableChanged((VariableDescriptor)lbVariables.SelectedItem);
            };
            Controls.AddRange(new Control[] { lbVariables, ConnectAndRetreiveVariablesDialog.DialogButtons(this, "Delete", DialogResult.Yes, "Keep", DialogResult.No) });
        }
    }
}
