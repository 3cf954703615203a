/*
 * Shows and edits a B112_StateMapNode: its state table as text, its two dimensions, and the
 * Inside/Outside status and OPC visibility of its terminals. The constructor loads the node into
 * the controls, with dimensions forced into range first. Refresh writes the typed dimensions back
 * to the node and rebuilds the table text. When the form closes with OK, GetControls parses the
 * table into the node's StateMap and then ApplyTerminalConfiguration writes the checkboxes back to
 * the terminals and the variables of m_ExtendedParams.Eval; a parse error keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.CustomDialogs
{
	public partial class B112_StateDefinitionDialog : Form
	{
		private B112_StateMapNode		m_Node;
		private CustomEditorExtendedParams m_ExtendedParams;

		public B112_StateDefinitionDialog( B112_StateMapNode node, CustomEditorExtendedParams extended_params )
		{
			InitializeComponent();
			m_Node = node;
			m_ExtendedParams = extended_params;
			// This must run after InitializeComponent, because it writes into the controls that
			// call creates.
			SetControls();
		}

		private void SetControls()
		{
			// The dimensions are fixed before the table is built, because FillUpStateTable loops
			// over DimX and DimY.
			CheckAndFixDimensionBoundaries();
			FillUpStateTable();
			FillTerminalConfiguration();
		}

		private void FillTerminalConfiguration()
		{
			tbDimX.Text = m_Node.DimX.ToString();
			tbDimY.Text = m_Node.DimY.ToString();

			// Dim X Terminal
			ParameterTerminal parameter_dim_x = Terminal.SafeTypeCastToParameterTerminal(m_Node.Parameters["dim_x"]);
			VariableItem val_var_item = m_ExtendedParams.Eval.Variables[parameter_dim_x.DefaultValue.GUID];
			VariableItem var_var_item = null;
			if (parameter_dim_x.Variable != null)
			{
				var_var_item = m_ExtendedParams.Eval.Variables[parameter_dim_x.Variable.GUID];
			}
			if (val_var_item != null)
			{
				// Each OPC box starts unchecked and is OR-ed with every variable found for its
				// terminal, so one OPC-visible variable is enough to check it.
				chkDimX1OPC.Checked |= val_var_item.OPCVisible;
			}
			if (var_var_item != null)
			{
				chkDimX1OPC.Checked |= var_var_item.OPCVisible;
			}
			chkDimX1Outside.Checked = ( parameter_dim_x.Status == TerminalStatus.Outside );

			// Dim Y Terminal
			ParameterTerminal parameter_dim_y = Terminal.SafeTypeCastToParameterTerminal(m_Node.Parameters["dim_y"]);
			var_var_item = null;
			if (parameter_dim_y.Variable != null)
			{
				var_var_item = m_ExtendedParams.Eval.Variables[parameter_dim_y.Variable.GUID];
			}
			val_var_item = m_ExtendedParams.Eval.Variables[parameter_dim_y.DefaultValue.GUID];
			if (val_var_item != null)
			{
				// The "dim_y" parameter is shown with the DimX2 controls.
				chkDimX2OPC.Checked |= val_var_item.OPCVisible;
			}
			if (var_var_item != null)
			{
				chkDimX2OPC.Checked |= var_var_item.OPCVisible;
			}
			chkDimX2Outside.Checked = ( parameter_dim_y.Status == TerminalStatus.Outside );

			// Output "y" T.
			OutputTerminal output_y = Terminal.SafeTypeCastToOutputTerminal(m_Node.Outputs["y"]);
			VariableItem output_mode_var = m_ExtendedParams.Eval.Variables[output_y.OutputMode.GUID];
			val_var_item = m_ExtendedParams.Eval.Variables[output_y.DefaultValue.GUID];
			var_var_item = m_ExtendedParams.Eval.Variables[output_y.Variable.GUID];
			if (output_mode_var != null)
			{
				chkYOPC.Checked |= output_mode_var.OPCVisible;
			}
			if (val_var_item != null)
			{
				chkYOPC.Checked |= val_var_item.OPCVisible;
			}
			if (var_var_item != null)
			{
				chkYOPC.Checked |= var_var_item.OPCVisible;
			}
			chkYOutside.Checked = ( output_y.Status == TerminalStatus.Outside );
			// Any OutputMode value above zero checks Manual; on apply it is written back as
			// exactly 1 or 0.
			chkYManual.Checked = output_y.OutputMode.GetInt64Value() > 0; ;
			tbYManual.Text = output_y.DefaultValue.GetInt64Value().ToString();

			// Input terminals
			InputTerminal input_x1 = Terminal.SafeTypeCastToInputTerminal(m_Node.Inputs["x1"]);
			chkX1Outside.Checked = ( input_x1.Status == TerminalStatus.Outside );

			InputTerminal input_x2 = Terminal.SafeTypeCastToInputTerminal(m_Node.Inputs["x2"]);
			chkX2Outside.Checked = ( input_x2.Status == TerminalStatus.Outside );
		}

		private void ApplyTerminalConfiguration()
		{
			// Dim X Terminal
			ParameterTerminal parameter_dim_x = Terminal.SafeTypeCastToParameterTerminal(m_Node.Parameters["dim_x"]);
			VariableItem val_var_item = m_ExtendedParams.Eval.Variables[parameter_dim_x.DefaultValue.GUID];
			VariableItem var_var_item = null;
			if (parameter_dim_x.Variable != null)
			{
				var_var_item = m_ExtendedParams.Eval.Variables[parameter_dim_x.Variable.GUID];
			}
			if (val_var_item != null)
			{
				// One checkbox sets the same OPC visibility on each variable of the terminal that
				// exists in the variable table.
				val_var_item.OPCVisible = chkDimX1OPC.Checked;
			}
			if (var_var_item != null)
			{
				var_var_item.OPCVisible = chkDimX1OPC.Checked;
			}
			parameter_dim_x.Status = ( chkDimX1Outside.Checked ? TerminalStatus.Outside : TerminalStatus.Inside );

			// Dim Y Terminal
			ParameterTerminal parameter_dim_y = Terminal.SafeTypeCastToParameterTerminal(m_Node.Parameters["dim_y"]);
			var_var_item = null;
			if (parameter_dim_y.Variable != null)
			{
				var_var_item = m_ExtendedParams.Eval.Variables[parameter_dim_y.Variable.GUID];
			}
			val_var_item = m_ExtendedParams.Eval.Variables[parameter_dim_y.DefaultValue.GUID];
			if (val_var_item != null)
			{
				val_var_item.OPCVisible = chkDimX2OPC.Checked;
			}
			if (var_var_item != null)
			{
				var_var_item.OPCVisible = chkDimX2OPC.Checked;
			}
			parameter_dim_y.Status = ( chkDimX2Outside.Checked ? TerminalStatus.Outside : TerminalStatus.Inside );


			// Output "y" T.
			OutputTerminal output_y = Terminal.SafeTypeCastToOutputTerminal(m_Node.Outputs["y"]);
			VariableItem output_mode_var = m_ExtendedParams.Eval.Variables[output_y.OutputMode.GUID];
			val_var_item = m_ExtendedParams.Eval.Variables[output_y.DefaultValue.GUID];
			var_var_item = m_ExtendedParams.Eval.Variables[output_y.Variable.GUID];
			if (output_mode_var != null)
			{
				output_mode_var.OPCVisible = chkYOPC.Checked;
			}
			if (val_var_item != null)
			{
				val_var_item.OPCVisible = chkYOPC.Checked;
			}
			if (var_var_item != null)
			{
				var_var_item.OPCVisible = chkYOPC.Checked;
			}
			output_y.Status = ( chkYOutside.Checked ? TerminalStatus.Outside : TerminalStatus.Inside );
			m_ExtendedParams.SetValue( output_y.OutputMode, chkYManual.Checked ? 1 : 0, false );
			int val = 0;
			try
			{
				// Text that does not parse leaves val at 0, so that 0 becomes the default value of
				// "y".
				val = Convert.ToInt32( tbYManual.Text );
			}
			catch
			{
			}
			m_ExtendedParams.SetValue( output_y.DefaultValue, val, false );

			// Input terminals
			InputTerminal input_x1 = Terminal.SafeTypeCastToInputTerminal(m_Node.Inputs["x1"]);
			input_x1.Status = ( chkX1Outside.Checked ? TerminalStatus.Outside : TerminalStatus.Inside );

			InputTerminal input_x2 = Terminal.SafeTypeCastToInputTerminal(m_Node.Inputs["x2"]);
			input_x2.Status = ( chkX2Outside.Checked ? TerminalStatus.Outside : TerminalStatus.Inside );
		}

		private bool GetControls()
		{
			// Only spaces separate tokens, so a row break stays attached to the next row's first
			// number, such as "\r\n3", and the integer parse accepts the surrounding whitespace.
			// An empty token, for example from two adjacent spaces, fails to parse.
			string[] parts = this.tbStateTable.Text.Split( new char[] { ' ' } );
			// The map is cleared first, so cells with no token left, for example a 2x2 table given
			// only "1 2", stay 0. Tokens past DimX*DimY are ignored.
			Array.Clear( m_Node.StateMap, 0, m_Node.StateMap.Length );
			for (int i = 0; i < Math.Min( parts.Length, m_Node.DimX * m_Node.DimY ); i++)
			{
				try
				{
					m_Node.StateMap[i] = Convert.ToInt32( parts[i] );
				}
				catch
				{
					MessageBox.Show( "Wrong state table structure !!!  " + parts[i], "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
					// Cells before the bad token already hold their new values, and the terminal
					// settings are not applied.
					return false;
				}
			}
			ApplyTerminalConfiguration();
			return true;
		}

		private void FillUpStateTable()
		{
			// Each cell value is written followed by a space, and each row ends with a line break.
			StringBuilder builder = new StringBuilder( 3 * m_Node.DimX * m_Node.DimY );
			for (int i = 0; i < m_Node.DimY; i++)
			{
				for (int k = 0; k < m_Node.DimX; k++)
				{
					// Row-major layout: row i, column k is at i*DimX+k; with DimX 3, row 1 column
					// 2 is index 5.
					builder.AppendFormat( "{0} ", m_Node.StateMap[i * m_Node.DimX + k].ToString() );
				}
				builder.AppendLine();
			}
			tbStateTable.Text = builder.ToString();
		}

		private void CheckAndFixDimensionBoundaries()
		{
			// A value above 16 becomes 15, and one of zero or below becomes 1; for example, DimX
			// 20 becomes 15 and DimY -2 becomes 1. The text box is updated only for a dimension
			// that changed.
			if (m_Node.DimX > 16)
			{
				m_Node.DimX = 15;
				tbDimX.Text = m_Node.DimX.ToString();
			}
			if (m_Node.DimY > 16)
			{
				m_Node.DimY = 15;
				tbDimY.Text = m_Node.DimY.ToString();
			}
			if (m_Node.DimX <= 0)
			{
				m_Node.DimX = 1;
				tbDimX.Text = m_Node.DimX.ToString();
			}
			if (m_Node.DimY <= 0)
			{
				m_Node.DimY = 1;
				tbDimY.Text = m_Node.DimY.ToString();
			}
		}

		private void btRefresh_Click(object sender, EventArgs e)
		{
			// This writes to the node at once, so the new dimensions remain even if the dialog is
			// then cancelled. Text that does not parse as an integer keeps the dimension it had.
			try
			{
				m_Node.DimX = Convert.ToInt32( tbDimX.Text );
				m_Node.DimY = Convert.ToInt32( tbDimY.Text );
			}
			catch
			{
				// Either parse can fail after DimX was already written, so both boxes are reset
				// from the node.
				tbDimX.Text = m_Node.DimX.ToString();
				tbDimY.Text = m_Node.DimY.ToString();
			}
			CheckAndFixDimensionBoundaries();
			FillUpStateTable();	
		}

		private void B112_StateDefinitionDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				// Returning false cancels the close, leaving the dialog open for the user to
				// correct the table. Cancel skips all writes.
				e.Cancel = !GetControls();
			}
		}

		private void groupBox2_Enter(object sender, EventArgs e)
		{

		}
	}
}
