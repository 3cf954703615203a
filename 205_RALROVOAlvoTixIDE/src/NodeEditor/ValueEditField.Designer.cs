using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Janus.Windows.GridEX.EditControls;

namespace RALROVO.AlvoTix.IDE.NodeEditor
{
	public class ValueEditField : System.Windows.Forms.UserControl
	{
		object m_retrieved_value = null;
		RALROVO.EvaluationEngine.FBD.Variables.IVariable m_edited_value = null;
		private Janus.Windows.GridEX.EditControls.NumericEditBox tbNumericValue;
		private Janus.Windows.EditControls.UIComboBox cmbBoolValue;
		private Janus.Windows.GridEX.EditControls.EditBox tbStringValue;
		private System.Windows.Forms.GroupBox gbTPG;
		private System.Windows.Forms.GroupBox gbByteArray;
		private System.Windows.Forms.TextBox tbNumber;
		private System.Windows.Forms.Label lbVariable;
		private System.Windows.Forms.TextBox tbVariableName;
		private System.ComponentModel.Container components = null;
		private RALROVO.Schedulers.WeeklyScheduler.WeeklySchedulerUserControl weeklySchedulerUserControl;
		private RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions.TPGSetup m_tpg_setup;
		public RALROVO.EvaluationEngine.FBD.Variables.IVariable Value
		{
			set
			{
				m_edited_value = value;
				FillAndEnableControls();
			}
		}
		public object RawValue
		{
			get
			{
				return m_retrieved_value;
			}
		}
		public void SetStartText(string str)
		{
			tbNumericValue.Text = str;
			tbStringValue.Text = str;
			cmbBoolValue.Text = str;
		}

		public ValueEditField()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem1 = new Janus.Windows.EditControls.UIComboBoxItem();
            Janus.Windows.EditControls.UIComboBoxItem uiComboBoxItem2 = new Janus.Windows.EditControls.UIComboBoxItem();
            this.tbNumericValue = new Janus.Windows.GridEX.EditControls.NumericEditBox();
            this.cmbBoolValue = new Janus.Windows.EditControls.UIComboBox();
            this.tbStringValue = new Janus.Windows.GridEX.EditControls.EditBox();
            this.gbTPG = new System.Windows.Forms.GroupBox();
            this.weeklySchedulerUserControl = new RALROVO.Schedulers.WeeklyScheduler.WeeklySchedulerUserControl();
            this.gbByteArray = new System.Windows.Forms.GroupBox();
            this.tbNumber = new System.Windows.Forms.TextBox();
            this.lbVariable = new System.Windows.Forms.Label();
            this.tbVariableName = new System.Windows.Forms.TextBox();
            this.gbTPG.SuspendLayout();
            this.gbByteArray.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbNumericValue
            // 
            this.tbNumericValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbNumericValue.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.tbNumericValue.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.tbNumericValue.BorderStyle = Janus.Windows.GridEX.BorderStyle.Solid;
            this.tbNumericValue.DecimalDigits = 32;
            this.tbNumericValue.FormatMask = Janus.Windows.GridEX.NumericEditFormatMask.Currency;
            this.tbNumericValue.Location = new System.Drawing.Point(0, 0);
            this.tbNumericValue.Name = "tbNumericValue";
            this.tbNumericValue.Size = new System.Drawing.Size(666, 20);
            this.tbNumericValue.TabIndex = 0;
            this.tbNumericValue.Text = "0";
            this.tbNumericValue.TextAlignment = Janus.Windows.GridEX.TextAlignment.Far;
            this.tbNumericValue.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.tbNumericValue.Visible = false;
            this.tbNumericValue.VisualStyle = Janus.Windows.GridEX.VisualStyle.Standard;
            // 
            // cmbBoolValue
            // 
            this.cmbBoolValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbBoolValue.BorderStyle = Janus.Windows.UI.BorderStyle.Solid;
            this.cmbBoolValue.ComboStyle = Janus.Windows.EditControls.ComboStyle.DropDownList;
            uiComboBoxItem1.FormatStyle.Alpha = 0;
            uiComboBoxItem1.Text = "False";
            uiComboBoxItem1.Value = false;
            uiComboBoxItem2.FormatStyle.Alpha = 0;
            uiComboBoxItem2.Text = "True";
            uiComboBoxItem2.Value = true;
            this.cmbBoolValue.Items.AddRange(new Janus.Windows.EditControls.UIComboBoxItem[] {
            uiComboBoxItem1,
            uiComboBoxItem2});
            this.cmbBoolValue.Location = new System.Drawing.Point(0, 0);
            this.cmbBoolValue.Name = "cmbBoolValue";
            this.cmbBoolValue.Size = new System.Drawing.Size(666, 16);
            this.cmbBoolValue.TabIndex = 0;
            this.cmbBoolValue.Visible = false;
            this.cmbBoolValue.VisualStyle = Janus.Windows.UI.VisualStyle.Standard;
            // 
            // tbStringValue
            // 
            this.tbStringValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbStringValue.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.tbStringValue.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.tbStringValue.BorderStyle = Janus.Windows.GridEX.BorderStyle.Solid;
            this.tbStringValue.Location = new System.Drawing.Point(0, 0);
            this.tbStringValue.Name = "tbStringValue";
            this.tbStringValue.Size = new System.Drawing.Size(666, 20);
            this.tbStringValue.TabIndex = 0;
            this.tbStringValue.TextAlignment = Janus.Windows.GridEX.TextAlignment.Far;
            this.tbStringValue.Visible = false;
            this.tbStringValue.VisualStyle = Janus.Windows.GridEX.VisualStyle.Standard;
            // 
            // gbTPG
            // 
            this.gbTPG.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbTPG.Controls.Add(this.weeklySchedulerUserControl);
            this.gbTPG.Location = new System.Drawing.Point(3, 8);
            this.gbTPG.Name = "gbTPG";
            this.gbTPG.Size = new System.Drawing.Size(660, 280);
            this.gbTPG.TabIndex = 12;
            this.gbTPG.TabStop = false;
            this.gbTPG.Text = "Time Program";
            this.gbTPG.Visible = false;
            // 
            // weeklySchedulerUserControl
            // 
            this.weeklySchedulerUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.weeklySchedulerUserControl.Location = new System.Drawing.Point(3, 16);
            this.weeklySchedulerUserControl.Name = "weeklySchedulerUserControl";
            this.weeklySchedulerUserControl.Size = new System.Drawing.Size(654, 261);
            this.weeklySchedulerUserControl.TabIndex = 0;
            // 
            // gbByteArray
            // 
            this.gbByteArray.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbByteArray.Controls.Add(this.tbNumber);
            this.gbByteArray.Location = new System.Drawing.Point(4, 4);
            this.gbByteArray.Name = "gbByteArray";
            this.gbByteArray.Size = new System.Drawing.Size(660, 283);
            this.gbByteArray.TabIndex = 15;
            this.gbByteArray.TabStop = false;
            this.gbByteArray.Text = "Byte Array";
            this.gbByteArray.Visible = false;
            // 
            // tbNumber
            // 
            this.tbNumber.AcceptsReturn = true;
            this.tbNumber.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbNumber.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbNumber.Location = new System.Drawing.Point(3, 16);
            this.tbNumber.Multiline = true;
            this.tbNumber.Name = "tbNumber";
            this.tbNumber.Size = new System.Drawing.Size(654, 264);
            this.tbNumber.TabIndex = 0;
            // 
            // lbVariable
            // 
            this.lbVariable.Location = new System.Drawing.Point(0, 24);
            this.lbVariable.Name = "lbVariable";
            this.lbVariable.Size = new System.Drawing.Size(100, 16);
            this.lbVariable.TabIndex = 1;
            this.lbVariable.Text = "Variable";
            this.lbVariable.Visible = false;
            // 
            // tbVariableName
            // 
            this.tbVariableName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbVariableName.Location = new System.Drawing.Point(64, 24);
            this.tbVariableName.Name = "tbVariableName";
            this.tbVariableName.ReadOnly = true;
            this.tbVariableName.Size = new System.Drawing.Size(600, 20);
            this.tbVariableName.TabIndex = 1;
            this.tbVariableName.Visible = false;
            // 
            // ValueEditField
            // 
            this.Controls.Add(this.gbTPG);
            this.Controls.Add(this.tbNumericValue);
            this.Controls.Add(this.tbStringValue);
            this.Controls.Add(this.cmbBoolValue);
            this.Controls.Add(this.tbVariableName);
            this.Controls.Add(this.lbVariable);
            this.Controls.Add(this.gbByteArray);
            this.Name = "ValueEditField";
            this.Size = new System.Drawing.Size(666, 291);
            this.gbTPG.ResumeLayout(false);
            this.gbByteArray.ResumeLayout(false);
            this.gbByteArray.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void FillAndEnableControls()
		{
			tbNumericValue.Visible = false;
			cmbBoolValue.Visible = false;
			tbStringValue.Visible = false;
			gbTPG.Visible = false;
			gbByteArray.Visible = false;

			if (m_edited_value == null)
				return;

			tbVariableName.Text = m_edited_value.Name;

			if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.TPGVariable))
			{
				gbTPG.Visible = true;
				RALROVO.EvaluationEngine.FBD.FunctionNode funk_node = m_edited_value.ParentNode;
				if (funk_node != null)
				{
					RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal term = funk_node.Parameters["inner_string"] as RALROVO.EvaluationEngine.FBD.Terminals.ParameterTerminal;
					if (term != null)
						this.weeklySchedulerUserControl.SetUpTPGControl(term.DefaultValue.GetStringValue(null));
				}
				this.weeklySchedulerUserControl.InitializeTPGEvents((m_edited_value as RALROVO.EvaluationEngine.FBD.Variables.TPGVariable).GetTPGValue());
			}
			else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.ByteArrayVariable))
			{
				SetByteArrayLook();
				FillByteArray((m_edited_value as RALROVO.EvaluationEngine.FBD.Variables.ByteArrayVariable).GetByteArrayValue());
			}
			else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))
			{
				tbNumericValue.Visible = true;
				tbNumericValue.ValueType = Janus.Windows.GridEX.NumericEditValueType.Double;
				tbNumericValue.Value = m_edited_value.GetDoubleValue();
			}
			else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable))
			{
				cmbBoolValue.Visible = true;
				cmbBoolValue.SelectedIndex = m_edited_value.GetBoolValue() == false ? 0 : 1;
			}
            else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable) || m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.AlarmStateVariable))
			{
				tbNumericValue.Visible = true;
				tbNumericValue.ValueType = Janus.Windows.GridEX.NumericEditValueType.Long;
				tbNumericValue.Value = m_edited_value.GetInt64Value();
			}
			else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.StringVariable) || m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.DateTimeVariable))
			{
				tbStringValue.Visible = true;
				tbStringValue.Text = m_edited_value.GetStringValue(null);
			}
		}

		private void SetByteArrayLook()
		{
			gbByteArray.Visible = true;

			if (Parent is ValueEditor)
			{
				this.Parent.Height = 320;
				this.Parent.Width = 240;
			}

		}
		private void SetTPGLook()
		{
			gbTPG.Visible = true;
		}
		void FillByteArray(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ByteArrayValue val)
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			if (val.DataArray != null)
			{
				for (int i = 0; i < val.DataArray.Length; i++)
				{
					s.Append(System.Convert.ToString(val.DataArray[i]));
					s.Append("\r\n");
				}
			}
			tbNumber.Text = s.ToString();
		}

		internal void RetrieveValue()
		{
			RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes v = RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes.NowAndGood;
			if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.DoubleVariable))
			{
				double val = (double)tbNumericValue.Value;

				m_retrieved_value = val;

			}
			else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.BoolVariable))
			{
				bool val = cmbBoolValue.SelectedIndex == 0 ? false : true;

				m_retrieved_value = val;

			}
            else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.Int64Variable) || m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.AlarmStateVariable))
			{
				Int64 val = (Int64)tbNumericValue.Value;

				m_retrieved_value = val;
			}
			else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.StringVariable))
			{
				string str = tbStringValue.Text;

				m_retrieved_value = str;
			}
			else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.DateTimeVariable))
			{
				DateTime val = DateTime.MinValue;
				try
				{
					val = DateTime.ParseExact(this.tbStringValue.Text, "dd.MM yyyy HH:mm:ss.fff",
						System.Globalization.CultureInfo.InvariantCulture);
				}
				catch
				{
					m_retrieved_value = m_edited_value.GetValue();
					return;
				}

				m_retrieved_value = val;

			}
			else if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.TPGVariable))
			{
				m_retrieved_value = this.weeklySchedulerUserControl.CreateTPGValue();
			}
			if (m_edited_value.GetType() == typeof(RALROVO.EvaluationEngine.FBD.Variables.ByteArrayVariable))
			{
				RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ByteArrayValue bav = CreateByteArrayValue();
				m_retrieved_value = bav;

			}
		}

		private RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ByteArrayValue CreateByteArrayValue()
		{
			RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ByteArrayValue val = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ByteArrayValue(System.Guid.Empty, null);
			System.Collections.ArrayList list = new ArrayList();
			string[] ss = this.tbNumber.Text.Split(new Char[] { ' ', ',', '\r', '\n' });
			foreach (string s in ss)
			{
				try
				{
					Byte b = System.Convert.ToByte(s);
					list.Add(b);
				}
				catch { }
			}

			val.DataArray = new Byte[list.Count];
			list.CopyTo(val.DataArray);

			return val;
		}

		public void InitializeTPGControls(string xml_tpg_setup_definition)
		{
			weeklySchedulerUserControl.InitializeControl(xml_tpg_setup_definition);
			weeklySchedulerUserControl.InitializeTPGEvents((RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue)this.m_edited_value.GetValue());
		}


		#region Event Handlers
		private void btOK_Click(object sender, System.EventArgs e)
		{
			RetrieveValue();
		}
		#endregion
	}
}
