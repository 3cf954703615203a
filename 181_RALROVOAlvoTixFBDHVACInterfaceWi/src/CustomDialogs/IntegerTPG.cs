/*
 * Edits an integer time-program function node in a dialog: a grid of integer states, each with a
 * label and a color, plus runtime attributes for the node's TPG parameter, its f_time input and
 * its y output. On Load, the XML in the node's "inner_string" parameter is parsed into a TPGSetup,
 * or a two-state default is used, and its selector items are copied into the GridItem list that
 * the grid is bound to. All grid edits change that list. OK writes the runtime attributes first
 * and then serializes the list back into "inner_string". The grid's data source is detached and
 * rebound around every change to the list, and the visibility and OPC check boxes are locked while
 * the parameters report Running.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using Janus.Windows.EditControls;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.UI;
using static RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;


namespace RALROVO.AlvoTix.FBDHVAC.Interface.WinForms.CustomDialogs
{
	/// <summary>
	/// Summary description for IntegerTPG.
	/// </summary>
	public class IntegerTPG : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shared editor context: supplies the Running flag and the Eval variable table, and every
		/// value written back to the node goes through its SetValue.
		/// </summary>
		private CustomEditorExtendedParams m_params;
		private Janus.Windows.GridEX.GridEX gridEX1;
		
		private System.ComponentModel.Container components=null;
		private System.Windows.Forms.Button Delete;
		private System.Windows.Forms.Button Add;
		/// <summary>
		/// Backing list for the grid and the only source read by SaveXMLString, so the grid's row
		/// order becomes the saved order of the states.
		/// </summary>
		private GridItems m_griditems;

		private FunctionNode m_node;
		/// <summary>
		/// Replaced on Load by the parsed or default setup, then cleared and refilled from the grid
		/// list on each save.
		/// </summary>
		private TPGSetup m_tpgsetup;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.Button TPGButton;
		/// <summary>
		/// Not placed on the form. It serves as the in-cell color editor, and its picker's color
		/// entries supply the names drawn in the color cells.
		/// </summary>
		private UIColorButton uiColorButton1;
		private GroupBox gbTPGDefinition;
		private GroupBox gbRuntimeAttributes;
		private System.Windows.Forms.CheckBox chkyOutside;
		private System.Windows.Forms.CheckBox chkyOPCVisible;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox chkyManual;
		private System.Windows.Forms.CheckBox chkTPGOPCVisible;
		private TextBox tbyManualValue;
		private System.Windows.Forms.CheckBox cbForcedTimeVis;

		/// <summary>
		/// Until Load runs, the grid shows the single default entry created by the GridItems
		/// constructor. The caption comes from the shared BoolTPG helper.
		/// </summary>
		public IntegerTPG(FunctionNode node,CustomEditorExtendedParams extended_params)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_tpgsetup=new TPGSetup();
			m_griditems=new GridItems();
			m_node=node;
			m_params=extended_params;
			
			this.gridEX1.DataSource=m_griditems.P;
			this.Text=BoolTPG.SetCaptionText(node,extended_params);
			DisableControls();
		}

		/// <summary>
		/// Only the OPC and visibility check boxes are locked at runtime; the manual mode box and
		/// the manual value text stay editable.
		/// </summary>
		private void DisableControls()
		{
			chkyOutside.Enabled=!m_params.Running;
			chkyOPCVisible.Enabled=!m_params.Running;
			chkTPGOPCVisible.Enabled=!m_params.Running;
			cbForcedTimeVis.Enabled=!m_params.Running;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
      Janus.Windows.GridEX.GridEXLayout gridEX1_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IntegerTPG));
      this.Delete = new System.Windows.Forms.Button();
      this.Add = new System.Windows.Forms.Button();
      this.btCancel = new System.Windows.Forms.Button();
      this.btOk = new System.Windows.Forms.Button();
      this.TPGButton = new System.Windows.Forms.Button();
      this.uiColorButton1 = new Janus.Windows.EditControls.UIColorButton();
      this.gbTPGDefinition = new System.Windows.Forms.GroupBox();
      this.gridEX1 = new Janus.Windows.GridEX.GridEX();
      this.gbRuntimeAttributes = new System.Windows.Forms.GroupBox();
      this.cbForcedTimeVis = new System.Windows.Forms.CheckBox();
      this.tbyManualValue = new System.Windows.Forms.TextBox();
      this.chkyOutside = new System.Windows.Forms.CheckBox();
      this.chkyOPCVisible = new System.Windows.Forms.CheckBox();
      this.label5 = new System.Windows.Forms.Label();
      this.chkyManual = new System.Windows.Forms.CheckBox();
      this.chkTPGOPCVisible = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.gridEX1)).BeginInit();
      this.gbTPGDefinition.SuspendLayout();
      this.gbRuntimeAttributes.SuspendLayout();
      this.SuspendLayout();
      // 
      // Delete
      // 
      this.Delete.Location = new System.Drawing.Point(348, 212);
      this.Delete.Name = "Delete";
      this.Delete.Size = new System.Drawing.Size(76, 23);
      this.Delete.TabIndex = 2;
      this.Delete.Text = "Delete Row";
      this.Delete.Click += new System.EventHandler(this.Delete_Click);
      // 
      // Add
      // 
      this.Add.Location = new System.Drawing.Point(267, 212);
      this.Add.Name = "Add";
      this.Add.Size = new System.Drawing.Size(75, 23);
      this.Add.TabIndex = 3;
      this.Add.Text = "Add Row";
      this.Add.Click += new System.EventHandler(this.Add_Click);
      // 
      // btCancel
      // 
      this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.Location = new System.Drawing.Point(376, 373);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(75, 23);
      this.btCancel.TabIndex = 6;
      this.btCancel.Text = "Cancel";
      // 
      // btOk
      // 
      this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btOk.Location = new System.Drawing.Point(295, 373);
      this.btOk.Name = "btOk";
      this.btOk.Size = new System.Drawing.Size(75, 23);
      this.btOk.TabIndex = 5;
      this.btOk.Text = "OK";
      this.btOk.Click += new System.EventHandler(this.btOk_Click);
      // 
      // TPGButton
      // 
      this.TPGButton.Location = new System.Drawing.Point(6, 212);
      this.TPGButton.Name = "TPGButton";
      this.TPGButton.Size = new System.Drawing.Size(205, 23);
      this.TPGButton.TabIndex = 4;
      this.TPGButton.Text = "Time Program editor";
      this.TPGButton.Click += new System.EventHandler(this.TPGbutton_Click);
      // 
      // uiColorButton1
      // 
      // 
      // 
      // 
      this.uiColorButton1.ColorPicker.Location = new System.Drawing.Point(0, 0);
      this.uiColorButton1.ColorPicker.Name = "";
      this.uiColorButton1.ColorPicker.SelectedColor = System.Drawing.Color.Yellow;
      this.uiColorButton1.ColorPicker.Size = new System.Drawing.Size(100, 100);
      this.uiColorButton1.ColorPicker.TabIndex = 0;
      this.uiColorButton1.Location = new System.Drawing.Point(344, 136);
      this.uiColorButton1.Name = "uiColorButton1";
      this.uiColorButton1.SelectedColor = System.Drawing.Color.Yellow;
      this.uiColorButton1.Size = new System.Drawing.Size(75, 23);
      this.uiColorButton1.TabIndex = 1;
      this.uiColorButton1.Text = "uiColorButton1";
      // 
      // gbTPGDefinition
      // 
      this.gbTPGDefinition.Controls.Add(this.gridEX1);
      this.gbTPGDefinition.Controls.Add(this.Delete);
      this.gbTPGDefinition.Controls.Add(this.Add);
      this.gbTPGDefinition.Controls.Add(this.TPGButton);
      this.gbTPGDefinition.Location = new System.Drawing.Point(12, 12);
      this.gbTPGDefinition.Name = "gbTPGDefinition";
      this.gbTPGDefinition.Size = new System.Drawing.Size(431, 241);
      this.gbTPGDefinition.TabIndex = 0;
      this.gbTPGDefinition.TabStop = false;
      this.gbTPGDefinition.Text = "TPG definition";
      this.gbTPGDefinition.Leave += new System.EventHandler(this.TPG_Group_Leaved);
      // 
      // gridEX1
      // 
      this.gridEX1.ColumnAutoResize = true;
      gridEX1_DesignTimeLayout.LayoutString = resources.GetString("gridEX1_DesignTimeLayout.LayoutString");
      this.gridEX1.DesignTimeLayout = gridEX1_DesignTimeLayout;
      this.gridEX1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      this.gridEX1.GroupByBoxVisible = false;
      this.gridEX1.Location = new System.Drawing.Point(6, 19);
      this.gridEX1.Name = "gridEX1";
      this.gridEX1.Size = new System.Drawing.Size(417, 184);
      this.gridEX1.TabIndex = 1;
      this.gridEX1.InitCustomEdit += new Janus.Windows.GridEX.InitCustomEditEventHandler(this.gridEX1_InitCustomEdit);
      this.gridEX1.DrawGridArea += new Janus.Windows.GridEX.DrawGridAreaEventHandler(this.gridEX1_DrawGridArea);
      this.gridEX1.EndCustomEdit += new Janus.Windows.GridEX.EndCustomEditEventHandler(this.gridEX1_EndCustomEdit);
      this.gridEX1.Click += new System.EventHandler(this.Grid_Click);
      // 
      // gbRuntimeAttributes
      // 
      this.gbRuntimeAttributes.Controls.Add(this.cbForcedTimeVis);
      this.gbRuntimeAttributes.Controls.Add(this.tbyManualValue);
      this.gbRuntimeAttributes.Controls.Add(this.chkyOutside);
      this.gbRuntimeAttributes.Controls.Add(this.chkyOPCVisible);
      this.gbRuntimeAttributes.Controls.Add(this.label5);
      this.gbRuntimeAttributes.Controls.Add(this.chkyManual);
      this.gbRuntimeAttributes.Controls.Add(this.chkTPGOPCVisible);
      this.gbRuntimeAttributes.Location = new System.Drawing.Point(12, 268);
      this.gbRuntimeAttributes.Name = "gbRuntimeAttributes";
      this.gbRuntimeAttributes.Size = new System.Drawing.Size(431, 94);
      this.gbRuntimeAttributes.TabIndex = 1;
      this.gbRuntimeAttributes.TabStop = false;
      this.gbRuntimeAttributes.Text = "Runtime attributes";
      // 
      // cbForcedTimeVis
      // 
      this.cbForcedTimeVis.AutoSize = true;
      this.cbForcedTimeVis.Location = new System.Drawing.Point(165, 18);
      this.cbForcedTimeVis.Name = "cbForcedTimeVis";
      this.cbForcedTimeVis.Size = new System.Drawing.Size(124, 17);
      this.cbForcedTimeVis.TabIndex = 11;
      this.cbForcedTimeVis.Text = "Forced Time Outside";
      this.cbForcedTimeVis.UseVisualStyleBackColor = true;
      // 
      // tbyManualValue
      // 
      this.tbyManualValue.Location = new System.Drawing.Point(233, 66);
      this.tbyManualValue.Name = "tbyManualValue";
      this.tbyManualValue.Size = new System.Drawing.Size(190, 20);
      this.tbyManualValue.TabIndex = 10;
      // 
      // chkyOutside
      // 
      this.chkyOutside.AutoSize = true;
      this.chkyOutside.Location = new System.Drawing.Point(97, 66);
      this.chkyOutside.Name = "chkyOutside";
      this.chkyOutside.Size = new System.Drawing.Size(62, 17);
      this.chkyOutside.TabIndex = 2;
      this.chkyOutside.Text = "Outside";
      this.chkyOutside.UseVisualStyleBackColor = true;
      // 
      // chkyOPCVisible
      // 
      this.chkyOPCVisible.AutoSize = true;
      this.chkyOPCVisible.Location = new System.Drawing.Point(10, 66);
      this.chkyOPCVisible.Name = "chkyOPCVisible";
      this.chkyOPCVisible.Size = new System.Drawing.Size(81, 17);
      this.chkyOPCVisible.TabIndex = 1;
      this.chkyOPCVisible.Text = "OPC Visible";
      this.chkyOPCVisible.UseVisualStyleBackColor = true;
      // 
      // label5
      // 
      this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.label5.Location = new System.Drawing.Point(7, 48);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(109, 15);
      this.label5.TabIndex = 3;
      this.label5.Text = "Output terminal \"by\"";
      // 
      // chkyManual
      // 
      this.chkyManual.AutoSize = true;
      this.chkyManual.Location = new System.Drawing.Point(165, 66);
      this.chkyManual.Name = "chkyManual";
      this.chkyManual.Size = new System.Drawing.Size(61, 17);
      this.chkyManual.TabIndex = 3;
      this.chkyManual.Text = "Manual";
      this.chkyManual.UseVisualStyleBackColor = true;
      // 
      // chkTPGOPCVisible
      // 
      this.chkTPGOPCVisible.AutoSize = true;
      this.chkTPGOPCVisible.Location = new System.Drawing.Point(10, 18);
      this.chkTPGOPCVisible.Name = "chkTPGOPCVisible";
      this.chkTPGOPCVisible.Size = new System.Drawing.Size(106, 17);
      this.chkTPGOPCVisible.TabIndex = 0;
      this.chkTPGOPCVisible.Text = "TPG OPC Visible";
      this.chkTPGOPCVisible.UseVisualStyleBackColor = true;
      // 
      // IntegerTPG
      // 
      this.AcceptButton = this.btOk;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.btCancel;
      this.ClientSize = new System.Drawing.Size(454, 399);
      this.Controls.Add(this.gbRuntimeAttributes);
      this.Controls.Add(this.gbTPGDefinition);
      this.Controls.Add(this.btCancel);
      this.Controls.Add(this.btOk);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "IntegerTPG";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Integer TPG";
      this.Load += new System.EventHandler(this.IntegerTPG_Load);
      ((System.ComponentModel.ISupportInitialize)(this.gridEX1)).EndInit();
      this.gbTPGDefinition.ResumeLayout(false);
      this.gbRuntimeAttributes.ResumeLayout(false);
      this.gbRuntimeAttributes.PerformLayout();
      this.ResumeLayout(false);

    } 

    #endregion

		/// <summary>
		/// The grid row index need not match the list order, so the list item is found by comparing
		/// the row's "Integer" cell text with each item's Integer. For list integers 1,3,2 and cell
		/// text "3", index 1 is chosen. With no match it falls back to the grid row, and when
		/// integers repeat the first one wins.
		/// </summary>
		private void gridEX1_InitCustomEdit(object sender, InitCustomEditEventArgs e)
		{
			int row_to_be_edited=gridEX1.Row;

			string column_integer_value_text=gridEX1.GetRow().Cells["Integer"].Text;

			for (int i=0;i<=m_griditems.P.Count-1;i++){
				if (column_integer_value_text==(m_griditems.P[i] as GridItem).Integer.ToString()){
					row_to_be_edited=i;
					break;
				}
			}

			// The color button becomes the cell editor, preset to the item's stored color.
			e.EditControl=this.uiColorButton1;

			uiColorButton1.SelectedColor=(m_griditems.P[row_to_be_edited] as GridItem).MyColor;
		}

		/// <summary>
		/// Uses the same lookup as InitCustomEdit. The chosen color goes both into the list item
		/// and into e.Value so the cell shows it at once.
		/// </summary>
		private void gridEX1_EndCustomEdit(object sender, Janus.Windows.GridEX.EndCustomEditEventArgs e)
		{
			int row_to_be_edited=gridEX1.Row;
			string column_integer_value_text=gridEX1.GetRow().Cells["Integer"].Text;

			for (int i=0;i<=m_griditems.P.Count-1;i++){
				if (column_integer_value_text==(m_griditems.P[i] as GridItem).Integer.ToString()){
					row_to_be_edited=i;
					break;
				}
			}
			
			(m_griditems.P[row_to_be_edited] as GridItem).MyColor=uiColorButton1.SelectedColor;
			e.Value=uiColorButton1.SelectedColor;
			e.DataChanged=true;
		}

		/// <summary>
		/// Owner-draws every data cell whose value is a Color: a 16x16 swatch at offset (3,5) with
		/// a black border, then the name text starting 21 px further right.
		/// </summary>
		private void gridEX1_DrawGridArea(object sender, Janus.Windows.GridEX.DrawGridAreaEventArgs e)
		{
			if (e.GridArea == Janus.Windows.GridEX.OwnerDrawnArea.DataArea && e.Row.Cells[e.Column].Value is Color)
			{
				e.PaintBackground();

				Rectangle bound = e.Bounds;
				Color color = (Color)e.Row.Cells[e.Column].Value;
				bound= new Rectangle(bound.X + 3, bound.Y + 5,16, 16);
				Brush b = new SolidBrush(color);
				e.Graphics.FillRectangle(b, bound);
				b.Dispose();
				e.Graphics.DrawRectangle(System.Drawing.Pens.Black, bound);

				bound= e.Bounds;
				bound.X+=21;
				bound.Width-=21;
				string sColor;
				Janus.Windows.EditControls.UIColorEntry uiEntry;
				// A name from the picker's own entries is preferred, and Color.Name is used only
				// when the picker has no entry for the color.
				uiEntry = this.uiColorButton1.ColorPicker.ColorEntries[color];
				if ( uiEntry != null)
				{
					sColor = uiEntry.ColorName;
				}
				else
				{
					sColor = color.Name;
				}
				e.Graphics.DrawString(sColor, e.Font, e.ForeBrush, bound, e.StringFormat );
				// Marks the cell as painted so the grid skips its default drawing of the Color
				// value.
				e.Handled = true;
			}
		}

		
		/// <summary>
		/// Runtime attributes are filled first. The grid is then detached while the list is rebuilt
		/// from the node's stored XML.
		/// </summary>
		private void IntegerTPG_Load(object sender, System.EventArgs e){
			FillRuntimeAttributes();
			
			gridEX1.DataSource=null;
			string setup_xml;
			try{
				setup_xml=m_node.Parameters["inner_string"].DefaultValue.GetStringValue();
			
				// An empty string, or XML that holds only the int type tag, means no states were
				// stored, so a default of 0 "state0" orange and 1 "state1" red is used.
				if (setup_xml!=null && setup_xml!=string.Empty && setup_xml!="<x><tp>int</tp></x>"){
					m_tpgsetup=TPGSetupToXMLStringConversions.LoadTPGSetupItems(setup_xml);
				}else
				{
					m_tpgsetup=new TPGSetup( TPGSetup.TPGType.INT );
					m_tpgsetup.SelectorItems.Add( new TPGSetup.SelectorItem(0,"state0",Color.Orange.ToArgb()));
					m_tpgsetup.SelectorItems.Add( new TPGSetup.SelectorItem(1,"state1",Color.Red.ToArgb())); 
				}
			}catch(Exception err){
				MessageBox.Show ("DoubleTPG_Load: problem during transforming FunctionNode to TPGSetup! " + err.Message);
			}
			m_griditems.P.Clear();

			for (int i=0;i<=m_tpgsetup.SelectorItems.Count-1;i++){
				TPGSetup.SelectorItem temp_item;

				temp_item=m_tpgsetup.SelectorItems[i] as TPGSetup.SelectorItem;

				// The selector value is cast to int and the stored ARGB integer is turned back
				// into a Color.
				m_griditems.P.Add ( new IntegerTPG.GridItem((int)temp_item.Value,temp_item.Label,Color.FromArgb(temp_item.ColorARGB)));
			}

			gridEX1.DataSource=m_griditems.P;

			Delete.Enabled=true;

			gridEX1.Col=1;
		}


		/// <summary>
		/// fills runtime attributes fields
		/// </summary>
		private void FillRuntimeAttributes()
		{
			try{
				// Without an evaluator the check boxes keep their designer defaults. The empty
				// catch means a missing parameter, input or output name silently ends the filling
				// at that point.
				if (m_node != null && m_params.Eval != null)
				{
					// presence of attributes is checked
					IVariable iv = m_node.Parameters["TPG"].DefaultValue;
					VariableItem vi = m_params.Eval.Variables[iv.GUID];
					if (vi != null)
					{
						chkTPGOPCVisible.Checked = vi.OPCVisible;
					}

					cbForcedTimeVis.Checked = m_node.Inputs["f_time"].Status == TerminalStatus.Visible;

					SetOutputControls("y", this.chkyOutside, this.chkyManual, this.tbyManualValue, this.chkyOPCVisible);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Works only when the named terminal casts to an output terminal; otherwise the controls
		/// are left unchanged. Manual mode counts as on for any OutputMode value above 0.
		/// XmlConvert keeps the manual value's text independent of the culture.
		/// </summary>
		void SetOutputControls(string term_name, CheckBox visibility_check_box, CheckBox manual_mode, TextBox manual_value, CheckBox opc_visibility)
		{
			OutputTerminal term_temp = Terminal.SafeTypeCastToOutputTerminal(m_node.Outputs[term_name]);
			if (term_temp != null)
			{
				// sets check boxes
				visibility_check_box.Checked = (term_temp.Status == TerminalStatus.Visible);
				manual_mode.Checked = term_temp.OutputMode.GetInt64Value()>0;

				// manual value
				manual_value.Text = System.Xml.XmlConvert.ToString(term_temp.DefaultValue.GetInt64Value());

				// opc visibility
				BoolTPG.SetOutputOPCVisibility(m_params.Eval.Variables[term_temp.OutputMode.GUID], m_params.Eval.Variables[term_temp.DefaultValue.GUID], opc_visibility);
			}
		}

		/// <summary>
		/// Rebuilds the selector items from the grid list in its order, serializes them, stores the
		/// XML in the node's "inner_string" parameter and returns it.
		/// </summary>
		private string SaveXMLString(){
			m_tpgsetup.SelectorItems.Clear();

			for(int i=0;i<=m_griditems.P.Count-1;i++){
				m_tpgsetup.SelectorItems.Add ((m_griditems.P[i] as GridItem).ToSelectorItem());
			}

			string setup_xml=TPGSetupToXMLStringConversions.SaveTPGSetupItems(m_tpgsetup);

			// serializes tpgsetup into the node
			m_params.SetValue(m_node.Parameters["inner_string"].DefaultValue,setup_xml, false);
			return setup_xml;
		}

		/// <summary>
		/// Saves before opening the editor so it receives the current states. The "inner_string"
		/// parameter therefore changes even if the editor is cancelled.
		/// </summary>
		private void TPGbutton_Click(object sender, System.EventArgs e){
			string setup_xml=SaveXMLString();

			TPGEditor dlg=new TPGEditor( (m_node.Parameters["TPG"].DefaultValue as TPGVariable).GetTPGValue(),setup_xml);

			if (dlg.ShowDialog()==DialogResult.OK){
				//sets new TPG value
				m_params.SetValue(m_node.Parameters["TPG"].DefaultValue,dlg.EditedTPGValue, false);

				Delete.Enabled=false;
			}
		}

		/// <summary>
		/// Chooses the smallest unused integer from 1 to 2000. For existing integers 0,1,3 it picks
		/// 2. If 1 through 2000 are all taken, the loop ends with 2001, and that value is added.
		/// </summary>
		private void Add_Click(object sender, System.EventArgs e)
		{
			gridEX1.DataSource=null;

			int new_item=1;

			bool no_such_entry=true;


			for (new_item=1;new_item<=2000;new_item++){
				no_such_entry=true;
				foreach (GridItem temp_item in m_griditems.P){
					if ( temp_item.Integer==new_item)
					{
						no_such_entry=false;
						break;
					}
				}
				if (no_such_entry){
					break;
				}
			}

			// Integers 1 to 15 get fixed colors and any other value gets gray. This method never
			// produces 0.
			Color col=Color.Gray;

			if (new_item==1){
				col=Color.Orange;
			}

			if (new_item==2){
				col=Color.Red;
			}

			if (new_item==3){
				col=Color.Blue;
			}

			if (new_item==4){
				col=Color.SeaGreen;
			}

			if (new_item==5){
				col=Color.LightBlue;
			}
			if (new_item==6){
				col=Color.Yellow;
			}

			if (new_item==7){
				col=Color.Olive;
			}

			if (new_item==8){
				col=Color.Plum;
			}

			if (new_item==9){
				col=Color.Turquoise;
			}

			if (new_item==10){
				col=Color.Brown;
			}

			if (new_item==11){
				col=Color.Cyan;
			}

			if (new_item==12){
				col=Color.Green;
			}

			if (new_item==13){
				col=Color.Teal;
			}

			if (new_item==14){
				col=Color.Crimson;
			}

			if (new_item==15){
				col=Color.DarkOrange;
			}


			m_griditems.P.Add(new IntegerTPG.GridItem(new_item,String.Format("state{0}",new_item),col));

			gridEX1.DataSource=m_griditems.P;

			gridEX1.Refresh();

			Delete.Enabled=false;
		}

		/// <summary>
		/// Does nothing when the grid is empty or no column is selected. The list index is found
		/// from the "Integer" cell text, the same way as in the custom-edit handlers.
		/// </summary>
		private void Delete_Click(object sender, System.EventArgs e)
		{
			if (gridEX1.RowCount==0 || gridEX1.Col==-1){
				return;
			}

			int row_to_delete=gridEX1.Row;

			string integer_text="";
			integer_text=gridEX1.GetRow().Cells["Integer"].Text;

			for (int i=0;i<=m_griditems.P.Count-1;i++){
				if (integer_text==(m_griditems.P[i] as GridItem).Integer.ToString()){
					row_to_delete=i;
					break;
				}
			}

			// Moves the selection before the removal so it stays in range. With 3 rows and row 2
			// selected it moves to row 1, and Math.Max keeps it at 0 or above.
			int current_grid_index=gridEX1.Row;
			if (current_grid_index>=m_griditems.P.Count-1){
				current_grid_index--;
			}

			gridEX1.Row=System.Math.Max(0,current_grid_index);


			if (row_to_delete>=0 && row_to_delete<=m_griditems.P.Count-1){
				gridEX1.DataSource=null;

				m_griditems.P.RemoveAt(row_to_delete);

				// The remaining items are copied into a new ArrayList and assigned to P before
				// rebinding, so the grid is bound to a fresh list reference.
				ArrayList temp=new ArrayList();

				foreach (GridItem item in m_griditems.P){
					temp.Add(item);
				}

				m_griditems.P=temp;

				gridEX1.DataSource=m_griditems.P;
			}

			gridEX1.Refresh();

			Delete.Enabled=false;
		}

		/// <summary>
		/// The runtime attributes are applied before the state XML is written into the node.
		/// </summary>
		private void btOk_Click(object sender, System.EventArgs e)
		{
			ApplyRuntimeAttributes();
			SaveXMLString();

		}


		/// <summary>
		/// applies specified controls to appropriate output parameters
		/// </summary>
		/// <param name="term_name"></param>
		/// <param name="visibility_check_box"></param>
		/// <param name="manual_mode"></param>
		/// <param name="manual_value"></param>
		/// <param name="opc_visibility"></param>
		void ApplyToOutput(string term_name, CheckBox visibility_check_box, CheckBox manual_mode,
			TextBox manual_value, CheckBox opc_visibility)
		{
			// Sets the terminal's visibility and writes manual mode as 1 or 0. The manual value is
			// parsed with XmlConvert, and text that fails to parse writes 0.
			OutputTerminal term_temp = Terminal.SafeTypeCastToOutputTerminal(m_node.Outputs[term_name]);
			if (term_temp != null)
			{
				term_temp.Status=visibility_check_box.Checked?(TerminalStatus.Visible):(TerminalStatus.NotVisible);
				m_params.SetValue(term_temp.OutputMode, manual_mode.Checked?1:0, false);

				try
				{
					m_params.SetValue(term_temp.DefaultValue, System.Xml.XmlConvert.ToInt64(tbyManualValue.Text), false);
				}
				catch
				{
					m_params.SetValue(term_temp.DefaultValue, 0, false);
				}

				// opc visibility
				VariableItem item_1 = m_params.Eval.Variables[term_temp.OutputMode.GUID];
				VariableItem item_2 = m_params.Eval.Variables[term_temp.DefaultValue.GUID];
				if (item_1 != null)
				{
					item_1.OPCVisible = opc_visibility.Checked;
				}
				if (item_2 != null)
				{
					item_2.OPCVisible = opc_visibility.Checked;
				}
				VariableItem item_3 = m_params.Eval.Variables[term_temp.Variable.GUID];
				if (item_3 != null)
				{
					item_3.OPCVisible = opc_visibility.Checked;
				}
			}
		}

		/// <summary>
		/// applies runtime attributes from the dialog to the FBD node
		/// </summary>
		private void ApplyRuntimeAttributes()
		{
			// The TPG and inner_string variables share one OPC check box and are updated only when
			// the TPG variable exists. Any exception stops the remaining steps silently.
			try
			{
				if (m_node != null && m_params.Eval != null)
				{
					// presence of attributes is checked
					IVariable iv = m_node.Parameters["TPG"].DefaultValue;
					VariableItem vi = m_params.Eval.Variables[iv.GUID];

					IVariable iv2 = m_node.Parameters["inner_string"].DefaultValue;
					VariableItem vi2 = m_params.Eval.Variables[iv2.GUID];

					if (vi != null)
					{
						vi.OPCVisible = chkTPGOPCVisible.Checked;
						vi2.OPCVisible = chkTPGOPCVisible.Checked;
					}

					m_node.Inputs["f_time"].Status = cbForcedTimeVis.Checked? TerminalStatus.Visible : TerminalStatus.NotVisible;

					ApplyToOutput("y", this.chkyOutside, this.chkyManual, this.tbyManualValue, this.chkyOPCVisible);
				}
			}
			catch
			{
			}

		}

		/// <summary>
		/// Delete is enabled only after a click while rows exist and a column is selected.
		/// </summary>
		private void Grid_Click(object sender, System.EventArgs e)
		{
			if (gridEX1.RowCount>0 && gridEX1.Col!=-1){
				Delete.Enabled=true;
			}else{
				Delete.Enabled=false;
			}

		}

		/// <summary>
		/// Leaving the group box disables Delete, so after an add, a delete or a focus change, a
		/// fresh grid click is needed before deleting.
		/// </summary>
		private void TPG_Group_Leaved(object sender, System.EventArgs e)
		{
			Delete.Enabled=false;
		}

		#region Nested type: GridItem

		/// <summary>
		/// One grid row: Integer is the state value, Description its label and MyColor its display
		/// color. ToSelectorItem stores the color as an ARGB integer.
		/// </summary>
		public class GridItem
		{
			private string m_description;
			private int m_integer;
			private Color m_color;
			
			/// <summary>
			/// integer property !
			/// </summary>
			public int Integer{
				get { return m_integer;}
				set { m_integer=value;}
			}

			/// <summary>
			/// Used as the displayed state label
			/// </summary>
			public string Description{
				get { return m_description;}
				set { m_description=value;}
			}

			public Color MyColor{
				get { return m_color;}
				set { m_color=value;}
			}

			public GridItem ()
			{
				m_integer=1;
				m_description="";
				m_color=Color.Red;
			}

			public GridItem (int m_integer, string m_description,Color m_color)
			{
				this.m_integer=m_integer;
				this.m_description=m_description;
				this.m_color=m_color;
			}

			public GridItem Clone()
			{
				return new GridItem (m_integer,m_description,m_color);
			}

			public TPGSetup.SelectorItem ToSelectorItem()
			{
				return new TPGSetup.SelectorItem(m_integer,m_description,m_color.ToArgb());
			}
		}
		#endregion

		#region Nested type: GridItems

		/// <summary>
		/// Holds the list behind the grid. Delete replaces P, so callers must bind the grid to the
		/// current P rather than keep an old reference.
		/// </summary>
		public class GridItems
		{
			private ArrayList m_p;
		
			public ArrayList P
			{
				get { return m_p;}
				set { m_p=value;}
			}

			public GridItems ()
			{
				m_p=new ArrayList();
				// Starts with one entry, which the grid shows until Load replaces the list's
				// contents.
				m_p.Add(new GridItem(1,"Description - 1",Color.Red));
			}
		}
		#endregion
	}
}
