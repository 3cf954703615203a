/*
 * Edits a linear interpolation node: ten points with X, Y and an enable flag, a calibration mode,
 * X limits with their enable flags, and three outputs. The constructor builds the controls, copies
 * node values into them with SetControls, and snapshots each point's enable flag and X. Ticking a
 * point's enable box writes that flag to the node at once and, in calibration mode, fills the
 * point's X box with the live value of input x. On OK, the closing handler calls GetControls to
 * parse and commit all values, and keeps the dialog open if parsing fails; on Cancel or Escape it
 * restores the snapshot. Controls are found by names built from parameter names, such as chb_OPC_
 * plus X1.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.CustomDialogs;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDBoxes.Interface.WinForms.CustomDialogs
{
    /// <summary>
    /// B80_Linear_Interpolation node configuration dialog
    /// </summary>
    public class B80_LinearInterpolationDialog : Form
    {

        #region Designer Variables

        /// <summary>
        /// Released by Dispose only when it is not null and disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// SetControls, GetControls and the enable handler look up point controls by name in this
        /// box's Controls, so every tb_X, tb_Y, chb_E, chb_Out_ and chb_OPC_ point control must
        /// stay a direct child of it.
        /// </summary>
        private System.Windows.Forms.GroupBox gbPointsDefinition;
        private System.Windows.Forms.CheckBox chb_E1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tb_Y1;
        private System.Windows.Forms.TextBox tb_X1;
        private System.Windows.Forms.CheckBox chb_E2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tb_Y2;
        private System.Windows.Forms.TextBox tb_X2;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.CheckBox chb_E10;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox tb_Y10;
        private System.Windows.Forms.TextBox tb_X10;
        private System.Windows.Forms.CheckBox chb_E9;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tb_Y9;
        private System.Windows.Forms.TextBox tb_X9;
        private System.Windows.Forms.CheckBox chb_E8;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tb_Y8;
        private System.Windows.Forms.TextBox tb_X8;
        private System.Windows.Forms.CheckBox chb_E7;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tb_Y7;
        private System.Windows.Forms.TextBox tb_X7;
        private System.Windows.Forms.CheckBox chb_E6;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tb_Y6;
        private System.Windows.Forms.TextBox tb_X6;
        private System.Windows.Forms.CheckBox chb_E5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tb_Y5;
        private System.Windows.Forms.TextBox tb_X5;
        private System.Windows.Forms.CheckBox chb_E4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tb_Y4;
        private System.Windows.Forms.TextBox tb_X4;
        private System.Windows.Forms.CheckBox chb_E3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tb_Y3;
        private System.Windows.Forms.TextBox tb_X3;
        private System.Windows.Forms.Button bt_OK;
        private System.Windows.Forms.Button bt_Cancel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox chb_Man_Y;
        private System.Windows.Forms.TextBox tb_Man_Y;
        private System.Windows.Forms.CheckBox chb_OPC_Y;
        private System.Windows.Forms.CheckBox chb_Out_Y;
        private System.Windows.Forms.CheckBox chb_Out_X10;
        private System.Windows.Forms.CheckBox chb_Out_X9;
        private System.Windows.Forms.CheckBox chb_Out_X8;
        private System.Windows.Forms.CheckBox chb_Out_X7;
        private System.Windows.Forms.CheckBox chb_Out_X6;
        private System.Windows.Forms.CheckBox chb_Out_X5;
        private System.Windows.Forms.CheckBox chb_Out_X4;
        private System.Windows.Forms.CheckBox chb_Out_X3;
        private System.Windows.Forms.CheckBox chb_Out_X2;
        private System.Windows.Forms.CheckBox chb_Out_X1;
        private System.Windows.Forms.CheckBox chb_Out_E10;
        private System.Windows.Forms.CheckBox chb_Out_E9;
        private System.Windows.Forms.CheckBox chb_Out_E8;
        private System.Windows.Forms.CheckBox chb_Out_E7;
        private System.Windows.Forms.CheckBox chb_Out_E6;
        private System.Windows.Forms.CheckBox chb_Out_E5;
        private System.Windows.Forms.CheckBox chb_Out_E4;
        private System.Windows.Forms.CheckBox chb_Out_E3;
        private System.Windows.Forms.CheckBox chb_Out_E2;
        private System.Windows.Forms.CheckBox chb_Out_E1;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.CheckBox chb_OPC_Y10;
        private System.Windows.Forms.CheckBox chb_OPC_Y9;
        private System.Windows.Forms.CheckBox chb_OPC_Y8;
        private System.Windows.Forms.CheckBox chb_OPC_Y7;
        private System.Windows.Forms.CheckBox chb_OPC_Y6;
        private System.Windows.Forms.CheckBox chb_OPC_Y5;
        private System.Windows.Forms.CheckBox chb_OPC_Y4;
        private System.Windows.Forms.CheckBox chb_OPC_Y3;
        private System.Windows.Forms.CheckBox chb_OPC_Y2;
        private System.Windows.Forms.CheckBox chb_OPC_Y1;
        private System.Windows.Forms.CheckBox chb_OPC_X10;
        private System.Windows.Forms.CheckBox chb_OPC_X9;
        private System.Windows.Forms.CheckBox chb_OPC_X8;
        private System.Windows.Forms.CheckBox chb_OPC_X7;
        private System.Windows.Forms.CheckBox chb_OPC_X6;
        private System.Windows.Forms.CheckBox chb_OPC_X5;
        private System.Windows.Forms.CheckBox chb_OPC_X4;
        private System.Windows.Forms.CheckBox chb_OPC_X3;
        private System.Windows.Forms.CheckBox chb_OPC_X2;
        private System.Windows.Forms.CheckBox chb_OPC_X1;
        private System.Windows.Forms.CheckBox chb_OPC_E10;
        private System.Windows.Forms.CheckBox chb_OPC_E9;
        private System.Windows.Forms.CheckBox chb_OPC_E8;
        private System.Windows.Forms.CheckBox chb_OPC_E7;
        private System.Windows.Forms.CheckBox chb_OPC_E6;
        private System.Windows.Forms.CheckBox chb_OPC_E5;
        private System.Windows.Forms.CheckBox chb_OPC_E4;
        private System.Windows.Forms.CheckBox chb_OPC_E3;
        private System.Windows.Forms.CheckBox chb_OPC_E2;
        private System.Windows.Forms.CheckBox chb_OPC_E1;
        private System.Windows.Forms.CheckBox chb_Out_Y10;
        private System.Windows.Forms.CheckBox chb_Out_Y9;
        private System.Windows.Forms.CheckBox chb_Out_Y8;
        private System.Windows.Forms.CheckBox chb_Out_Y7;
        private System.Windows.Forms.CheckBox chb_Out_Y6;
        private System.Windows.Forms.CheckBox chb_Out_Y5;
        private System.Windows.Forms.CheckBox chb_Out_Y4;
        private System.Windows.Forms.CheckBox chb_Out_Y3;
        private System.Windows.Forms.CheckBox chb_Out_Y2;
        private System.Windows.Forms.CheckBox chb_Out_Y1;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.CheckBox checkBox3;
        private System.Windows.Forms.CheckBox checkBox4;
        private System.Windows.Forms.CheckBox checkBox5;
        private System.Windows.Forms.CheckBox checkBox6;
        private System.Windows.Forms.CheckBox checkBox7;
        private System.Windows.Forms.CheckBox checkBox10;
        private System.Windows.Forms.CheckBox checkBox11;
        private System.Windows.Forms.CheckBox checkBox12;
        private System.Windows.Forms.CheckBox checkBox13;
        private System.Windows.Forms.CheckBox checkBox14;
        private System.Windows.Forms.CheckBox chb_CalibrationMode;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox chb_Out_calibration_mode;
        private System.Windows.Forms.CheckBox chb_OPC_calibration_mode;
        /// <summary>
        /// The parameter settings helpers look up the chb_Out_ and chb_OPC_ boxes for e_min, e_max,
        /// x_min and x_max in this box, so those controls must stay its direct children.
        /// </summary>
        private System.Windows.Forms.GroupBox gbRestriction;
        private System.Windows.Forms.TextBox tbMinX;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox tbMaxX;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.CheckBox chb_E_max;
        private System.Windows.Forms.CheckBox chb_E_min;
        private System.Windows.Forms.CheckBox chb_OPC_x_max;
        private System.Windows.Forms.CheckBox chb_OPC_e_max;
        private System.Windows.Forms.CheckBox chb_Out_x_max;
        private System.Windows.Forms.CheckBox chb_Out_e_max;
        private System.Windows.Forms.CheckBox chb_OPC_x_min;
        private System.Windows.Forms.CheckBox chb_OPC_e_min;
        private System.Windows.Forms.CheckBox chb_Out_x_min;
        private System.Windows.Forms.CheckBox chb_Out_e_min;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.CheckBox checkBox15;
        private System.Windows.Forms.CheckBox chb_Out_X_max_alr;
        private System.Windows.Forms.CheckBox chb_OPC_X_max_alr;
        private System.Windows.Forms.CheckBox chb_Man_X_max_alr;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.CheckBox chb_Out_X_min_alr;
        private System.Windows.Forms.CheckBox chb_OPC_X_min_alr;
        private System.Windows.Forms.CheckBox chb_Man_X_min_alr;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label22;
        /// <summary>
        /// Serves as the manual value control of output x_max_alr. The output helpers accept a
        /// check box here only when that output's value type is bool.
        /// </summary>
        private System.Windows.Forms.CheckBox chb_Man_X_max_alr_value;
        private System.Windows.Forms.CheckBox chb_Man_X_min_alr_Value;

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on explicit disposal; on finalization only the base
            // class runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer Method

        /// <summary>
        /// D o no modify this method implementaion !
        /// </summary>
        private void InitializeComponent()
        {
            this.gbPointsDefinition = new System.Windows.Forms.GroupBox();
            this.label16 = new System.Windows.Forms.Label();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            this.checkBox4 = new System.Windows.Forms.CheckBox();
            this.checkBox5 = new System.Windows.Forms.CheckBox();
            this.checkBox6 = new System.Windows.Forms.CheckBox();
            this.checkBox7 = new System.Windows.Forms.CheckBox();
            this.checkBox10 = new System.Windows.Forms.CheckBox();
            this.checkBox11 = new System.Windows.Forms.CheckBox();
            this.checkBox12 = new System.Windows.Forms.CheckBox();
            this.checkBox13 = new System.Windows.Forms.CheckBox();
            this.checkBox14 = new System.Windows.Forms.CheckBox();
            this.label15 = new System.Windows.Forms.Label();
            this.chb_OPC_Y10 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y9 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y8 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y7 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y6 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y5 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y4 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y3 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y2 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y1 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X10 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X9 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X8 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X7 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X6 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X5 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X4 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X3 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X2 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X1 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E10 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E9 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E8 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E7 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E6 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E5 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E4 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E3 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E2 = new System.Windows.Forms.CheckBox();
            this.chb_OPC_E1 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y10 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y9 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y8 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y7 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y6 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y5 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y4 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y3 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y2 = new System.Windows.Forms.CheckBox();
            this.chb_Out_Y1 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X10 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X9 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X8 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X7 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X6 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X5 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X4 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X3 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X2 = new System.Windows.Forms.CheckBox();
            this.chb_Out_X1 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E10 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E9 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E8 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E7 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E6 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E5 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E4 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E3 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E2 = new System.Windows.Forms.CheckBox();
            this.chb_Out_E1 = new System.Windows.Forms.CheckBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.chb_E10 = new System.Windows.Forms.CheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.tb_Y10 = new System.Windows.Forms.TextBox();
            this.tb_X10 = new System.Windows.Forms.TextBox();
            this.chb_E9 = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tb_Y9 = new System.Windows.Forms.TextBox();
            this.tb_X9 = new System.Windows.Forms.TextBox();
            this.chb_E8 = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tb_Y8 = new System.Windows.Forms.TextBox();
            this.tb_X8 = new System.Windows.Forms.TextBox();
            this.chb_E7 = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tb_Y7 = new System.Windows.Forms.TextBox();
            this.tb_X7 = new System.Windows.Forms.TextBox();
            this.chb_E6 = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tb_Y6 = new System.Windows.Forms.TextBox();
            this.tb_X6 = new System.Windows.Forms.TextBox();
            this.chb_E5 = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tb_Y5 = new System.Windows.Forms.TextBox();
            this.tb_X5 = new System.Windows.Forms.TextBox();
            this.chb_E4 = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tb_Y4 = new System.Windows.Forms.TextBox();
            this.tb_X4 = new System.Windows.Forms.TextBox();
            this.chb_E3 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tb_Y3 = new System.Windows.Forms.TextBox();
            this.tb_X3 = new System.Windows.Forms.TextBox();
            this.chb_E2 = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tb_Y2 = new System.Windows.Forms.TextBox();
            this.tb_X2 = new System.Windows.Forms.TextBox();
            this.chb_E1 = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tb_Y1 = new System.Windows.Forms.TextBox();
            this.tb_X1 = new System.Windows.Forms.TextBox();
            this.bt_OK = new System.Windows.Forms.Button();
            this.bt_Cancel = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chb_Man_X_max_alr_value = new System.Windows.Forms.CheckBox();
            this.chb_Man_X_min_alr_Value = new System.Windows.Forms.CheckBox();
            this.chb_Out_X_max_alr = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X_max_alr = new System.Windows.Forms.CheckBox();
            this.chb_Man_X_max_alr = new System.Windows.Forms.CheckBox();
            this.label24 = new System.Windows.Forms.Label();
            this.chb_Out_X_min_alr = new System.Windows.Forms.CheckBox();
            this.chb_OPC_X_min_alr = new System.Windows.Forms.CheckBox();
            this.chb_Man_X_min_alr = new System.Windows.Forms.CheckBox();
            this.label23 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.chb_Out_Y = new System.Windows.Forms.CheckBox();
            this.chb_OPC_Y = new System.Windows.Forms.CheckBox();
            this.tb_Man_Y = new System.Windows.Forms.TextBox();
            this.chb_Man_Y = new System.Windows.Forms.CheckBox();
            this.chb_CalibrationMode = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chb_Out_calibration_mode = new System.Windows.Forms.CheckBox();
            this.chb_OPC_calibration_mode = new System.Windows.Forms.CheckBox();
            this.gbRestriction = new System.Windows.Forms.GroupBox();
            this.label21 = new System.Windows.Forms.Label();
            this.chb_E_max = new System.Windows.Forms.CheckBox();
            this.chb_E_min = new System.Windows.Forms.CheckBox();
            this.chb_OPC_x_max = new System.Windows.Forms.CheckBox();
            this.chb_OPC_e_max = new System.Windows.Forms.CheckBox();
            this.chb_Out_x_max = new System.Windows.Forms.CheckBox();
            this.chb_Out_e_max = new System.Windows.Forms.CheckBox();
            this.chb_OPC_x_min = new System.Windows.Forms.CheckBox();
            this.chb_OPC_e_min = new System.Windows.Forms.CheckBox();
            this.chb_Out_x_min = new System.Windows.Forms.CheckBox();
            this.chb_Out_e_min = new System.Windows.Forms.CheckBox();
            this.label19 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.checkBox15 = new System.Windows.Forms.CheckBox();
            this.label18 = new System.Windows.Forms.Label();
            this.tbMaxX = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.tbMinX = new System.Windows.Forms.TextBox();
            this.gbPointsDefinition.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.gbRestriction.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbPointsDefinition
            // 
            this.gbPointsDefinition.Controls.Add(this.label16);
            this.gbPointsDefinition.Controls.Add(this.checkBox3);
            this.gbPointsDefinition.Controls.Add(this.checkBox4);
            this.gbPointsDefinition.Controls.Add(this.checkBox5);
            this.gbPointsDefinition.Controls.Add(this.checkBox6);
            this.gbPointsDefinition.Controls.Add(this.checkBox7);
            this.gbPointsDefinition.Controls.Add(this.checkBox10);
            this.gbPointsDefinition.Controls.Add(this.checkBox11);
            this.gbPointsDefinition.Controls.Add(this.checkBox12);
            this.gbPointsDefinition.Controls.Add(this.checkBox13);
            this.gbPointsDefinition.Controls.Add(this.checkBox14);
            this.gbPointsDefinition.Controls.Add(this.label15);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y10);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y9);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y8);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y7);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y6);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y5);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y4);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y3);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y2);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_Y1);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X10);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X9);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X8);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X7);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X6);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X5);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X4);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X3);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X2);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_X1);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E10);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E9);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E8);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E7);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E6);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E5);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E4);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E3);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E2);
            this.gbPointsDefinition.Controls.Add(this.chb_OPC_E1);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y10);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y9);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y8);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y7);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y6);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y5);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y4);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y3);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y2);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_Y1);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X10);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X9);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X8);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X7);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X6);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X5);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X4);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X3);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X2);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_X1);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E10);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E9);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E8);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E7);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E6);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E5);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E4);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E3);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E2);
            this.gbPointsDefinition.Controls.Add(this.chb_Out_E1);
            this.gbPointsDefinition.Controls.Add(this.label14);
            this.gbPointsDefinition.Controls.Add(this.label13);
            this.gbPointsDefinition.Controls.Add(this.label12);
            this.gbPointsDefinition.Controls.Add(this.label11);
            this.gbPointsDefinition.Controls.Add(this.chb_E10);
            this.gbPointsDefinition.Controls.Add(this.label10);
            this.gbPointsDefinition.Controls.Add(this.tb_Y10);
            this.gbPointsDefinition.Controls.Add(this.tb_X10);
            this.gbPointsDefinition.Controls.Add(this.chb_E9);
            this.gbPointsDefinition.Controls.Add(this.label9);
            this.gbPointsDefinition.Controls.Add(this.tb_Y9);
            this.gbPointsDefinition.Controls.Add(this.tb_X9);
            this.gbPointsDefinition.Controls.Add(this.chb_E8);
            this.gbPointsDefinition.Controls.Add(this.label8);
            this.gbPointsDefinition.Controls.Add(this.tb_Y8);
            this.gbPointsDefinition.Controls.Add(this.tb_X8);
            this.gbPointsDefinition.Controls.Add(this.chb_E7);
            this.gbPointsDefinition.Controls.Add(this.label7);
            this.gbPointsDefinition.Controls.Add(this.tb_Y7);
            this.gbPointsDefinition.Controls.Add(this.tb_X7);
            this.gbPointsDefinition.Controls.Add(this.chb_E6);
            this.gbPointsDefinition.Controls.Add(this.label6);
            this.gbPointsDefinition.Controls.Add(this.tb_Y6);
            this.gbPointsDefinition.Controls.Add(this.tb_X6);
            this.gbPointsDefinition.Controls.Add(this.chb_E5);
            this.gbPointsDefinition.Controls.Add(this.label4);
            this.gbPointsDefinition.Controls.Add(this.tb_Y5);
            this.gbPointsDefinition.Controls.Add(this.tb_X5);
            this.gbPointsDefinition.Controls.Add(this.chb_E4);
            this.gbPointsDefinition.Controls.Add(this.label3);
            this.gbPointsDefinition.Controls.Add(this.tb_Y4);
            this.gbPointsDefinition.Controls.Add(this.tb_X4);
            this.gbPointsDefinition.Controls.Add(this.chb_E3);
            this.gbPointsDefinition.Controls.Add(this.label2);
            this.gbPointsDefinition.Controls.Add(this.tb_Y3);
            this.gbPointsDefinition.Controls.Add(this.tb_X3);
            this.gbPointsDefinition.Controls.Add(this.chb_E2);
            this.gbPointsDefinition.Controls.Add(this.label5);
            this.gbPointsDefinition.Controls.Add(this.tb_Y2);
            this.gbPointsDefinition.Controls.Add(this.tb_X2);
            this.gbPointsDefinition.Controls.Add(this.chb_E1);
            this.gbPointsDefinition.Controls.Add(this.label1);
            this.gbPointsDefinition.Controls.Add(this.tb_Y1);
            this.gbPointsDefinition.Controls.Add(this.tb_X1);
            this.gbPointsDefinition.Location = new System.Drawing.Point(7, 12);
            this.gbPointsDefinition.Name = "gbPointsDefinition";
            this.gbPointsDefinition.Size = new System.Drawing.Size(463, 302);
            this.gbPointsDefinition.TabIndex = 0;
            this.gbPointsDefinition.TabStop = false;
            this.gbPointsDefinition.Text = "Points definition";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(397, 21);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(52, 13);
            this.label16.TabIndex = 187;
            this.label16.Text = "E NOTed";
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.Location = new System.Drawing.Point(414, 274);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new System.Drawing.Size(15, 14);
            this.checkBox3.TabIndex = 99;
            this.checkBox3.UseVisualStyleBackColor = true;
            // 
            // checkBox4
            // 
            this.checkBox4.AutoSize = true;
            this.checkBox4.Location = new System.Drawing.Point(414, 248);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new System.Drawing.Size(15, 14);
            this.checkBox4.TabIndex = 89;
            this.checkBox4.UseVisualStyleBackColor = true;
            // 
            // checkBox5
            // 
            this.checkBox5.AutoSize = true;
            this.checkBox5.Location = new System.Drawing.Point(414, 222);
            this.checkBox5.Name = "checkBox5";
            this.checkBox5.Size = new System.Drawing.Size(15, 14);
            this.checkBox5.TabIndex = 79;
            this.checkBox5.UseVisualStyleBackColor = true;
            // 
            // checkBox6
            // 
            this.checkBox6.AutoSize = true;
            this.checkBox6.Location = new System.Drawing.Point(414, 196);
            this.checkBox6.Name = "checkBox6";
            this.checkBox6.Size = new System.Drawing.Size(15, 14);
            this.checkBox6.TabIndex = 69;
            this.checkBox6.UseVisualStyleBackColor = true;
            // 
            // checkBox7
            // 
            this.checkBox7.AutoSize = true;
            this.checkBox7.Location = new System.Drawing.Point(414, 170);
            this.checkBox7.Name = "checkBox7";
            this.checkBox7.Size = new System.Drawing.Size(15, 14);
            this.checkBox7.TabIndex = 59;
            this.checkBox7.UseVisualStyleBackColor = true;
            // 
            // checkBox10
            // 
            this.checkBox10.AutoSize = true;
            this.checkBox10.Location = new System.Drawing.Point(414, 144);
            this.checkBox10.Name = "checkBox10";
            this.checkBox10.Size = new System.Drawing.Size(15, 14);
            this.checkBox10.TabIndex = 49;
            this.checkBox10.UseVisualStyleBackColor = true;
            // 
            // checkBox11
            // 
            this.checkBox11.AutoSize = true;
            this.checkBox11.Location = new System.Drawing.Point(414, 118);
            this.checkBox11.Name = "checkBox11";
            this.checkBox11.Size = new System.Drawing.Size(15, 14);
            this.checkBox11.TabIndex = 39;
            this.checkBox11.UseVisualStyleBackColor = true;
            // 
            // checkBox12
            // 
            this.checkBox12.AutoSize = true;
            this.checkBox12.Location = new System.Drawing.Point(414, 92);
            this.checkBox12.Name = "checkBox12";
            this.checkBox12.Size = new System.Drawing.Size(15, 14);
            this.checkBox12.TabIndex = 29;
            this.checkBox12.UseVisualStyleBackColor = true;
            // 
            // checkBox13
            // 
            this.checkBox13.AutoSize = true;
            this.checkBox13.Location = new System.Drawing.Point(414, 66);
            this.checkBox13.Name = "checkBox13";
            this.checkBox13.Size = new System.Drawing.Size(15, 14);
            this.checkBox13.TabIndex = 19;
            this.checkBox13.UseVisualStyleBackColor = true;
            // 
            // checkBox14
            // 
            this.checkBox14.AutoSize = true;
            this.checkBox14.Location = new System.Drawing.Point(414, 40);
            this.checkBox14.Name = "checkBox14";
            this.checkBox14.Size = new System.Drawing.Size(15, 14);
            this.checkBox14.TabIndex = 9;
            this.checkBox14.UseVisualStyleBackColor = true;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(41, 20);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(14, 13);
            this.label15.TabIndex = 176;
            this.label15.Text = "E";
            // 
            // chb_OPC_Y10
            // 
            this.chb_OPC_Y10.AutoSize = true;
            this.chb_OPC_Y10.Location = new System.Drawing.Point(359, 274);
            this.chb_OPC_Y10.Name = "chb_OPC_Y10";
            this.chb_OPC_Y10.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y10.TabIndex = 98;
            this.chb_OPC_Y10.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y9
            // 
            this.chb_OPC_Y9.AutoSize = true;
            this.chb_OPC_Y9.Location = new System.Drawing.Point(359, 248);
            this.chb_OPC_Y9.Name = "chb_OPC_Y9";
            this.chb_OPC_Y9.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y9.TabIndex = 88;
            this.chb_OPC_Y9.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y8
            // 
            this.chb_OPC_Y8.AutoSize = true;
            this.chb_OPC_Y8.Location = new System.Drawing.Point(359, 222);
            this.chb_OPC_Y8.Name = "chb_OPC_Y8";
            this.chb_OPC_Y8.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y8.TabIndex = 78;
            this.chb_OPC_Y8.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y7
            // 
            this.chb_OPC_Y7.AutoSize = true;
            this.chb_OPC_Y7.Location = new System.Drawing.Point(359, 196);
            this.chb_OPC_Y7.Name = "chb_OPC_Y7";
            this.chb_OPC_Y7.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y7.TabIndex = 68;
            this.chb_OPC_Y7.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y6
            // 
            this.chb_OPC_Y6.AutoSize = true;
            this.chb_OPC_Y6.Location = new System.Drawing.Point(359, 170);
            this.chb_OPC_Y6.Name = "chb_OPC_Y6";
            this.chb_OPC_Y6.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y6.TabIndex = 58;
            this.chb_OPC_Y6.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y5
            // 
            this.chb_OPC_Y5.AutoSize = true;
            this.chb_OPC_Y5.Location = new System.Drawing.Point(359, 144);
            this.chb_OPC_Y5.Name = "chb_OPC_Y5";
            this.chb_OPC_Y5.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y5.TabIndex = 48;
            this.chb_OPC_Y5.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y4
            // 
            this.chb_OPC_Y4.AutoSize = true;
            this.chb_OPC_Y4.Location = new System.Drawing.Point(359, 118);
            this.chb_OPC_Y4.Name = "chb_OPC_Y4";
            this.chb_OPC_Y4.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y4.TabIndex = 38;
            this.chb_OPC_Y4.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y3
            // 
            this.chb_OPC_Y3.AutoSize = true;
            this.chb_OPC_Y3.Location = new System.Drawing.Point(359, 92);
            this.chb_OPC_Y3.Name = "chb_OPC_Y3";
            this.chb_OPC_Y3.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y3.TabIndex = 28;
            this.chb_OPC_Y3.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y2
            // 
            this.chb_OPC_Y2.AutoSize = true;
            this.chb_OPC_Y2.Location = new System.Drawing.Point(359, 66);
            this.chb_OPC_Y2.Name = "chb_OPC_Y2";
            this.chb_OPC_Y2.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y2.TabIndex = 18;
            this.chb_OPC_Y2.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y1
            // 
            this.chb_OPC_Y1.AutoSize = true;
            this.chb_OPC_Y1.Location = new System.Drawing.Point(359, 40);
            this.chb_OPC_Y1.Name = "chb_OPC_Y1";
            this.chb_OPC_Y1.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_Y1.TabIndex = 8;
            this.chb_OPC_Y1.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X10
            // 
            this.chb_OPC_X10.AutoSize = true;
            this.chb_OPC_X10.Location = new System.Drawing.Point(338, 274);
            this.chb_OPC_X10.Name = "chb_OPC_X10";
            this.chb_OPC_X10.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X10.TabIndex = 97;
            this.chb_OPC_X10.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X9
            // 
            this.chb_OPC_X9.AutoSize = true;
            this.chb_OPC_X9.Location = new System.Drawing.Point(338, 248);
            this.chb_OPC_X9.Name = "chb_OPC_X9";
            this.chb_OPC_X9.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X9.TabIndex = 87;
            this.chb_OPC_X9.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X8
            // 
            this.chb_OPC_X8.AutoSize = true;
            this.chb_OPC_X8.Location = new System.Drawing.Point(338, 222);
            this.chb_OPC_X8.Name = "chb_OPC_X8";
            this.chb_OPC_X8.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X8.TabIndex = 77;
            this.chb_OPC_X8.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X7
            // 
            this.chb_OPC_X7.AutoSize = true;
            this.chb_OPC_X7.Location = new System.Drawing.Point(338, 196);
            this.chb_OPC_X7.Name = "chb_OPC_X7";
            this.chb_OPC_X7.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X7.TabIndex = 67;
            this.chb_OPC_X7.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X6
            // 
            this.chb_OPC_X6.AutoSize = true;
            this.chb_OPC_X6.Location = new System.Drawing.Point(338, 170);
            this.chb_OPC_X6.Name = "chb_OPC_X6";
            this.chb_OPC_X6.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X6.TabIndex = 57;
            this.chb_OPC_X6.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X5
            // 
            this.chb_OPC_X5.AutoSize = true;
            this.chb_OPC_X5.Location = new System.Drawing.Point(338, 144);
            this.chb_OPC_X5.Name = "chb_OPC_X5";
            this.chb_OPC_X5.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X5.TabIndex = 47;
            this.chb_OPC_X5.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X4
            // 
            this.chb_OPC_X4.AutoSize = true;
            this.chb_OPC_X4.Location = new System.Drawing.Point(338, 118);
            this.chb_OPC_X4.Name = "chb_OPC_X4";
            this.chb_OPC_X4.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X4.TabIndex = 37;
            this.chb_OPC_X4.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X3
            // 
            this.chb_OPC_X3.AutoSize = true;
            this.chb_OPC_X3.Location = new System.Drawing.Point(338, 92);
            this.chb_OPC_X3.Name = "chb_OPC_X3";
            this.chb_OPC_X3.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X3.TabIndex = 27;
            this.chb_OPC_X3.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X2
            // 
            this.chb_OPC_X2.AutoSize = true;
            this.chb_OPC_X2.Location = new System.Drawing.Point(338, 66);
            this.chb_OPC_X2.Name = "chb_OPC_X2";
            this.chb_OPC_X2.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X2.TabIndex = 17;
            this.chb_OPC_X2.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X1
            // 
            this.chb_OPC_X1.AutoSize = true;
            this.chb_OPC_X1.Location = new System.Drawing.Point(338, 40);
            this.chb_OPC_X1.Name = "chb_OPC_X1";
            this.chb_OPC_X1.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_X1.TabIndex = 7;
            this.chb_OPC_X1.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E10
            // 
            this.chb_OPC_E10.AutoSize = true;
            this.chb_OPC_E10.Location = new System.Drawing.Point(317, 274);
            this.chb_OPC_E10.Name = "chb_OPC_E10";
            this.chb_OPC_E10.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E10.TabIndex = 96;
            this.chb_OPC_E10.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E9
            // 
            this.chb_OPC_E9.AutoSize = true;
            this.chb_OPC_E9.Location = new System.Drawing.Point(317, 248);
            this.chb_OPC_E9.Name = "chb_OPC_E9";
            this.chb_OPC_E9.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E9.TabIndex = 86;
            this.chb_OPC_E9.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E8
            // 
            this.chb_OPC_E8.AutoSize = true;
            this.chb_OPC_E8.Location = new System.Drawing.Point(317, 222);
            this.chb_OPC_E8.Name = "chb_OPC_E8";
            this.chb_OPC_E8.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E8.TabIndex = 76;
            this.chb_OPC_E8.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E7
            // 
            this.chb_OPC_E7.AutoSize = true;
            this.chb_OPC_E7.Location = new System.Drawing.Point(317, 196);
            this.chb_OPC_E7.Name = "chb_OPC_E7";
            this.chb_OPC_E7.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E7.TabIndex = 66;
            this.chb_OPC_E7.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E6
            // 
            this.chb_OPC_E6.AutoSize = true;
            this.chb_OPC_E6.Location = new System.Drawing.Point(317, 170);
            this.chb_OPC_E6.Name = "chb_OPC_E6";
            this.chb_OPC_E6.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E6.TabIndex = 56;
            this.chb_OPC_E6.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E5
            // 
            this.chb_OPC_E5.AutoSize = true;
            this.chb_OPC_E5.Location = new System.Drawing.Point(317, 144);
            this.chb_OPC_E5.Name = "chb_OPC_E5";
            this.chb_OPC_E5.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E5.TabIndex = 46;
            this.chb_OPC_E5.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E4
            // 
            this.chb_OPC_E4.AutoSize = true;
            this.chb_OPC_E4.Location = new System.Drawing.Point(317, 118);
            this.chb_OPC_E4.Name = "chb_OPC_E4";
            this.chb_OPC_E4.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E4.TabIndex = 36;
            this.chb_OPC_E4.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E3
            // 
            this.chb_OPC_E3.AutoSize = true;
            this.chb_OPC_E3.Location = new System.Drawing.Point(317, 92);
            this.chb_OPC_E3.Name = "chb_OPC_E3";
            this.chb_OPC_E3.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E3.TabIndex = 26;
            this.chb_OPC_E3.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E2
            // 
            this.chb_OPC_E2.AutoSize = true;
            this.chb_OPC_E2.Location = new System.Drawing.Point(317, 66);
            this.chb_OPC_E2.Name = "chb_OPC_E2";
            this.chb_OPC_E2.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E2.TabIndex = 16;
            this.chb_OPC_E2.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_E1
            // 
            this.chb_OPC_E1.AutoSize = true;
            this.chb_OPC_E1.Location = new System.Drawing.Point(317, 40);
            this.chb_OPC_E1.Name = "chb_OPC_E1";
            this.chb_OPC_E1.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_E1.TabIndex = 6;
            this.chb_OPC_E1.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y10
            // 
            this.chb_Out_Y10.AutoSize = true;
            this.chb_Out_Y10.Location = new System.Drawing.Point(269, 274);
            this.chb_Out_Y10.Name = "chb_Out_Y10";
            this.chb_Out_Y10.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y10.TabIndex = 95;
            this.chb_Out_Y10.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y9
            // 
            this.chb_Out_Y9.AutoSize = true;
            this.chb_Out_Y9.Location = new System.Drawing.Point(269, 248);
            this.chb_Out_Y9.Name = "chb_Out_Y9";
            this.chb_Out_Y9.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y9.TabIndex = 85;
            this.chb_Out_Y9.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y8
            // 
            this.chb_Out_Y8.AutoSize = true;
            this.chb_Out_Y8.Location = new System.Drawing.Point(269, 222);
            this.chb_Out_Y8.Name = "chb_Out_Y8";
            this.chb_Out_Y8.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y8.TabIndex = 75;
            this.chb_Out_Y8.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y7
            // 
            this.chb_Out_Y7.AutoSize = true;
            this.chb_Out_Y7.Location = new System.Drawing.Point(269, 196);
            this.chb_Out_Y7.Name = "chb_Out_Y7";
            this.chb_Out_Y7.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y7.TabIndex = 65;
            this.chb_Out_Y7.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y6
            // 
            this.chb_Out_Y6.AutoSize = true;
            this.chb_Out_Y6.Location = new System.Drawing.Point(269, 170);
            this.chb_Out_Y6.Name = "chb_Out_Y6";
            this.chb_Out_Y6.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y6.TabIndex = 55;
            this.chb_Out_Y6.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y5
            // 
            this.chb_Out_Y5.AutoSize = true;
            this.chb_Out_Y5.Location = new System.Drawing.Point(269, 144);
            this.chb_Out_Y5.Name = "chb_Out_Y5";
            this.chb_Out_Y5.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y5.TabIndex = 45;
            this.chb_Out_Y5.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y4
            // 
            this.chb_Out_Y4.AutoSize = true;
            this.chb_Out_Y4.Location = new System.Drawing.Point(269, 118);
            this.chb_Out_Y4.Name = "chb_Out_Y4";
            this.chb_Out_Y4.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y4.TabIndex = 35;
            this.chb_Out_Y4.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y3
            // 
            this.chb_Out_Y3.AutoSize = true;
            this.chb_Out_Y3.Location = new System.Drawing.Point(269, 92);
            this.chb_Out_Y3.Name = "chb_Out_Y3";
            this.chb_Out_Y3.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y3.TabIndex = 25;
            this.chb_Out_Y3.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y2
            // 
            this.chb_Out_Y2.AutoSize = true;
            this.chb_Out_Y2.Location = new System.Drawing.Point(269, 66);
            this.chb_Out_Y2.Name = "chb_Out_Y2";
            this.chb_Out_Y2.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y2.TabIndex = 15;
            this.chb_Out_Y2.UseVisualStyleBackColor = true;
            // 
            // chb_Out_Y1
            // 
            this.chb_Out_Y1.AutoSize = true;
            this.chb_Out_Y1.Location = new System.Drawing.Point(269, 40);
            this.chb_Out_Y1.Name = "chb_Out_Y1";
            this.chb_Out_Y1.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_Y1.TabIndex = 5;
            this.chb_Out_Y1.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X10
            // 
            this.chb_Out_X10.AutoSize = true;
            this.chb_Out_X10.Location = new System.Drawing.Point(248, 274);
            this.chb_Out_X10.Name = "chb_Out_X10";
            this.chb_Out_X10.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X10.TabIndex = 94;
            this.chb_Out_X10.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X9
            // 
            this.chb_Out_X9.AutoSize = true;
            this.chb_Out_X9.Location = new System.Drawing.Point(248, 248);
            this.chb_Out_X9.Name = "chb_Out_X9";
            this.chb_Out_X9.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X9.TabIndex = 84;
            this.chb_Out_X9.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X8
            // 
            this.chb_Out_X8.AutoSize = true;
            this.chb_Out_X8.Location = new System.Drawing.Point(248, 222);
            this.chb_Out_X8.Name = "chb_Out_X8";
            this.chb_Out_X8.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X8.TabIndex = 74;
            this.chb_Out_X8.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X7
            // 
            this.chb_Out_X7.AutoSize = true;
            this.chb_Out_X7.Location = new System.Drawing.Point(248, 196);
            this.chb_Out_X7.Name = "chb_Out_X7";
            this.chb_Out_X7.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X7.TabIndex = 64;
            this.chb_Out_X7.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X6
            // 
            this.chb_Out_X6.AutoSize = true;
            this.chb_Out_X6.Location = new System.Drawing.Point(248, 170);
            this.chb_Out_X6.Name = "chb_Out_X6";
            this.chb_Out_X6.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X6.TabIndex = 54;
            this.chb_Out_X6.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X5
            // 
            this.chb_Out_X5.AutoSize = true;
            this.chb_Out_X5.Location = new System.Drawing.Point(248, 144);
            this.chb_Out_X5.Name = "chb_Out_X5";
            this.chb_Out_X5.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X5.TabIndex = 44;
            this.chb_Out_X5.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X4
            // 
            this.chb_Out_X4.AutoSize = true;
            this.chb_Out_X4.Location = new System.Drawing.Point(248, 118);
            this.chb_Out_X4.Name = "chb_Out_X4";
            this.chb_Out_X4.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X4.TabIndex = 34;
            this.chb_Out_X4.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X3
            // 
            this.chb_Out_X3.AutoSize = true;
            this.chb_Out_X3.Location = new System.Drawing.Point(248, 92);
            this.chb_Out_X3.Name = "chb_Out_X3";
            this.chb_Out_X3.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X3.TabIndex = 24;
            this.chb_Out_X3.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X2
            // 
            this.chb_Out_X2.AutoSize = true;
            this.chb_Out_X2.Location = new System.Drawing.Point(248, 66);
            this.chb_Out_X2.Name = "chb_Out_X2";
            this.chb_Out_X2.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X2.TabIndex = 14;
            this.chb_Out_X2.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X1
            // 
            this.chb_Out_X1.AutoSize = true;
            this.chb_Out_X1.Location = new System.Drawing.Point(248, 40);
            this.chb_Out_X1.Name = "chb_Out_X1";
            this.chb_Out_X1.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_X1.TabIndex = 4;
            this.chb_Out_X1.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E10
            // 
            this.chb_Out_E10.AutoSize = true;
            this.chb_Out_E10.Location = new System.Drawing.Point(227, 274);
            this.chb_Out_E10.Name = "chb_Out_E10";
            this.chb_Out_E10.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E10.TabIndex = 93;
            this.chb_Out_E10.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E9
            // 
            this.chb_Out_E9.AutoSize = true;
            this.chb_Out_E9.Location = new System.Drawing.Point(227, 248);
            this.chb_Out_E9.Name = "chb_Out_E9";
            this.chb_Out_E9.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E9.TabIndex = 83;
            this.chb_Out_E9.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E8
            // 
            this.chb_Out_E8.AutoSize = true;
            this.chb_Out_E8.Location = new System.Drawing.Point(227, 222);
            this.chb_Out_E8.Name = "chb_Out_E8";
            this.chb_Out_E8.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E8.TabIndex = 73;
            this.chb_Out_E8.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E7
            // 
            this.chb_Out_E7.AutoSize = true;
            this.chb_Out_E7.Location = new System.Drawing.Point(227, 196);
            this.chb_Out_E7.Name = "chb_Out_E7";
            this.chb_Out_E7.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E7.TabIndex = 63;
            this.chb_Out_E7.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E6
            // 
            this.chb_Out_E6.AutoSize = true;
            this.chb_Out_E6.Location = new System.Drawing.Point(227, 170);
            this.chb_Out_E6.Name = "chb_Out_E6";
            this.chb_Out_E6.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E6.TabIndex = 53;
            this.chb_Out_E6.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E5
            // 
            this.chb_Out_E5.AutoSize = true;
            this.chb_Out_E5.Location = new System.Drawing.Point(227, 144);
            this.chb_Out_E5.Name = "chb_Out_E5";
            this.chb_Out_E5.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E5.TabIndex = 43;
            this.chb_Out_E5.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E4
            // 
            this.chb_Out_E4.AutoSize = true;
            this.chb_Out_E4.Location = new System.Drawing.Point(227, 118);
            this.chb_Out_E4.Name = "chb_Out_E4";
            this.chb_Out_E4.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E4.TabIndex = 33;
            this.chb_Out_E4.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E3
            // 
            this.chb_Out_E3.AutoSize = true;
            this.chb_Out_E3.Location = new System.Drawing.Point(227, 92);
            this.chb_Out_E3.Name = "chb_Out_E3";
            this.chb_Out_E3.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E3.TabIndex = 23;
            this.chb_Out_E3.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E2
            // 
            this.chb_Out_E2.AutoSize = true;
            this.chb_Out_E2.Location = new System.Drawing.Point(227, 66);
            this.chb_Out_E2.Name = "chb_Out_E2";
            this.chb_Out_E2.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E2.TabIndex = 13;
            this.chb_Out_E2.UseVisualStyleBackColor = true;
            // 
            // chb_Out_E1
            // 
            this.chb_Out_E1.AutoSize = true;
            this.chb_Out_E1.Location = new System.Drawing.Point(227, 40);
            this.chb_Out_E1.Name = "chb_Out_E1";
            this.chb_Out_E1.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_E1.TabIndex = 3;
            this.chb_Out_E1.UseVisualStyleBackColor = true;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(308, 21);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(74, 13);
            this.label14.TabIndex = 115;
            this.label14.Text = "OPC ( E, X, Y)";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(211, 21);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(85, 13);
            this.label13.TabIndex = 114;
            this.label13.Text = "Outside (E, X, Y)";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(168, 19);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(14, 13);
            this.label12.TabIndex = 53;
            this.label12.Text = "Y";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(93, 19);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(14, 13);
            this.label11.TabIndex = 52;
            this.label11.Text = "X";
            // 
            // chb_E10
            // 
            this.chb_E10.AutoSize = true;
            this.chb_E10.Location = new System.Drawing.Point(42, 274);
            this.chb_E10.Name = "chb_E10";
            this.chb_E10.Size = new System.Drawing.Size(15, 14);
            this.chb_E10.TabIndex = 90;
            this.chb_E10.UseVisualStyleBackColor = true;
            this.chb_E10.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(17, 273);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(25, 13);
            this.label10.TabIndex = 50;
            this.label10.Text = "10 :";
            // 
            // tb_Y10
            // 
            this.tb_Y10.Location = new System.Drawing.Point(139, 270);
            this.tb_Y10.Name = "tb_Y10";
            this.tb_Y10.Size = new System.Drawing.Size(70, 20);
            this.tb_Y10.TabIndex = 92;
            // 
            // tb_X10
            // 
            this.tb_X10.Location = new System.Drawing.Point(63, 270);
            this.tb_X10.Name = "tb_X10";
            this.tb_X10.Size = new System.Drawing.Size(70, 20);
            this.tb_X10.TabIndex = 91;
            // 
            // chb_E9
            // 
            this.chb_E9.AutoSize = true;
            this.chb_E9.Location = new System.Drawing.Point(42, 248);
            this.chb_E9.Name = "chb_E9";
            this.chb_E9.Size = new System.Drawing.Size(15, 14);
            this.chb_E9.TabIndex = 80;
            this.chb_E9.UseVisualStyleBackColor = true;
            this.chb_E9.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(17, 247);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(19, 13);
            this.label9.TabIndex = 46;
            this.label9.Text = "9 :";
            // 
            // tb_Y9
            // 
            this.tb_Y9.Location = new System.Drawing.Point(139, 244);
            this.tb_Y9.Name = "tb_Y9";
            this.tb_Y9.Size = new System.Drawing.Size(70, 20);
            this.tb_Y9.TabIndex = 82;
            // 
            // tb_X9
            // 
            this.tb_X9.Location = new System.Drawing.Point(63, 244);
            this.tb_X9.Name = "tb_X9";
            this.tb_X9.Size = new System.Drawing.Size(70, 20);
            this.tb_X9.TabIndex = 81;
            // 
            // chb_E8
            // 
            this.chb_E8.AutoSize = true;
            this.chb_E8.Location = new System.Drawing.Point(42, 222);
            this.chb_E8.Name = "chb_E8";
            this.chb_E8.Size = new System.Drawing.Size(15, 14);
            this.chb_E8.TabIndex = 70;
            this.chb_E8.UseVisualStyleBackColor = true;
            this.chb_E8.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(17, 221);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(19, 13);
            this.label8.TabIndex = 42;
            this.label8.Text = "8 :";
            // 
            // tb_Y8
            // 
            this.tb_Y8.Location = new System.Drawing.Point(139, 218);
            this.tb_Y8.Name = "tb_Y8";
            this.tb_Y8.Size = new System.Drawing.Size(70, 20);
            this.tb_Y8.TabIndex = 72;
            // 
            // tb_X8
            // 
            this.tb_X8.Location = new System.Drawing.Point(63, 218);
            this.tb_X8.Name = "tb_X8";
            this.tb_X8.Size = new System.Drawing.Size(70, 20);
            this.tb_X8.TabIndex = 71;
            // 
            // chb_E7
            // 
            this.chb_E7.AutoSize = true;
            this.chb_E7.Location = new System.Drawing.Point(42, 196);
            this.chb_E7.Name = "chb_E7";
            this.chb_E7.Size = new System.Drawing.Size(15, 14);
            this.chb_E7.TabIndex = 60;
            this.chb_E7.UseVisualStyleBackColor = true;
            this.chb_E7.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(17, 195);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(19, 13);
            this.label7.TabIndex = 38;
            this.label7.Text = "7 :";
            // 
            // tb_Y7
            // 
            this.tb_Y7.Location = new System.Drawing.Point(139, 192);
            this.tb_Y7.Name = "tb_Y7";
            this.tb_Y7.Size = new System.Drawing.Size(70, 20);
            this.tb_Y7.TabIndex = 62;
            // 
            // tb_X7
            // 
            this.tb_X7.Location = new System.Drawing.Point(63, 192);
            this.tb_X7.Name = "tb_X7";
            this.tb_X7.Size = new System.Drawing.Size(70, 20);
            this.tb_X7.TabIndex = 61;
            // 
            // chb_E6
            // 
            this.chb_E6.AutoSize = true;
            this.chb_E6.Location = new System.Drawing.Point(42, 170);
            this.chb_E6.Name = "chb_E6";
            this.chb_E6.Size = new System.Drawing.Size(15, 14);
            this.chb_E6.TabIndex = 50;
            this.chb_E6.UseVisualStyleBackColor = true;
            this.chb_E6.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 169);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(19, 13);
            this.label6.TabIndex = 34;
            this.label6.Text = "6 :";
            // 
            // tb_Y6
            // 
            this.tb_Y6.Location = new System.Drawing.Point(139, 166);
            this.tb_Y6.Name = "tb_Y6";
            this.tb_Y6.Size = new System.Drawing.Size(70, 20);
            this.tb_Y6.TabIndex = 52;
            // 
            // tb_X6
            // 
            this.tb_X6.Location = new System.Drawing.Point(63, 166);
            this.tb_X6.Name = "tb_X6";
            this.tb_X6.Size = new System.Drawing.Size(70, 20);
            this.tb_X6.TabIndex = 51;
            // 
            // chb_E5
            // 
            this.chb_E5.AutoSize = true;
            this.chb_E5.Location = new System.Drawing.Point(42, 144);
            this.chb_E5.Name = "chb_E5";
            this.chb_E5.Size = new System.Drawing.Size(15, 14);
            this.chb_E5.TabIndex = 40;
            this.chb_E5.UseVisualStyleBackColor = true;
            this.chb_E5.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(17, 143);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(19, 13);
            this.label4.TabIndex = 30;
            this.label4.Text = "5 :";
            // 
            // tb_Y5
            // 
            this.tb_Y5.Location = new System.Drawing.Point(139, 140);
            this.tb_Y5.Name = "tb_Y5";
            this.tb_Y5.Size = new System.Drawing.Size(70, 20);
            this.tb_Y5.TabIndex = 42;
            // 
            // tb_X5
            // 
            this.tb_X5.Location = new System.Drawing.Point(63, 140);
            this.tb_X5.Name = "tb_X5";
            this.tb_X5.Size = new System.Drawing.Size(70, 20);
            this.tb_X5.TabIndex = 41;
            // 
            // chb_E4
            // 
            this.chb_E4.AutoSize = true;
            this.chb_E4.Location = new System.Drawing.Point(42, 118);
            this.chb_E4.Name = "chb_E4";
            this.chb_E4.Size = new System.Drawing.Size(15, 14);
            this.chb_E4.TabIndex = 30;
            this.chb_E4.UseVisualStyleBackColor = true;
            this.chb_E4.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(17, 117);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(19, 13);
            this.label3.TabIndex = 26;
            this.label3.Text = "4 :";
            // 
            // tb_Y4
            // 
            this.tb_Y4.Location = new System.Drawing.Point(139, 114);
            this.tb_Y4.Name = "tb_Y4";
            this.tb_Y4.Size = new System.Drawing.Size(70, 20);
            this.tb_Y4.TabIndex = 32;
            // 
            // tb_X4
            // 
            this.tb_X4.Location = new System.Drawing.Point(63, 114);
            this.tb_X4.Name = "tb_X4";
            this.tb_X4.Size = new System.Drawing.Size(70, 20);
            this.tb_X4.TabIndex = 31;
            // 
            // chb_E3
            // 
            this.chb_E3.AutoSize = true;
            this.chb_E3.Location = new System.Drawing.Point(42, 92);
            this.chb_E3.Name = "chb_E3";
            this.chb_E3.Size = new System.Drawing.Size(15, 14);
            this.chb_E3.TabIndex = 20;
            this.chb_E3.UseVisualStyleBackColor = true;
            this.chb_E3.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(19, 13);
            this.label2.TabIndex = 22;
            this.label2.Text = "3 :";
            // 
            // tb_Y3
            // 
            this.tb_Y3.Location = new System.Drawing.Point(139, 88);
            this.tb_Y3.Name = "tb_Y3";
            this.tb_Y3.Size = new System.Drawing.Size(70, 20);
            this.tb_Y3.TabIndex = 22;
            // 
            // tb_X3
            // 
            this.tb_X3.Location = new System.Drawing.Point(63, 88);
            this.tb_X3.Name = "tb_X3";
            this.tb_X3.Size = new System.Drawing.Size(70, 20);
            this.tb_X3.TabIndex = 21;
            // 
            // chb_E2
            // 
            this.chb_E2.AutoSize = true;
            this.chb_E2.Location = new System.Drawing.Point(42, 66);
            this.chb_E2.Name = "chb_E2";
            this.chb_E2.Size = new System.Drawing.Size(15, 14);
            this.chb_E2.TabIndex = 10;
            this.chb_E2.UseVisualStyleBackColor = true;
            this.chb_E2.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(17, 65);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(19, 13);
            this.label5.TabIndex = 18;
            this.label5.Text = "2 :";
            // 
            // tb_Y2
            // 
            this.tb_Y2.Location = new System.Drawing.Point(139, 62);
            this.tb_Y2.Name = "tb_Y2";
            this.tb_Y2.Size = new System.Drawing.Size(70, 20);
            this.tb_Y2.TabIndex = 12;
            // 
            // tb_X2
            // 
            this.tb_X2.Location = new System.Drawing.Point(63, 62);
            this.tb_X2.Name = "tb_X2";
            this.tb_X2.Size = new System.Drawing.Size(70, 20);
            this.tb_X2.TabIndex = 11;
            // 
            // chb_E1
            // 
            this.chb_E1.AutoSize = true;
            this.chb_E1.Location = new System.Drawing.Point(42, 40);
            this.chb_E1.Name = "chb_E1";
            this.chb_E1.Size = new System.Drawing.Size(15, 14);
            this.chb_E1.TabIndex = 0;
            this.chb_E1.UseVisualStyleBackColor = true;
            this.chb_E1.CheckedChanged += new System.EventHandler(this.EnablePoint_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 39);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(19, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "1 :";
            // 
            // tb_Y1
            // 
            this.tb_Y1.Location = new System.Drawing.Point(139, 36);
            this.tb_Y1.Name = "tb_Y1";
            this.tb_Y1.Size = new System.Drawing.Size(70, 20);
            this.tb_Y1.TabIndex = 2;
            // 
            // tb_X1
            // 
            this.tb_X1.Location = new System.Drawing.Point(63, 36);
            this.tb_X1.Name = "tb_X1";
            this.tb_X1.Size = new System.Drawing.Size(70, 20);
            this.tb_X1.TabIndex = 1;
            // 
            // bt_OK
            // 
            this.bt_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bt_OK.Location = new System.Drawing.Point(314, 569);
            this.bt_OK.Name = "bt_OK";
            this.bt_OK.Size = new System.Drawing.Size(75, 23);
            this.bt_OK.TabIndex = 107;
            this.bt_OK.Text = "OK";
            this.bt_OK.UseVisualStyleBackColor = true;
            // 
            // bt_Cancel
            // 
            this.bt_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bt_Cancel.Location = new System.Drawing.Point(397, 569);
            this.bt_Cancel.Name = "bt_Cancel";
            this.bt_Cancel.Size = new System.Drawing.Size(75, 23);
            this.bt_Cancel.TabIndex = 108;
            this.bt_Cancel.Text = "Cancel";
            this.bt_Cancel.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chb_Man_X_max_alr_value);
            this.groupBox2.Controls.Add(this.chb_Man_X_min_alr_Value);
            this.groupBox2.Controls.Add(this.chb_Out_X_max_alr);
            this.groupBox2.Controls.Add(this.chb_OPC_X_max_alr);
            this.groupBox2.Controls.Add(this.chb_Man_X_max_alr);
            this.groupBox2.Controls.Add(this.label24);
            this.groupBox2.Controls.Add(this.chb_Out_X_min_alr);
            this.groupBox2.Controls.Add(this.chb_OPC_X_min_alr);
            this.groupBox2.Controls.Add(this.chb_Man_X_min_alr);
            this.groupBox2.Controls.Add(this.label23);
            this.groupBox2.Controls.Add(this.label22);
            this.groupBox2.Controls.Add(this.chb_Out_Y);
            this.groupBox2.Controls.Add(this.chb_OPC_Y);
            this.groupBox2.Controls.Add(this.tb_Man_Y);
            this.groupBox2.Controls.Add(this.chb_Man_Y);
            this.groupBox2.Location = new System.Drawing.Point(7, 371);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(463, 86);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Outputs";
            // 
            // chb_Man_X_max_alr_value
            // 
            this.chb_Man_X_max_alr_value.AutoSize = true;
            this.chb_Man_X_max_alr_value.Location = new System.Drawing.Point(321, 61);
            this.chb_Man_X_max_alr_value.Name = "chb_Man_X_max_alr_value";
            this.chb_Man_X_max_alr_value.Size = new System.Drawing.Size(15, 14);
            this.chb_Man_X_max_alr_value.TabIndex = 202;
            this.chb_Man_X_max_alr_value.UseVisualStyleBackColor = true;
            // 
            // chb_Man_X_min_alr_Value
            // 
            this.chb_Man_X_min_alr_Value.AutoSize = true;
            this.chb_Man_X_min_alr_Value.Location = new System.Drawing.Point(321, 39);
            this.chb_Man_X_min_alr_Value.Name = "chb_Man_X_min_alr_Value";
            this.chb_Man_X_min_alr_Value.Size = new System.Drawing.Size(15, 14);
            this.chb_Man_X_min_alr_Value.TabIndex = 201;
            this.chb_Man_X_min_alr_Value.UseVisualStyleBackColor = true;
            // 
            // chb_Out_X_max_alr
            // 
            this.chb_Out_X_max_alr.AutoSize = true;
            this.chb_Out_X_max_alr.Location = new System.Drawing.Point(188, 61);
            this.chb_Out_X_max_alr.Name = "chb_Out_X_max_alr";
            this.chb_Out_X_max_alr.Size = new System.Drawing.Size(62, 17);
            this.chb_Out_X_max_alr.TabIndex = 199;
            this.chb_Out_X_max_alr.Text = "Outside";
            this.chb_Out_X_max_alr.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X_max_alr
            // 
            this.chb_OPC_X_max_alr.AutoSize = true;
            this.chb_OPC_X_max_alr.Location = new System.Drawing.Point(101, 61);
            this.chb_OPC_X_max_alr.Name = "chb_OPC_X_max_alr";
            this.chb_OPC_X_max_alr.Size = new System.Drawing.Size(81, 17);
            this.chb_OPC_X_max_alr.TabIndex = 198;
            this.chb_OPC_X_max_alr.Text = "OPC Visible";
            this.chb_OPC_X_max_alr.UseVisualStyleBackColor = true;
            // 
            // chb_Man_X_max_alr
            // 
            this.chb_Man_X_max_alr.AutoSize = true;
            this.chb_Man_X_max_alr.Location = new System.Drawing.Point(256, 61);
            this.chb_Man_X_max_alr.Name = "chb_Man_X_max_alr";
            this.chb_Man_X_max_alr.Size = new System.Drawing.Size(61, 17);
            this.chb_Man_X_max_alr.TabIndex = 200;
            this.chb_Man_X_max_alr.Text = "Manual";
            this.chb_Man_X_max_alr.UseVisualStyleBackColor = true;
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(23, 61);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(55, 13);
            this.label24.TabIndex = 197;
            this.label24.Text = "Max alarm";
            // 
            // chb_Out_X_min_alr
            // 
            this.chb_Out_X_min_alr.AutoSize = true;
            this.chb_Out_X_min_alr.Location = new System.Drawing.Point(188, 39);
            this.chb_Out_X_min_alr.Name = "chb_Out_X_min_alr";
            this.chb_Out_X_min_alr.Size = new System.Drawing.Size(62, 17);
            this.chb_Out_X_min_alr.TabIndex = 194;
            this.chb_Out_X_min_alr.Text = "Outside";
            this.chb_Out_X_min_alr.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_X_min_alr
            // 
            this.chb_OPC_X_min_alr.AutoSize = true;
            this.chb_OPC_X_min_alr.Location = new System.Drawing.Point(101, 39);
            this.chb_OPC_X_min_alr.Name = "chb_OPC_X_min_alr";
            this.chb_OPC_X_min_alr.Size = new System.Drawing.Size(81, 17);
            this.chb_OPC_X_min_alr.TabIndex = 193;
            this.chb_OPC_X_min_alr.Text = "OPC Visible";
            this.chb_OPC_X_min_alr.UseVisualStyleBackColor = true;
            // 
            // chb_Man_X_min_alr
            // 
            this.chb_Man_X_min_alr.AutoSize = true;
            this.chb_Man_X_min_alr.Location = new System.Drawing.Point(256, 39);
            this.chb_Man_X_min_alr.Name = "chb_Man_X_min_alr";
            this.chb_Man_X_min_alr.Size = new System.Drawing.Size(61, 17);
            this.chb_Man_X_min_alr.TabIndex = 195;
            this.chb_Man_X_min_alr.Text = "Manual";
            this.chb_Man_X_min_alr.UseVisualStyleBackColor = true;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(26, 39);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(52, 13);
            this.label23.TabIndex = 192;
            this.label23.Text = "Min alarm";
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(43, 20);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(14, 13);
            this.label22.TabIndex = 191;
            this.label22.Text = "Y";
            // 
            // chb_Out_Y
            // 
            this.chb_Out_Y.AutoSize = true;
            this.chb_Out_Y.Location = new System.Drawing.Point(188, 16);
            this.chb_Out_Y.Name = "chb_Out_Y";
            this.chb_Out_Y.Size = new System.Drawing.Size(62, 17);
            this.chb_Out_Y.TabIndex = 104;
            this.chb_Out_Y.Text = "Outside";
            this.chb_Out_Y.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_Y
            // 
            this.chb_OPC_Y.AutoSize = true;
            this.chb_OPC_Y.Location = new System.Drawing.Point(101, 16);
            this.chb_OPC_Y.Name = "chb_OPC_Y";
            this.chb_OPC_Y.Size = new System.Drawing.Size(81, 17);
            this.chb_OPC_Y.TabIndex = 103;
            this.chb_OPC_Y.Text = "OPC Visible";
            this.chb_OPC_Y.UseVisualStyleBackColor = true;
            // 
            // tb_Man_Y
            // 
            this.tb_Man_Y.Location = new System.Drawing.Point(321, 14);
            this.tb_Man_Y.Name = "tb_Man_Y";
            this.tb_Man_Y.Size = new System.Drawing.Size(126, 20);
            this.tb_Man_Y.TabIndex = 106;
            // 
            // chb_Man_Y
            // 
            this.chb_Man_Y.AutoSize = true;
            this.chb_Man_Y.Location = new System.Drawing.Point(256, 16);
            this.chb_Man_Y.Name = "chb_Man_Y";
            this.chb_Man_Y.Size = new System.Drawing.Size(61, 17);
            this.chb_Man_Y.TabIndex = 105;
            this.chb_Man_Y.Text = "Manual";
            this.chb_Man_Y.UseVisualStyleBackColor = true;
            // 
            // chb_CalibrationMode
            // 
            this.chb_CalibrationMode.AutoSize = true;
            this.chb_CalibrationMode.Checked = true;
            this.chb_CalibrationMode.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chb_CalibrationMode.Location = new System.Drawing.Point(6, 19);
            this.chb_CalibrationMode.Name = "chb_CalibrationMode";
            this.chb_CalibrationMode.Size = new System.Drawing.Size(104, 17);
            this.chb_CalibrationMode.TabIndex = 100;
            this.chb_CalibrationMode.Text = "Calibration mode";
            this.chb_CalibrationMode.UseVisualStyleBackColor = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chb_Out_calibration_mode);
            this.groupBox1.Controls.Add(this.chb_OPC_calibration_mode);
            this.groupBox1.Controls.Add(this.chb_CalibrationMode);
            this.groupBox1.Location = new System.Drawing.Point(7, 320);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(463, 45);
            this.groupBox1.TabIndex = 66;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Options";
            // 
            // chb_Out_calibration_mode
            // 
            this.chb_Out_calibration_mode.AutoSize = true;
            this.chb_Out_calibration_mode.Location = new System.Drawing.Point(201, 19);
            this.chb_Out_calibration_mode.Name = "chb_Out_calibration_mode";
            this.chb_Out_calibration_mode.Size = new System.Drawing.Size(62, 17);
            this.chb_Out_calibration_mode.TabIndex = 102;
            this.chb_Out_calibration_mode.Text = "Outside";
            this.chb_Out_calibration_mode.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_calibration_mode
            // 
            this.chb_OPC_calibration_mode.AutoSize = true;
            this.chb_OPC_calibration_mode.Location = new System.Drawing.Point(115, 19);
            this.chb_OPC_calibration_mode.Name = "chb_OPC_calibration_mode";
            this.chb_OPC_calibration_mode.Size = new System.Drawing.Size(81, 17);
            this.chb_OPC_calibration_mode.TabIndex = 101;
            this.chb_OPC_calibration_mode.Text = "OPC Visible";
            this.chb_OPC_calibration_mode.UseVisualStyleBackColor = true;
            // 
            // gbRestriction
            // 
            this.gbRestriction.Controls.Add(this.label21);
            this.gbRestriction.Controls.Add(this.chb_E_max);
            this.gbRestriction.Controls.Add(this.chb_E_min);
            this.gbRestriction.Controls.Add(this.chb_OPC_x_max);
            this.gbRestriction.Controls.Add(this.chb_OPC_e_max);
            this.gbRestriction.Controls.Add(this.chb_Out_x_max);
            this.gbRestriction.Controls.Add(this.chb_Out_e_max);
            this.gbRestriction.Controls.Add(this.chb_OPC_x_min);
            this.gbRestriction.Controls.Add(this.chb_OPC_e_min);
            this.gbRestriction.Controls.Add(this.chb_Out_x_min);
            this.gbRestriction.Controls.Add(this.chb_Out_e_min);
            this.gbRestriction.Controls.Add(this.label19);
            this.gbRestriction.Controls.Add(this.label20);
            this.gbRestriction.Controls.Add(this.checkBox15);
            this.gbRestriction.Controls.Add(this.label18);
            this.gbRestriction.Controls.Add(this.tbMaxX);
            this.gbRestriction.Controls.Add(this.label17);
            this.gbRestriction.Controls.Add(this.tbMinX);
            this.gbRestriction.Location = new System.Drawing.Point(7, 463);
            this.gbRestriction.Name = "gbRestriction";
            this.gbRestriction.Size = new System.Drawing.Size(463, 91);
            this.gbRestriction.TabIndex = 107;
            this.gbRestriction.TabStop = false;
            this.gbRestriction.Text = "Restriction";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(11, 59);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(26, 13);
            this.label21.TabIndex = 190;
            this.label21.Text = "max";
            // 
            // chb_E_max
            // 
            this.chb_E_max.AutoSize = true;
            this.chb_E_max.Location = new System.Drawing.Point(40, 58);
            this.chb_E_max.Name = "chb_E_max";
            this.chb_E_max.Size = new System.Drawing.Size(15, 14);
            this.chb_E_max.TabIndex = 189;
            this.chb_E_max.UseVisualStyleBackColor = true;
            // 
            // chb_E_min
            // 
            this.chb_E_min.AutoSize = true;
            this.chb_E_min.Location = new System.Drawing.Point(40, 34);
            this.chb_E_min.Name = "chb_E_min";
            this.chb_E_min.Size = new System.Drawing.Size(15, 14);
            this.chb_E_min.TabIndex = 188;
            this.chb_E_min.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_x_max
            // 
            this.chb_OPC_x_max.AutoSize = true;
            this.chb_OPC_x_max.Location = new System.Drawing.Point(338, 59);
            this.chb_OPC_x_max.Name = "chb_OPC_x_max";
            this.chb_OPC_x_max.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_x_max.TabIndex = 128;
            this.chb_OPC_x_max.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_e_max
            // 
            this.chb_OPC_e_max.AutoSize = true;
            this.chb_OPC_e_max.Location = new System.Drawing.Point(317, 59);
            this.chb_OPC_e_max.Name = "chb_OPC_e_max";
            this.chb_OPC_e_max.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_e_max.TabIndex = 127;
            this.chb_OPC_e_max.UseVisualStyleBackColor = true;
            // 
            // chb_Out_x_max
            // 
            this.chb_Out_x_max.AutoSize = true;
            this.chb_Out_x_max.Location = new System.Drawing.Point(248, 59);
            this.chb_Out_x_max.Name = "chb_Out_x_max";
            this.chb_Out_x_max.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_x_max.TabIndex = 125;
            this.chb_Out_x_max.UseVisualStyleBackColor = true;
            // 
            // chb_Out_e_max
            // 
            this.chb_Out_e_max.AutoSize = true;
            this.chb_Out_e_max.Location = new System.Drawing.Point(227, 59);
            this.chb_Out_e_max.Name = "chb_Out_e_max";
            this.chb_Out_e_max.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_e_max.TabIndex = 124;
            this.chb_Out_e_max.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_x_min
            // 
            this.chb_OPC_x_min.AutoSize = true;
            this.chb_OPC_x_min.Location = new System.Drawing.Point(338, 34);
            this.chb_OPC_x_min.Name = "chb_OPC_x_min";
            this.chb_OPC_x_min.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_x_min.TabIndex = 120;
            this.chb_OPC_x_min.UseVisualStyleBackColor = true;
            // 
            // chb_OPC_e_min
            // 
            this.chb_OPC_e_min.AutoSize = true;
            this.chb_OPC_e_min.Location = new System.Drawing.Point(317, 34);
            this.chb_OPC_e_min.Name = "chb_OPC_e_min";
            this.chb_OPC_e_min.Size = new System.Drawing.Size(15, 14);
            this.chb_OPC_e_min.TabIndex = 119;
            this.chb_OPC_e_min.UseVisualStyleBackColor = true;
            // 
            // chb_Out_x_min
            // 
            this.chb_Out_x_min.AutoSize = true;
            this.chb_Out_x_min.Location = new System.Drawing.Point(248, 34);
            this.chb_Out_x_min.Name = "chb_Out_x_min";
            this.chb_Out_x_min.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_x_min.TabIndex = 117;
            this.chb_Out_x_min.UseVisualStyleBackColor = true;
            // 
            // chb_Out_e_min
            // 
            this.chb_Out_e_min.AutoSize = true;
            this.chb_Out_e_min.Location = new System.Drawing.Point(227, 34);
            this.chb_Out_e_min.Name = "chb_Out_e_min";
            this.chb_Out_e_min.Size = new System.Drawing.Size(15, 14);
            this.chb_Out_e_min.TabIndex = 116;
            this.chb_Out_e_min.UseVisualStyleBackColor = true;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(310, 15);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(61, 13);
            this.label19.TabIndex = 123;
            this.label19.Text = "OPC ( E, X)";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(224, 15);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(72, 13);
            this.label20.TabIndex = 122;
            this.label20.Text = "Outside (E, X)";
            // 
            // checkBox15
            // 
            this.checkBox15.AutoSize = true;
            this.checkBox15.Location = new System.Drawing.Point(-45, 33);
            this.checkBox15.Name = "checkBox15";
            this.checkBox15.Size = new System.Drawing.Size(15, 14);
            this.checkBox15.TabIndex = 112;
            this.checkBox15.UseVisualStyleBackColor = true;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(11, 34);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(23, 13);
            this.label18.TabIndex = 111;
            this.label18.Text = "min";
            // 
            // tbMaxX
            // 
            this.tbMaxX.Location = new System.Drawing.Point(63, 57);
            this.tbMaxX.Name = "tbMaxX";
            this.tbMaxX.Size = new System.Drawing.Size(126, 20);
            this.tbMaxX.TabIndex = 110;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(119, 13);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(14, 13);
            this.label17.TabIndex = 107;
            this.label17.Text = "X";
            // 
            // tbMinX
            // 
            this.tbMinX.Location = new System.Drawing.Point(63, 31);
            this.tbMinX.Name = "tbMinX";
            this.tbMinX.Size = new System.Drawing.Size(126, 20);
            this.tbMinX.TabIndex = 106;
            // 
            // B80_LinearInterpolationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(478, 599);
            this.Controls.Add(this.gbRestriction);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.bt_Cancel);
            this.Controls.Add(this.bt_OK);
            this.Controls.Add(this.gbPointsDefinition);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "B80_LinearInterpolationDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Linear interpolation configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.B80_LinearInterpolationDialog_FormClosing);
            this.gbPointsDefinition.ResumeLayout(false);
            this.gbPointsDefinition.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gbRestriction.ResumeLayout(false);
            this.gbRestriction.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        #region Variables

        /// <summary>
        /// Node being edited
        /// </summary>
        B80_LinearInterpolationNode m_Node;

        /// <summary>
        /// Extended params
        /// </summary>
        CustomEditorExtendedParams m_ExtendedParams;

        /// <summary>
        /// Flag preventing checkbox changed event to enter its body during control initialization
        /// </summary>
        bool m_checkEnabled_init = true;

        // Default values storage
        private struct ParametersStateStorage
        {
            /// <summary>
            /// Holds the state of one point when the dialog opened: its enable flag and its X
            /// value.
            /// </summary>
            private bool m_Enabled;
            private double m_X;

            public bool Enabled
            {
                get { return m_Enabled; }
                set { m_Enabled = value; }
            }

            public double X
            {
                get { return m_X; }
                set { m_X = value; }
            }

            /// <summary>
            /// Sets both fields. SetControls does not use this constructor; it writes the fields of
            /// the default array elements directly.
            /// </summary>
            public ParametersStateStorage(bool enabled, double x)
            {
                m_Enabled = enabled;
                m_X = x;
            }
        }

        /// <summary>
        /// Holds one entry per point, with index i - 1 for point i. Because the elements are array
        /// slots of a struct, assigning entry[i - 1].X changes the stored value in place.
        /// </summary>
        private ParametersStateStorage[] m_ParametersStateStorageArray = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Both arguments must be non-null, because SetControls dereferences the node and the
        /// extended params at once.
        /// </summary>
        public B80_LinearInterpolationDialog(B80_LinearInterpolationNode node, CustomEditorExtendedParams extended_params):
            base()
        {
            // Must run before SetControls, which looks up the controls created here by name.
            InitializeComponent();

            m_Node = node;
            m_ExtendedParams = extended_params;
            // Allocated before SetControls because SetControls writes the snapshot into it.
            m_ParametersStateStorageArray = new ParametersStateStorage[10]; 
            // Setting the chb_E boxes here raises CheckedChanged. m_checkEnabled_init is still
            // true, so EnablePoint_CheckedChanged ignores those events and neither commits E nor
            // overwrites X from the live input.
            SetControls();

            // init done; 
            m_checkEnabled_init = false;
        }

        #endregion

        /// <summary>
        /// Set controls content to node values
        /// </summary>
        private void SetControls()
        {
            // points
            for (int i = 1; i <= 10; i++)
            {
                // Point i uses the controls named tb_Xi, tb_Yi and chb_Ei. If any of them is
                // missing or of another type, the point is skipped entirely, including its
                // snapshot entry, which then stays false and 0.
                if (gbPointsDefinition.Controls["tb_X" + i] is TextBox &&
                    gbPointsDefinition.Controls["tb_Y" + i] is TextBox &&
                    gbPointsDefinition.Controls["chb_E" + i] is CheckBox)
                {
                    (gbPointsDefinition.Controls["tb_X" + i] as TextBox).Text = m_Node.Parameters["X" + i].DefaultValue.GetStringValue("");
                    (gbPointsDefinition.Controls["tb_Y" + i] as TextBox).Text = m_Node.Parameters["Y" + i].DefaultValue.GetStringValue("");
                    (gbPointsDefinition.Controls["chb_E" + i] as CheckBox).Checked = m_Node.Parameters["E" + i].DefaultValue.GetBoolValue();

                    // X and Y boxes are editable only for enabled points, the same rule the enable
                    // handler applies later.
                    if (m_Node.Parameters["E" + i].DefaultValue.GetBoolValue())
                    {
                        (gbPointsDefinition.Controls["tb_X" + i] as TextBox).Enabled = true;
                        (gbPointsDefinition.Controls["tb_Y" + i] as TextBox).Enabled = true;
                    }
                    else
                    {
                        (gbPointsDefinition.Controls["tb_X" + i] as TextBox).Enabled = false;
                        (gbPointsDefinition.Controls["tb_Y" + i] as TextBox).Enabled = false;
                    }

                    // Taken before any edit, so Cancel can undo E changes that the enable handler
                    // commits at once, and X values written by an OK attempt that then failed.
                    m_ParametersStateStorageArray[i - 1].Enabled = m_Node.Parameters["E" + i].DefaultValue.GetBoolValue();
                    m_ParametersStateStorageArray[i - 1].X = m_Node.Parameters["X" + i].DefaultValue.GetDoubleValue();

                    // The Out boxes mirror the terminal status. The OPC boxes are only ever set to
                    // true here.
                    SetParamSettings(m_Node.Parameters["X" + i], gbPointsDefinition);
                    SetParamSettings(m_Node.Parameters["Y" + i], gbPointsDefinition);
                    SetParamSettings(m_Node.Parameters["E" + i], gbPointsDefinition);
                }
            }

            // Output y takes a numeric manual value from a text box; the two alarm outputs take a
            // bool from a check box.
            SetOutputTerminalValue(m_Node.Outputs["y"], chb_OPC_Y, chb_Out_Y, chb_Man_Y, tb_Man_Y);
            SetOutputTerminalValue(m_Node.Outputs["x_min_alr"], chb_OPC_X_min_alr, chb_Out_X_min_alr, chb_Man_X_min_alr, chb_Man_X_min_alr_Value);
            SetOutputTerminalValue(m_Node.Outputs["x_max_alr"], chb_OPC_X_max_alr, chb_Out_X_max_alr, chb_Man_X_max_alr, chb_Man_X_max_alr_value);
            
            // e_max, e_min, x_min, x_max, calibration_mode
            chb_CalibrationMode.Checked = m_Node.Parameters["calibration_mode"].DefaultValue.GetBoolValue();
            // The Outside box is ticked exactly when the status is Good, and GetControls maps it
            // back to Good or Bad.
            chb_Out_calibration_mode.Checked = m_Node.Parameters["calibration_mode"].Status == TerminalStatus.Good;
			
			// The variable is looked up by the GUID of the parameter's value. A null result leaves
			// the OPC box as it is.
			VariableItem varItem = m_ExtendedParams.Eval.Variables[m_Node.Parameters["calibration_mode"].DefaultValue.GUID];
			if (varItem != null)
                chb_OPC_calibration_mode.Checked |= varItem.OPCVisible;

            // e_max and e_min are shown as check boxes, while x_min and x_max are shown as text in
            // tbMinX and tbMaxX.
            chb_E_max.Checked = m_Node.Parameters["e_max"].DefaultValue.GetBoolValue();
            chb_E_min.Checked = m_Node.Parameters["e_min"].DefaultValue.GetBoolValue();

            tbMinX.Text = m_Node.Parameters["x_min"].DefaultValue.GetStringValue("");
            tbMaxX.Text = m_Node.Parameters["x_max"].DefaultValue.GetStringValue("");

            // These use the chb_Out_ and chb_OPC_ boxes in gbRestriction, whose names end in the
            // parameter names e_max, e_min, x_max and x_min.
            SetParamSettings(m_Node.Parameters["e_max"], gbRestriction);
            SetParamSettings(m_Node.Parameters["e_min"], gbRestriction);
            SetParamSettings(m_Node.Parameters["x_max"], gbRestriction);
            SetParamSettings(m_Node.Parameters["x_min"], gbRestriction);
        }

        /// <summary>
        /// Handles point enabled checkboxes
        /// </summary>
        private void EnablePoint_CheckedChanged(object sender, EventArgs e)
        {
            // prevent changes being made during constructor call 

            if ((sender is CheckBox) && (!m_checkEnabled_init))
            {
                CheckBox send = sender as CheckBox;

                int pointIndex = 0;
                try
                {
                    // The point number is taken from the check box name: chb_E3 splits on _E into
                    // chb and 3, giving 3, and chb_E10 gives 10. A name with no number after _E
                    // makes the index or Parse throw, and the event is ignored.
                    pointIndex = Int32.Parse(send.Name.Split(new string[]{"_E"}, StringSplitOptions.None)[1]);
                }
                catch
                {
                    return;
                }

                // The enable flag is written and committed to the node at once, not on OK, which
                // is why Cancel has to restore E.
                m_Node.Parameters["E" + pointIndex].DefaultValue.SetBoolValue(send.Checked, ValueAttributes.NowAndGood);
                m_Node.Parameters["E" + pointIndex].DefaultValue.CommitValue(true, true);
                // While the engine is running, the new flag is also passed to SetValue.
                if (m_ExtendedParams.Running)
                {
                    m_ExtendedParams.SetValue(m_Node.Parameters["E" + pointIndex].DefaultValue, send.Checked, false);
                }

                if (send.Checked) // on enabling read current value of X
                {
                    // In calibration mode, enabling a point copies the current value of the
                    // variable bound to input x into the X box, so the point is taken at the
                    // present input. With no bound variable, or no engine variable, the box shows
                    // 0. Only the text changes here; the node's X is written on OK.
                    if (chb_CalibrationMode.Checked)
                    {
                        InputTerminal iTerm = Terminal.SafeTypeCastToInputTerminal(m_Node.Inputs["x"]);
                        double varValue = 0;
                        if (iTerm.Variable != null)
                        {
                            RALROVO.EvaluationEngine.FBD.Variables.IVariable var = m_ExtendedParams.Eval.Variables[iTerm.Variable.GUID].EngineVariable;
                            if (var != null)
                                varValue = var.GetDoubleValue();
                        }

                        (gbPointsDefinition.Controls["tb_X" + pointIndex] as TextBox).Text = varValue.ToString();
                    }

                    (gbPointsDefinition.Controls["tb_X" + pointIndex] as TextBox).Enabled = true;
                    (gbPointsDefinition.Controls["tb_Y" + pointIndex] as TextBox).Enabled = true;
                }
                else
                {
                    (gbPointsDefinition.Controls["tb_X" + pointIndex] as TextBox).Enabled = false;
                    (gbPointsDefinition.Controls["tb_Y" + pointIndex] as TextBox).Enabled = false;
                }
            }
        }

        /// <summary>
        /// Fills data from controls into node
        /// </summary>
        /// <returns></returns>
        private bool GetControls()
        {
            // points
            for (int i = 1; i <= 10; i++)
            {
                // Handles one point at a time. The first X or Y text that fails to parse returns
                // false, and values already set for earlier points in this call stay on the node
                // uncommitted.
                if (gbPointsDefinition.Controls["tb_X" + i] is TextBox &&
                    gbPointsDefinition.Controls["tb_Y" + i] is TextBox &&
                    gbPointsDefinition.Controls["chb_E" + i] is CheckBox)
                {
                    // E is set before parsing, so a point whose X or Y fails still gets its new
                    // enable flag.
                    m_Node.Parameters["E" + i].DefaultValue.SetBoolValue((gbPointsDefinition.Controls["chb_E" + i] as CheckBox).Checked, ValueAttributes.NowAndGood);

                    double tb_x = 0, tb_y = 0;
                    try
                    {
                        // double.Parse uses the current culture, so empty text or text such as abc
                        // throws and the method returns false. Disabled points are parsed too, so
                        // their boxes must also hold numbers.
                        tb_x = double.Parse((gbPointsDefinition.Controls["tb_X" + i] as TextBox).Text);
                        tb_y = double.Parse((gbPointsDefinition.Controls["tb_Y" + i] as TextBox).Text);
                    }
                    catch
                    {
                        return false;
                    }
                    m_Node.Parameters["X" + i].DefaultValue.SetDoubleValue(tb_x, ValueAttributes.NowAndGood);
                    m_Node.Parameters["Y" + i].DefaultValue.SetDoubleValue(tb_y, ValueAttributes.NowAndGood);

                    // Out and OPC settings are copied only after both numbers of the point have
                    // parsed.
                    GetParamSettings(m_Node.Parameters["X" + i], gbPointsDefinition);
                    GetParamSettings(m_Node.Parameters["Y" + i], gbPointsDefinition);
                    GetParamSettings(m_Node.Parameters["E" + i], gbPointsDefinition);
                }
            }

            // Outputs are handled before any X or Y is committed, so a failure here returns false
            // with the points set but not committed.
            if (!GetOutputTerminalValue(m_Node.Outputs["y"], chb_OPC_Y, chb_Out_Y, chb_Man_Y, tb_Man_Y))
                return false;
            if (!GetOutputTerminalValue(m_Node.Outputs["x_min_alr"], chb_OPC_X_min_alr, chb_Out_X_min_alr, chb_Man_X_min_alr, chb_Man_X_min_alr_Value))
                return false;
            if (!GetOutputTerminalValue(m_Node.Outputs["x_max_alr"], chb_OPC_X_max_alr, chb_Out_X_max_alr, chb_Man_X_max_alr, chb_Man_X_max_alr_value))
                return false;

            // Commit and, while running, the push to the engine happen in a second pass, after
            // every point and output has been read successfully.
            for (int i = 1; i <= 10; i++)
            {
                m_Node.Parameters["X" + i].DefaultValue.CommitValue(true, true);
                m_Node.Parameters["Y" + i].DefaultValue.CommitValue(true, true);
                if (m_ExtendedParams.Running)
                {
                    m_ExtendedParams.SetValue(m_Node.Parameters["X" + i].DefaultValue, m_Node.Parameters["X" + i].DefaultValue.GetDoubleValue(), false);
                    m_ExtendedParams.SetValue(m_Node.Parameters["Y" + i].DefaultValue, m_Node.Parameters["Y" + i].DefaultValue.GetDoubleValue(), false);
                }
            }

            // calibration_mode, e_max, e_min, x_min, x_max
            m_Node.Parameters["calibration_mode"].DefaultValue.SetBoolValue(chb_CalibrationMode.Checked, ValueAttributes.NowAndGood);
            // A ticked Outside box maps to Good; an unticked one maps to Bad.
            m_Node.Parameters["calibration_mode"].Status = chb_Out_calibration_mode.Checked ? TerminalStatus.Good : TerminalStatus.Bad;
            VariableItem varItem = m_ExtendedParams.Eval.Variables[m_Node.Parameters["calibration_mode"].DefaultValue.GUID];
            // The OPC flag is only raised here: unticking the box leaves a flag that is already
            // true unchanged.
            if (varItem != null)
                varItem.OPCVisible |= chb_OPC_calibration_mode.Checked;
            m_Node.Parameters["calibration_mode"].DefaultValue.CommitValue(true, true);
            if (m_ExtendedParams.Running)
            {
                m_ExtendedParams.SetValue(m_Node.Parameters["calibration_mode"].DefaultValue, m_Node.Parameters["calibration_mode"].DefaultValue.GetDoubleValue(), false);
            }

            m_Node.Parameters["e_min"].DefaultValue.SetBoolValue(chb_E_min.Checked, ValueAttributes.NowAndGood);
            m_Node.Parameters["e_max"].DefaultValue.SetBoolValue(chb_E_max.Checked, ValueAttributes.NowAndGood);

            double x_min = 0, x_max = 0;
            try
            {
                // The limits parse the same way as point values. A failure returns false after
                // calibration_mode has already been committed.
                x_min = double.Parse(tbMinX.Text);
                x_max = double.Parse(tbMaxX.Text);
            }
            catch
            {
                return false;
            }
            m_Node.Parameters["x_min"].DefaultValue.SetDoubleValue(x_min, ValueAttributes.NowAndGood);
            m_Node.Parameters["x_max"].DefaultValue.SetDoubleValue(x_max, ValueAttributes.NowAndGood);

            // Out and OPC settings for the limits are copied only after both limit values have
            // parsed.
            GetParamSettings(m_Node.Parameters["e_min"], gbRestriction);
            GetParamSettings(m_Node.Parameters["e_max"], gbRestriction);
            GetParamSettings(m_Node.Parameters["x_min"], gbRestriction);
            GetParamSettings(m_Node.Parameters["x_max"], gbRestriction);

            // Limit values and flags are committed only after everything above has succeeded.
            m_Node.Parameters["x_min"].DefaultValue.CommitValue(true, true);
            m_Node.Parameters["x_max"].DefaultValue.CommitValue(true, true);
            m_Node.Parameters["e_min"].DefaultValue.CommitValue(true, true);
            m_Node.Parameters["e_max"].DefaultValue.CommitValue(true, true);

            if (m_ExtendedParams.Running)
            {
                m_ExtendedParams.SetValue(m_Node.Parameters["x_min"].DefaultValue, m_Node.Parameters["x_min"].DefaultValue.GetDoubleValue(), false);
                m_ExtendedParams.SetValue(m_Node.Parameters["x_max"].DefaultValue, m_Node.Parameters["x_max"].DefaultValue.GetDoubleValue(), false);
                m_ExtendedParams.SetValue(m_Node.Parameters["e_min"].DefaultValue, m_Node.Parameters["e_min"].DefaultValue.GetBoolValue(), false);
                m_ExtendedParams.SetValue(m_Node.Parameters["e_max"].DefaultValue, m_Node.Parameters["e_max"].DefaultValue.GetBoolValue(), false);
            }

            // true tells the closing handler that the dialog may close.
            return true;
        }

        /// <summary>
        /// Set Terminal settings (OPC, Out) acccording to controls settings 
        /// </summary>
        /// <param name="terminal">Parameter terminal</param>
        /// <param name="groupBox">Control group box, which contains appropriate parameter controls</param>
        private void GetParamSettings(Terminal terminal, GroupBox groupBox)
        {
            // The terminal is looked up again by name in m_Node.Parameters, so it must be a
            // parameter of this node. Its boxes are found as chb_Out_ plus the name and chb_OPC_
            // plus the name inside groupBox; a missing box gives null and throws.
            ParameterTerminal pTerm = Terminal.SafeTypeCastToParameterTerminal(m_Node.Parameters[terminal.Name]);
            bool isOut = (groupBox.Controls["chb_Out_" + pTerm.Name] as CheckBox).Checked;
            bool isOPC = (groupBox.Controls["chb_OPC_" + pTerm.Name] as CheckBox).Checked;

            VariableItem varItem = m_ExtendedParams.Eval.Variables[pTerm.DefaultValue.GUID];
            // OR keeps an OPC flag that is already true.
            if (varItem != null) 
                varItem.OPCVisible |= isOPC;
            // Ticked Outside means Good; anything else means Bad.
            pTerm.Status = isOut ? TerminalStatus.Good : TerminalStatus.Bad;
        }

        /// <summary>
        /// Set controls settings (OPC, Out) accorging to terminal settings 
        /// </summary>
        /// <param name="terminal">Parameter terminal</param>
        /// <param name="groupBox">Control group box</param>
        private void SetParamSettings(Terminal terminal, GroupBox groupBox)
        {
            // Needs the same named boxes in groupBox as GetParamSettings.
            ParameterTerminal pTerm = Terminal.SafeTypeCastToParameterTerminal(m_Node.Parameters[terminal.Name]);
            
            #region OPC
            //  var to control
            CheckBox opc = groupBox.Controls["chb_OPC_" + pTerm.Name] as CheckBox; 

            VariableItem varItem = m_ExtendedParams.Eval.Variables[pTerm.DefaultValue.GUID];
            // The box is only ever ticked here, never cleared, so a box that is already ticked
            // stays ticked even when the variable is not OPC visible.
            if (varItem != null) 
                opc.Checked |= varItem.OPCVisible;
            #endregion
            
            #region Out
            // terminal status to control
            CheckBox _out = groupBox.Controls["chb_Out_" + pTerm.Name] as CheckBox;

            // Ticked for Good, unticked for any other status.
            _out.Checked = pTerm.Status == TerminalStatus.Good ? true : false;
            #endregion
        }

        /// <summary>
        /// Closing event handler
        /// </summary>
        private void B80_LinearInterpolationDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // bt_OK and bt_Cancel set DialogResult through their DialogResult property before the
            // form closes, so the result selects the path taken here.
            if (DialogResult == DialogResult.OK) // accepted
            {                                  
                // Cancelling the close keeps the dialog open so the user can correct the text. The
                // same message appears for any failed parse, including the limits and the manual
                // output values.
                e.Cancel = !GetControls(); // Fill node values from controls content
                if (e.Cancel)
                    MessageBox.Show("Wrong point parameters (X, Y) !!!",
                                    "Linear interpolation node",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            // Cancel, including the Escape handling in ProcessCmdKey, undoes committed changes to
            // E and X.
            if (DialogResult == DialogResult.Cancel)
            {
                SetParametersToStateBeforeEdit();
            }
            
        }

        /// <summary>
        /// Restore stored parameters to node
        /// </summary>
        private void SetParametersToStateBeforeEdit()
        {
            // points
            for (int i = 1; i <= 10; i++)
            {
                // parameters changes should be set only when values differ
                if (m_Node.Parameters["E" + i].DefaultValue.GetBoolValue() != m_ParametersStateStorageArray[i - 1].Enabled)
                {
                    // Restores the flag saved in SetControls. SetValue is called here whether or
                    // not the engine is running.
                    m_Node.Parameters["E" + i].DefaultValue.SetBoolValue(m_ParametersStateStorageArray[i - 1].Enabled, ValueAttributes.NowAndGood);
                    m_Node.Parameters["E" + i].DefaultValue.CommitValue(true, true);
                    m_ExtendedParams.SetValue(m_Node.Parameters["E" + i].DefaultValue, m_ParametersStateStorageArray[i - 1].Enabled, false);
                }

                // X is compared with exact double equality against the snapshot. For example, with
                // a snapshot of 2.5, a current 2.5 skips the write and a current 3 restores 2.5.
                // Y, the limits, calibration mode and the outputs have no snapshot and are not
                // restored.
                if (m_Node.Parameters["X" + i].DefaultValue.GetDoubleValue() != m_ParametersStateStorageArray[i - 1].X)
                {
                    m_Node.Parameters["X" + i].DefaultValue.SetDoubleValue(m_ParametersStateStorageArray[i - 1].X, ValueAttributes.NowAndGood);
                    m_Node.Parameters["X" + i].DefaultValue.CommitValue(true, true);
                    m_ExtendedParams.SetValue(m_Node.Parameters["X" + i].DefaultValue, m_ParametersStateStorageArray[i - 1].X, false);
                }
            }
        }

        /// <summary>
        /// Close modal dialog on escape
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Only messages with the two codes tested here are checked for Escape. Every message
            // still reaches the base implementation afterwards.
            if ((msg.Msg == 0x100) || (msg.Msg == 0x104))
                switch (keyData)
                {
                    // If the key is "Escape" close the modal dialog
                    case Keys.Escape:
                        // Setting Cancel before Close makes the closing handler restore the
                        // snapshot.
                        DialogResult = DialogResult.Cancel;
                        Close();
                        break;
                }            
            
            // Pass the key and let the method base complete
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Set output terminal value according to controls
        /// </summary>
        /// <returns></returns>
        private bool GetOutputTerminalValue(Terminal term,
            CheckBox chbOPC, CheckBox chbOut, CheckBox chbMan, Control manInputControl)
        {
            // The terminal must be an output terminal. OutputMode, DefaultValue and Variable are
            // each looked up in the evaluator's variables by GUID, and Variable is dereferenced
            // without a check, so the output must have one.
            OutputTerminal oTerm = Terminal.SafeTypeCastToOutputTerminal(term);

            VariableItem vi1 = m_ExtendedParams.Eval.Variables[oTerm.OutputMode.GUID];
            VariableItem vi2 = m_ExtendedParams.Eval.Variables[oTerm.DefaultValue.GUID];
            VariableItem vi3 = m_ExtendedParams.Eval.Variables[oTerm.Variable.GUID];

            // Unlike the parameter helpers, OPC flags are assigned here, so unticking the box
            // clears them on all three variables.
            if (vi1 != null) vi1.OPCVisible = chbOPC.Checked;
            if (vi2 != null) vi2.OPCVisible = chbOPC.Checked;
            if (vi3 != null) vi3.OPCVisible = chbOPC.Checked;

            oTerm.Status = chbOut.Checked ? TerminalStatus.Good : TerminalStatus.Bad;
            // A ticked Manual box becomes output mode 1, otherwise 0. SetValue is called even when
            // the engine is not running.
            m_ExtendedParams.SetValue(oTerm.OutputMode, chbMan.Checked ? 1 : 0, false);

            if (oTerm.DefaultValue.UnderlyingType == typeof(double) || oTerm.DefaultValue.UnderlyingType == typeof(long))
            {
                if (!(manInputControl is TextBox))
                    return false;

                double tmp = 0;
                try
                {
                    tmp = Convert.ToDouble((manInputControl as TextBox).Text);
                }
                catch
                {
                    return false;
                }
                m_ExtendedParams.SetValue(oTerm.DefaultValue, tmp, false);
            }

            // Bool outputs need a check box, and its state becomes the manual value.
            if (oTerm.DefaultValue.UnderlyingType == typeof(bool))
            {
                if (manInputControl is CheckBox)
                {
                    bool tmp = (manInputControl as CheckBox).Checked;
                    m_ExtendedParams.SetValue(oTerm.DefaultValue, tmp, false);
                }
                else return false;
            }

            // Outputs of any other type get only their OPC flags, status and mode.
            return true;
        }

        /// <summary>
        /// Set controls according to output terminal value
        /// </summary>
        private void SetOutputTerminalValue(Terminal term, CheckBox chbOPC, CheckBox chbOut, CheckBox chbMan, Control manInputControl)
        {
            // Mirrors GetOutputTerminalValue in the other direction, reading the same three
            // variables.
            OutputTerminal oTerm = Terminal.SafeTypeCastToOutputTerminal(term);

            #region OPC

            VariableItem vi1 = m_ExtendedParams.Eval.Variables[oTerm.OutputMode.GUID];
            VariableItem vi2 = m_ExtendedParams.Eval.Variables[oTerm.DefaultValue.GUID];
            VariableItem vi3 = m_ExtendedParams.Eval.Variables[oTerm.Variable.GUID];

            // The OPC box is ticked if any of the three variables is OPC visible; it is never
            // cleared here.
            if (vi1 != null) chbOPC.Checked |= vi1.OPCVisible;
            if (vi2 != null) chbOPC.Checked |= vi2.OPCVisible;
            if (vi3 != null) chbOPC.Checked |= vi3.OPCVisible;
            #endregion

            chbOut.Checked = (oTerm.Status == TerminalStatus.Good) ? true : false;
            // Manual is ticked for any mode value above 0, which covers the 1 or 0 written by
            // GetOutputTerminalValue.
            chbMan.Checked = oTerm.OutputMode.GetInt64Value() > 0;

            // long values are shown through GetDoubleValue, so a long output also appears as a
            // double string. A control of the wrong type is left unchanged.
            if ((oTerm.DefaultValue.UnderlyingType == typeof(double)) || (oTerm.DefaultValue.UnderlyingType == typeof(long)))
            {
                if (manInputControl is System.Windows.Forms.TextBox)
                    (manInputControl as TextBox).Text = oTerm.DefaultValue.GetDoubleValue().ToString();
            }
            else if (oTerm.DefaultValue.UnderlyingType == typeof(bool))
            {
                if (manInputControl is CheckBox)
                    (manInputControl as CheckBox).Checked = oTerm.DefaultValue.GetBoolValue();
            }
        }
    }
}
