using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace RALROVO.AlvoTix.ConfigTool.WinForms
{
    /// <summary>
    /// Options of a runtime: the appSettings of its alvotix.config as a key/value table, the
    /// timing and penalty values through PerformanceSettingsForm. OK writes the values back into
    /// the file (comments and order kept); Cancel leaves it as it was.
    /// </summary>
    public class ConfigurationEditorForm : Form
    {
        private const string EXECUTION_SLEEP = "PERF_EXECUTION_SLEEP";
        private const string EVALUATION_TIMEOUT = "PERF_EVAL_STARTUP_TIMEOUT";
        private const string MIN_COM_PENALTY = "MIN_COM_PENALTY";
        private const string MAX_COM_PENALTY = "MAX_COM_PENALTY";

        private string m_config_path;
        private char m_directory_separator;
        private XmlDocument m_config = new XmlDocument();
        private DataGridView dgSettings;

        public ConfigurationEditorForm(string config_path, char directory_separator)
        {
            m_config_path = config_path;
            m_directory_separator = directory_separator;

            dgSettings = new DataGridView();
            dgSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgSettings.Location = new Point(8, 8);
            dgSettings.Size = new Size(504, 312);
            dgSettings.AllowUserToAddRows = false;
            dgSettings.AllowUserToDeleteRows = false;
            dgSettings.RowHeadersVisible = false;
            dgSettings.Columns.Add("Key", "Setting");
            dgSettings.Columns.Add("Value", "Value");
            dgSettings.Columns[0].ReadOnly = true;
            dgSettings.Columns[0].Width = 250;
            dgSettings.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            Button btPerformance = new Button();
            btPerformance.Text = "Performance...";
            btPerformance.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btPerformance.Location = new Point(8, 330);
            btPerformance.Size = new Size(100, 23);
            btPerformance.Click += btPerformance_Click;

            Button btOK = new Button();
            btOK.Text = "OK";
            btOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btOK.Location = new Point(356, 330);
            btOK.Click += btOK_Click;

            Button btCancel = new Button();
            btCancel.Text = "Cancel";
            btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btCancel.DialogResult = DialogResult.Cancel;
            btCancel.Location = new Point(437, 330);

            Controls.AddRange(new Control[] { dgSettings, btPerformance, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
            ClientSize = new Size(520, 361);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Options - " + m_config_path;

            m_config.Load(m_config_path);
            foreach (XmlElement add in m_config.SelectNodes("/configuration/appSettings/add"))
            {
                dgSettings.Rows.Add(add.GetAttribute("key"), add.GetAttribute("value"));
            }
        }

        private string this[string key]
        {
            get
            {
                foreach (DataGridViewRow row in dgSettings.Rows)
                    if ((string)row.Cells[0].Value == key)
                        return row.Cells[1].Value as string;
                return null;
            }
            set
            {
                foreach (DataGridViewRow row in dgSettings.Rows)
                    if ((string)row.Cells[0].Value == key)
                        row.Cells[1].Value = value;
            }
        }

        private static int ToInt(string value, int default_value)
        {
            try { return XmlConvert.ToInt32(value); }
            catch { return default_value; }
        }

        private void btPerformance_Click(object sender, EventArgs e)
        {
            PerformanceParameters parameters;
            parameters.ExecutionSleep = ToInt(this[EXECUTION_SLEEP], 10);
            parameters.EvaluationTimeout = ToInt(this[EVALUATION_TIMEOUT], 5);
            parameters.MinCommPenalty = ToInt(this[MIN_COM_PENALTY], 1);
            parameters.MaxCommPenalty = ToInt(this[MAX_COM_PENALTY], 60);
            using (PerformanceSettingsForm psf = new PerformanceSettingsForm(parameters))
            {
                if (psf.ShowDialog(this) == DialogResult.OK)
                {
                    parameters = psf.GetPerformanceParameters();
                    this[EXECUTION_SLEEP] = XmlConvert.ToString(parameters.ExecutionSleep);
                    this[EVALUATION_TIMEOUT] = XmlConvert.ToString(parameters.EvaluationTimeout);
                    this[MIN_COM_PENALTY] = XmlConvert.ToString(parameters.MinCommPenalty);
                    this[MAX_COM_PENALTY] = XmlConvert.ToString(parameters.MaxCommPenalty);
                }
            }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            foreach (XmlElement add in m_config.SelectNodes("/configuration/appSettings/add"))
            {
                string value = this[add.GetAttribute("key")];
                add.SetAttribute("value", value ?? "");
            }
            m_config.Save(m_config_path);
            DialogResult = DialogResult.OK;
        }
    }
}
