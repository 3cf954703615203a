/*
 * A modal dialog for editing a module with 32 digital outputs. It shows a module address capped at
 * 255 and starting at 1, plus one text box per output, split across two tab pages of 16 outputs
 * each. Each page also has its own write-limits control. The constructor builds the controls,
 * reopens the tab shown last, gathers the 32 text boxes into one array in output order, keeps the
 * passed variable array and trims both write-limits controls. Closing the form stores the selected
 * tab in a static field for the next instance.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus;
using RALROVO.AlvoTix.HW.Interface.Editors;

#endregion Using Directives

namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
    #region R330BoxEditorForm

    public class R330BoxEditorForm : Form
    {
        #region Other methods

        /// <summary>
        /// Disposes the designer container only on an explicit dispose, not from a finalizer; the
        /// base call runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Other methods

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        internal Janus.Windows.GridEX.EditControls.IntegerUpDown nmModuleAddress;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private Janus.Windows.UI.Tab.UITab tbR330Module;
        private Janus.Windows.UI.Tab.UITabPage pgDO1_16;
        internal ModbusWriteLimitationsAndTransforms writeLimitsDO_1_16;
        private System.Windows.Forms.TextBox tbDO8;
        private System.Windows.Forms.TextBox tbDO7;
        private System.Windows.Forms.TextBox tbDO6;
        private System.Windows.Forms.TextBox tbDO5;
        private System.Windows.Forms.TextBox tbDO4;
        private System.Windows.Forms.TextBox tbDO3;
        private System.Windows.Forms.TextBox tbDO2;
        private System.Windows.Forms.TextBox tbDO1;
        private System.Windows.Forms.Label lbIO5;
        private System.Windows.Forms.Label lbIO4;
        private System.Windows.Forms.Label lbIO6;
        private System.Windows.Forms.Label lbIO8;
        private System.Windows.Forms.Label lbIO7;
        private System.Windows.Forms.Label lbIO3;
        private System.Windows.Forms.Label lbIO1;
        private System.Windows.Forms.Label lbIO2;
        private System.Windows.Forms.TextBox tbDO16;
        private System.Windows.Forms.TextBox tbDO15;
        private System.Windows.Forms.TextBox tbDO14;
        private System.Windows.Forms.TextBox tbDO13;
        private System.Windows.Forms.TextBox tbDO12;
        private System.Windows.Forms.TextBox tbDO11;
        private System.Windows.Forms.TextBox tbDO10;
        private System.Windows.Forms.TextBox tbDO9;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label30;
        private Janus.Windows.UI.Tab.UITabPage pgDO17_32;
        private System.Windows.Forms.TextBox tbDO32;
        private System.Windows.Forms.TextBox tbDO31;
        private System.Windows.Forms.TextBox tbDO30;
        private System.Windows.Forms.TextBox tbDO29;
        private System.Windows.Forms.TextBox tbDO28;
        private System.Windows.Forms.TextBox tbDO27;
        private System.Windows.Forms.TextBox tbDO26;
        private System.Windows.Forms.TextBox tbDO25;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.Label label38;
        internal ModbusWriteLimitationsAndTransforms writeLimitsDO_17_32;
        private System.Windows.Forms.TextBox tbDO24;
        private System.Windows.Forms.TextBox tbDO23;
        private System.Windows.Forms.TextBox tbDO22;
        private System.Windows.Forms.TextBox tbDO21;
        private System.Windows.Forms.TextBox tbDO20;
        private System.Windows.Forms.TextBox tbDO19;
        private System.Windows.Forms.TextBox tbDO18;
        private System.Windows.Forms.TextBox tbDO17;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label label46;

        /// <summary>
        /// Builds every control. Layout is suspended on the tab, both pages and the form while
        /// properties are set, then resumed, so positions are computed once. Both pages use
        /// identical coordinates and per-page tab indexes 0–15 for the text boxes and 16 for the
        /// write-limits control, because only one page is visible at a time.
        /// </summary>
        private void InitializeComponent()
        {
            this.nmModuleAddress = new Janus.Windows.GridEX.EditControls.IntegerUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.tbR330Module = new Janus.Windows.UI.Tab.UITab();
            this.tbDO16 = new System.Windows.Forms.TextBox();
            this.tbDO15 = new System.Windows.Forms.TextBox();
            this.tbDO14 = new System.Windows.Forms.TextBox();
            this.tbDO13 = new System.Windows.Forms.TextBox();
            this.tbDO12 = new System.Windows.Forms.TextBox();
            this.tbDO11 = new System.Windows.Forms.TextBox();
            this.tbDO10 = new System.Windows.Forms.TextBox();
            this.tbDO9 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.tbDO8 = new System.Windows.Forms.TextBox();
            this.tbDO7 = new System.Windows.Forms.TextBox();
            this.tbDO6 = new System.Windows.Forms.TextBox();
            this.tbDO5 = new System.Windows.Forms.TextBox();
            this.tbDO4 = new System.Windows.Forms.TextBox();
            this.tbDO3 = new System.Windows.Forms.TextBox();
            this.tbDO2 = new System.Windows.Forms.TextBox();
            this.tbDO1 = new System.Windows.Forms.TextBox();
            this.lbIO5 = new System.Windows.Forms.Label();
            this.lbIO4 = new System.Windows.Forms.Label();
            this.lbIO6 = new System.Windows.Forms.Label();
            this.lbIO8 = new System.Windows.Forms.Label();
            this.lbIO7 = new System.Windows.Forms.Label();
            this.lbIO3 = new System.Windows.Forms.Label();
            this.lbIO1 = new System.Windows.Forms.Label();
            this.lbIO2 = new System.Windows.Forms.Label();
            this.tbDO32 = new System.Windows.Forms.TextBox();
            this.tbDO31 = new System.Windows.Forms.TextBox();
            this.tbDO30 = new System.Windows.Forms.TextBox();
            this.tbDO29 = new System.Windows.Forms.TextBox();
            this.tbDO28 = new System.Windows.Forms.TextBox();
            this.tbDO27 = new System.Windows.Forms.TextBox();
            this.tbDO26 = new System.Windows.Forms.TextBox();
            this.tbDO25 = new System.Windows.Forms.TextBox();
            this.label31 = new System.Windows.Forms.Label();
            this.label32 = new System.Windows.Forms.Label();
            this.label33 = new System.Windows.Forms.Label();
            this.label34 = new System.Windows.Forms.Label();
            this.label35 = new System.Windows.Forms.Label();
            this.label36 = new System.Windows.Forms.Label();
            this.label37 = new System.Windows.Forms.Label();
            this.label38 = new System.Windows.Forms.Label();
            this.tbDO24 = new System.Windows.Forms.TextBox();
            this.tbDO23 = new System.Windows.Forms.TextBox();
            this.tbDO22 = new System.Windows.Forms.TextBox();
            this.tbDO21 = new System.Windows.Forms.TextBox();
            this.tbDO20 = new System.Windows.Forms.TextBox();
            this.tbDO19 = new System.Windows.Forms.TextBox();
            this.tbDO18 = new System.Windows.Forms.TextBox();
            this.tbDO17 = new System.Windows.Forms.TextBox();
            this.label39 = new System.Windows.Forms.Label();
            this.label40 = new System.Windows.Forms.Label();
            this.label41 = new System.Windows.Forms.Label();
            this.label42 = new System.Windows.Forms.Label();
            this.label43 = new System.Windows.Forms.Label();
            this.label44 = new System.Windows.Forms.Label();
            this.label45 = new System.Windows.Forms.Label();
            this.label46 = new System.Windows.Forms.Label();
            this.pgDO1_16 = new Janus.Windows.UI.Tab.UITabPage();
            this.writeLimitsDO_1_16 = new ModbusWriteLimitationsAndTransforms();
            this.pgDO17_32 = new Janus.Windows.UI.Tab.UITabPage();
            this.writeLimitsDO_17_32 = new ModbusWriteLimitationsAndTransforms();
            ((System.ComponentModel.ISupportInitialize)(this.tbR330Module)).BeginInit();
            this.tbR330Module.SuspendLayout();
            this.pgDO1_16.SuspendLayout();
            this.pgDO17_32.SuspendLayout();
            this.SuspendLayout();
            // 
            // nmModuleAddress
            // 
            this.nmModuleAddress.Location = new System.Drawing.Point(107, 7);
            this.nmModuleAddress.Maximum = 255;
            this.nmModuleAddress.Name = "nmModuleAddress";
            this.nmModuleAddress.Size = new System.Drawing.Size(48, 20);
            this.nmModuleAddress.TabIndex = 0;
            this.nmModuleAddress.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.nmModuleAddress.Value = 1;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(12, 9);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(128, 16);
            this.label8.TabIndex = 20;
            this.label8.Text = "Module address";
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(644, 522);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 101;
            this.btCancel.Text = "Cancel";
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(564, 522);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 23);
            this.btOK.TabIndex = 100;
            this.btOK.Text = "OK";
            // 
            // tbR330Module
            // 
            this.tbR330Module.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbR330Module.Location = new System.Drawing.Point(0, 32);
            this.tbR330Module.Name = "tbR330Module";
            this.tbR330Module.Size = new System.Drawing.Size(727, 484);
            this.tbR330Module.TabIndex = 2;
            this.tbR330Module.TabPages.AddRange(new Janus.Windows.UI.Tab.UITabPage[] {
            this.pgDO1_16,
            this.pgDO17_32});
            this.tbR330Module.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.VS2005;
            // 
            // tbDO16
            // 
            this.tbDO16.Location = new System.Drawing.Point(104, 424);
            this.tbDO16.Name = "tbDO16";
            this.tbDO16.Size = new System.Drawing.Size(359, 20);
            this.tbDO16.TabIndex = 15;
            this.tbDO16.Text = "DO 16";
            // 
            // tbDO15
            // 
            this.tbDO15.Location = new System.Drawing.Point(104, 400);
            this.tbDO15.Name = "tbDO15";
            this.tbDO15.Size = new System.Drawing.Size(359, 20);
            this.tbDO15.TabIndex = 14;
            this.tbDO15.Text = "DO 15";
            // 
            // tbDO14
            // 
            this.tbDO14.Location = new System.Drawing.Point(104, 376);
            this.tbDO14.Name = "tbDO14";
            this.tbDO14.Size = new System.Drawing.Size(359, 20);
            this.tbDO14.TabIndex = 13;
            this.tbDO14.Text = "DO 14";
            // 
            // tbDO13
            // 
            this.tbDO13.Location = new System.Drawing.Point(104, 352);
            this.tbDO13.Name = "tbDO13";
            this.tbDO13.Size = new System.Drawing.Size(359, 20);
            this.tbDO13.TabIndex = 12;
            this.tbDO13.Text = "DO 13";
            // 
            // tbDO12
            // 
            this.tbDO12.Location = new System.Drawing.Point(104, 328);
            this.tbDO12.Name = "tbDO12";
            this.tbDO12.Size = new System.Drawing.Size(359, 20);
            this.tbDO12.TabIndex = 11;
            this.tbDO12.Text = "DO 12";
            // 
            // tbDO11
            // 
            this.tbDO11.Location = new System.Drawing.Point(104, 304);
            this.tbDO11.Name = "tbDO11";
            this.tbDO11.Size = new System.Drawing.Size(359, 20);
            this.tbDO11.TabIndex = 10;
            this.tbDO11.Text = "DO 11";
            // 
            // tbDO10
            // 
            this.tbDO10.Location = new System.Drawing.Point(104, 280);
            this.tbDO10.Name = "tbDO10";
            this.tbDO10.Size = new System.Drawing.Size(359, 20);
            this.tbDO10.TabIndex = 9;
            this.tbDO10.Text = "DO 10";
            // 
            // tbDO9
            // 
            this.tbDO9.Location = new System.Drawing.Point(104, 256);
            this.tbDO9.Name = "tbDO9";
            this.tbDO9.Size = new System.Drawing.Size(359, 20);
            this.tbDO9.TabIndex = 8;
            this.tbDO9.Text = "DO 9";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Location = new System.Drawing.Point(8, 352);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 16);
            this.label1.TabIndex = 42;
            this.label1.Text = "DO 13";
            // 
            // label21
            // 
            this.label21.BackColor = System.Drawing.Color.Transparent;
            this.label21.Location = new System.Drawing.Point(8, 328);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(128, 16);
            this.label21.TabIndex = 41;
            this.label21.Text = "DO 12";
            // 
            // label22
            // 
            this.label22.BackColor = System.Drawing.Color.Transparent;
            this.label22.Location = new System.Drawing.Point(8, 376);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(128, 16);
            this.label22.TabIndex = 43;
            this.label22.Text = "DO 14";
            // 
            // label23
            // 
            this.label23.BackColor = System.Drawing.Color.Transparent;
            this.label23.Location = new System.Drawing.Point(8, 424);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(128, 16);
            this.label23.TabIndex = 45;
            this.label23.Text = "DO 16";
            // 
            // label27
            // 
            this.label27.BackColor = System.Drawing.Color.Transparent;
            this.label27.Location = new System.Drawing.Point(8, 400);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(128, 16);
            this.label27.TabIndex = 44;
            this.label27.Text = "DO 15";
            // 
            // label28
            // 
            this.label28.BackColor = System.Drawing.Color.Transparent;
            this.label28.Location = new System.Drawing.Point(8, 304);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(128, 16);
            this.label28.TabIndex = 40;
            this.label28.Text = "DO 11";
            // 
            // label29
            // 
            this.label29.BackColor = System.Drawing.Color.Transparent;
            this.label29.Location = new System.Drawing.Point(8, 256);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(128, 16);
            this.label29.TabIndex = 38;
            this.label29.Text = "DO 9";
            // 
            // label30
            // 
            this.label30.BackColor = System.Drawing.Color.Transparent;
            this.label30.Location = new System.Drawing.Point(8, 280);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(128, 16);
            this.label30.TabIndex = 39;
            this.label30.Text = "DO 10";
            // 
            // tbDO8
            // 
            this.tbDO8.Location = new System.Drawing.Point(104, 232);
            this.tbDO8.Name = "tbDO8";
            this.tbDO8.Size = new System.Drawing.Size(359, 20);
            this.tbDO8.TabIndex = 7;
            this.tbDO8.Text = "DO 8";
            // 
            // tbDO7
            // 
            this.tbDO7.Location = new System.Drawing.Point(104, 208);
            this.tbDO7.Name = "tbDO7";
            this.tbDO7.Size = new System.Drawing.Size(359, 20);
            this.tbDO7.TabIndex = 6;
            this.tbDO7.Text = "DO 7";
            // 
            // tbDO6
            // 
            this.tbDO6.Location = new System.Drawing.Point(104, 184);
            this.tbDO6.Name = "tbDO6";
            this.tbDO6.Size = new System.Drawing.Size(359, 20);
            this.tbDO6.TabIndex = 5;
            this.tbDO6.Text = "DO 6";
            // 
            // tbDO5
            // 
            this.tbDO5.Location = new System.Drawing.Point(104, 160);
            this.tbDO5.Name = "tbDO5";
            this.tbDO5.Size = new System.Drawing.Size(359, 20);
            this.tbDO5.TabIndex = 4;
            this.tbDO5.Text = "DO 5";
            // 
            // tbDO4
            // 
            this.tbDO4.Location = new System.Drawing.Point(104, 136);
            this.tbDO4.Name = "tbDO4";
            this.tbDO4.Size = new System.Drawing.Size(359, 20);
            this.tbDO4.TabIndex = 3;
            this.tbDO4.Text = "DO 4";
            // 
            // tbDO3
            // 
            this.tbDO3.Location = new System.Drawing.Point(104, 112);
            this.tbDO3.Name = "tbDO3";
            this.tbDO3.Size = new System.Drawing.Size(359, 20);
            this.tbDO3.TabIndex = 2;
            this.tbDO3.Text = "DO 3";
            // 
            // tbDO2
            // 
            this.tbDO2.Location = new System.Drawing.Point(104, 88);
            this.tbDO2.Name = "tbDO2";
            this.tbDO2.Size = new System.Drawing.Size(359, 20);
            this.tbDO2.TabIndex = 1;
            this.tbDO2.Text = "DO 2";
            // 
            // tbDO1
            // 
            this.tbDO1.Location = new System.Drawing.Point(104, 64);
            this.tbDO1.Name = "tbDO1";
            this.tbDO1.Size = new System.Drawing.Size(359, 20);
            this.tbDO1.TabIndex = 0;
            this.tbDO1.Text = "DO 1";
            // 
            // lbIO5
            // 
            this.lbIO5.BackColor = System.Drawing.Color.Transparent;
            this.lbIO5.Location = new System.Drawing.Point(8, 160);
            this.lbIO5.Name = "lbIO5";
            this.lbIO5.Size = new System.Drawing.Size(128, 16);
            this.lbIO5.TabIndex = 25;
            this.lbIO5.Text = "DO 5";
            // 
            // lbIO4
            // 
            this.lbIO4.BackColor = System.Drawing.Color.Transparent;
            this.lbIO4.Location = new System.Drawing.Point(8, 136);
            this.lbIO4.Name = "lbIO4";
            this.lbIO4.Size = new System.Drawing.Size(128, 16);
            this.lbIO4.TabIndex = 24;
            this.lbIO4.Text = "DO 4";
            // 
            // lbIO6
            // 
            this.lbIO6.BackColor = System.Drawing.Color.Transparent;
            this.lbIO6.Location = new System.Drawing.Point(8, 184);
            this.lbIO6.Name = "lbIO6";
            this.lbIO6.Size = new System.Drawing.Size(128, 16);
            this.lbIO6.TabIndex = 26;
            this.lbIO6.Text = "DO 6";
            // 
            // lbIO8
            // 
            this.lbIO8.BackColor = System.Drawing.Color.Transparent;
            this.lbIO8.Location = new System.Drawing.Point(8, 232);
            this.lbIO8.Name = "lbIO8";
            this.lbIO8.Size = new System.Drawing.Size(128, 16);
            this.lbIO8.TabIndex = 28;
            this.lbIO8.Text = "DO 8";
            // 
            // lbIO7
            // 
            this.lbIO7.BackColor = System.Drawing.Color.Transparent;
            this.lbIO7.Location = new System.Drawing.Point(8, 208);
            this.lbIO7.Name = "lbIO7";
            this.lbIO7.Size = new System.Drawing.Size(128, 16);
            this.lbIO7.TabIndex = 27;
            this.lbIO7.Text = "DO 7";
            // 
            // lbIO3
            // 
            this.lbIO3.BackColor = System.Drawing.Color.Transparent;
            this.lbIO3.Location = new System.Drawing.Point(8, 112);
            this.lbIO3.Name = "lbIO3";
            this.lbIO3.Size = new System.Drawing.Size(128, 16);
            this.lbIO3.TabIndex = 21;
            this.lbIO3.Text = "DO 3";
            // 
            // lbIO1
            // 
            this.lbIO1.BackColor = System.Drawing.Color.Transparent;
            this.lbIO1.Location = new System.Drawing.Point(8, 64);
            this.lbIO1.Name = "lbIO1";
            this.lbIO1.Size = new System.Drawing.Size(128, 16);
            this.lbIO1.TabIndex = 17;
            this.lbIO1.Text = "DO 1";
            // 
            // lbIO2
            // 
            this.lbIO2.BackColor = System.Drawing.Color.Transparent;
            this.lbIO2.Location = new System.Drawing.Point(8, 88);
            this.lbIO2.Name = "lbIO2";
            this.lbIO2.Size = new System.Drawing.Size(128, 16);
            this.lbIO2.TabIndex = 19;
            this.lbIO2.Text = "DO 2";
            // 
            // tbDO32
            // 
            this.tbDO32.Location = new System.Drawing.Point(104, 424);
            this.tbDO32.Name = "tbDO32";
            this.tbDO32.Size = new System.Drawing.Size(359, 20);
            this.tbDO32.TabIndex = 15;
            this.tbDO32.Text = "DO 32";
            // 
            // tbDO31
            // 
            this.tbDO31.Location = new System.Drawing.Point(104, 400);
            this.tbDO31.Name = "tbDO31";
            this.tbDO31.Size = new System.Drawing.Size(359, 20);
            this.tbDO31.TabIndex = 14;
            this.tbDO31.Text = "DO 31";
            // 
            // tbDO30
            // 
            this.tbDO30.Location = new System.Drawing.Point(104, 376);
            this.tbDO30.Name = "tbDO30";
            this.tbDO30.Size = new System.Drawing.Size(359, 20);
            this.tbDO30.TabIndex = 13;
            this.tbDO30.Text = "DO 30";
            // 
            // tbDO29
            // 
            this.tbDO29.Location = new System.Drawing.Point(104, 352);
            this.tbDO29.Name = "tbDO29";
            this.tbDO29.Size = new System.Drawing.Size(359, 20);
            this.tbDO29.TabIndex = 12;
            this.tbDO29.Text = "DO 29";
            // 
            // tbDO28
            // 
            this.tbDO28.Location = new System.Drawing.Point(104, 328);
            this.tbDO28.Name = "tbDO28";
            this.tbDO28.Size = new System.Drawing.Size(359, 20);
            this.tbDO28.TabIndex = 11;
            this.tbDO28.Text = "DO 28";
            // 
            // tbDO27
            // 
            this.tbDO27.Location = new System.Drawing.Point(104, 304);
            this.tbDO27.Name = "tbDO27";
            this.tbDO27.Size = new System.Drawing.Size(359, 20);
            this.tbDO27.TabIndex = 10;
            this.tbDO27.Text = "DO 27";
            // 
            // tbDO26
            // 
            this.tbDO26.Location = new System.Drawing.Point(104, 280);
            this.tbDO26.Name = "tbDO26";
            this.tbDO26.Size = new System.Drawing.Size(359, 20);
            this.tbDO26.TabIndex = 9;
            this.tbDO26.Text = "DO 26";
            // 
            // tbDO25
            // 
            this.tbDO25.Location = new System.Drawing.Point(104, 256);
            this.tbDO25.Name = "tbDO25";
            this.tbDO25.Size = new System.Drawing.Size(359, 20);
            this.tbDO25.TabIndex = 8;
            this.tbDO25.Text = "DO 25";
            // 
            // label31
            // 
            this.label31.BackColor = System.Drawing.Color.Transparent;
            this.label31.Location = new System.Drawing.Point(8, 352);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(128, 16);
            this.label31.TabIndex = 75;
            this.label31.Text = "DO 29";
            // 
            // label32
            // 
            this.label32.BackColor = System.Drawing.Color.Transparent;
            this.label32.Location = new System.Drawing.Point(8, 328);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(128, 16);
            this.label32.TabIndex = 74;
            this.label32.Text = "DO 28";
            // 
            // label33
            // 
            this.label33.BackColor = System.Drawing.Color.Transparent;
            this.label33.Location = new System.Drawing.Point(8, 376);
            this.label33.Name = "label33";
            this.label33.Size = new System.Drawing.Size(128, 16);
            this.label33.TabIndex = 76;
            this.label33.Text = "DO 30";
            // 
            // label34
            // 
            this.label34.BackColor = System.Drawing.Color.Transparent;
            this.label34.Location = new System.Drawing.Point(8, 424);
            this.label34.Name = "label34";
            this.label34.Size = new System.Drawing.Size(128, 16);
            this.label34.TabIndex = 78;
            this.label34.Text = "DO 32";
            // 
            // label35
            // 
            this.label35.BackColor = System.Drawing.Color.Transparent;
            this.label35.Location = new System.Drawing.Point(8, 400);
            this.label35.Name = "label35";
            this.label35.Size = new System.Drawing.Size(128, 16);
            this.label35.TabIndex = 77;
            this.label35.Text = "DO 31";
            // 
            // label36
            // 
            this.label36.BackColor = System.Drawing.Color.Transparent;
            this.label36.Location = new System.Drawing.Point(8, 304);
            this.label36.Name = "label36";
            this.label36.Size = new System.Drawing.Size(128, 16);
            this.label36.TabIndex = 73;
            this.label36.Text = "DO 27";
            // 
            // label37
            // 
            this.label37.BackColor = System.Drawing.Color.Transparent;
            this.label37.Location = new System.Drawing.Point(8, 256);
            this.label37.Name = "label37";
            this.label37.Size = new System.Drawing.Size(128, 16);
            this.label37.TabIndex = 71;
            this.label37.Text = "DO 25";
            // 
            // label38
            // 
            this.label38.BackColor = System.Drawing.Color.Transparent;
            this.label38.Location = new System.Drawing.Point(8, 280);
            this.label38.Name = "label38";
            this.label38.Size = new System.Drawing.Size(128, 16);
            this.label38.TabIndex = 72;
            this.label38.Text = "DO 26";
            // 
            // tbDO24
            // 
            this.tbDO24.Location = new System.Drawing.Point(104, 232);
            this.tbDO24.Name = "tbDO24";
            this.tbDO24.Size = new System.Drawing.Size(359, 20);
            this.tbDO24.TabIndex = 7;
            this.tbDO24.Text = "DO 24";
            // 
            // tbDO23
            // 
            this.tbDO23.Location = new System.Drawing.Point(104, 208);
            this.tbDO23.Name = "tbDO23";
            this.tbDO23.Size = new System.Drawing.Size(359, 20);
            this.tbDO23.TabIndex = 6;
            this.tbDO23.Text = "DO 23";
            // 
            // tbDO22
            // 
            this.tbDO22.Location = new System.Drawing.Point(104, 184);
            this.tbDO22.Name = "tbDO22";
            this.tbDO22.Size = new System.Drawing.Size(359, 20);
            this.tbDO22.TabIndex = 5;
            this.tbDO22.Text = "DO 22";
            // 
            // tbDO21
            // 
            this.tbDO21.Location = new System.Drawing.Point(104, 160);
            this.tbDO21.Name = "tbDO21";
            this.tbDO21.Size = new System.Drawing.Size(359, 20);
            this.tbDO21.TabIndex = 4;
            this.tbDO21.Text = "DO 21";
            // 
            // tbDO20
            // 
            this.tbDO20.Location = new System.Drawing.Point(104, 136);
            this.tbDO20.Name = "tbDO20";
            this.tbDO20.Size = new System.Drawing.Size(359, 20);
            this.tbDO20.TabIndex = 3;
            this.tbDO20.Text = "DO 20";
            // 
            // tbDO19
            // 
            this.tbDO19.Location = new System.Drawing.Point(104, 112);
            this.tbDO19.Name = "tbDO19";
            this.tbDO19.Size = new System.Drawing.Size(359, 20);
            this.tbDO19.TabIndex = 2;
            this.tbDO19.Text = "DO 19";
            // 
            // tbDO18
            // 
            this.tbDO18.Location = new System.Drawing.Point(104, 88);
            this.tbDO18.Name = "tbDO18";
            this.tbDO18.Size = new System.Drawing.Size(359, 20);
            this.tbDO18.TabIndex = 1;
            this.tbDO18.Text = "DO 18";
            // 
            // tbDO17
            // 
            this.tbDO17.Location = new System.Drawing.Point(104, 64);
            this.tbDO17.Name = "tbDO17";
            this.tbDO17.Size = new System.Drawing.Size(359, 20);
            this.tbDO17.TabIndex = 0;
            this.tbDO17.Text = "DO 17";
            // 
            // label39
            // 
            this.label39.BackColor = System.Drawing.Color.Transparent;
            this.label39.Location = new System.Drawing.Point(8, 160);
            this.label39.Name = "label39";
            this.label39.Size = new System.Drawing.Size(128, 16);
            this.label39.TabIndex = 58;
            this.label39.Text = "DO 21";
            // 
            // label40
            // 
            this.label40.BackColor = System.Drawing.Color.Transparent;
            this.label40.Location = new System.Drawing.Point(8, 136);
            this.label40.Name = "label40";
            this.label40.Size = new System.Drawing.Size(128, 16);
            this.label40.TabIndex = 57;
            this.label40.Text = "DO 20";
            // 
            // label41
            // 
            this.label41.BackColor = System.Drawing.Color.Transparent;
            this.label41.Location = new System.Drawing.Point(8, 184);
            this.label41.Name = "label41";
            this.label41.Size = new System.Drawing.Size(128, 16);
            this.label41.TabIndex = 59;
            this.label41.Text = "DO 22";
            // 
            // label42
            // 
            this.label42.BackColor = System.Drawing.Color.Transparent;
            this.label42.Location = new System.Drawing.Point(8, 232);
            this.label42.Name = "label42";
            this.label42.Size = new System.Drawing.Size(128, 16);
            this.label42.TabIndex = 61;
            this.label42.Text = "DO 24";
            // 
            // label43
            // 
            this.label43.BackColor = System.Drawing.Color.Transparent;
            this.label43.Location = new System.Drawing.Point(8, 208);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(128, 16);
            this.label43.TabIndex = 60;
            this.label43.Text = "DO 23";
            // 
            // label44
            // 
            this.label44.BackColor = System.Drawing.Color.Transparent;
            this.label44.Location = new System.Drawing.Point(8, 112);
            this.label44.Name = "label44";
            this.label44.Size = new System.Drawing.Size(128, 16);
            this.label44.TabIndex = 56;
            this.label44.Text = "DO 19";
            // 
            // label45
            // 
            this.label45.BackColor = System.Drawing.Color.Transparent;
            this.label45.Location = new System.Drawing.Point(8, 64);
            this.label45.Name = "label45";
            this.label45.Size = new System.Drawing.Size(128, 16);
            this.label45.TabIndex = 54;
            this.label45.Text = "DO 17";
            // 
            // label46
            // 
            this.label46.BackColor = System.Drawing.Color.Transparent;
            this.label46.Location = new System.Drawing.Point(8, 88);
            this.label46.Name = "label46";
            this.label46.Size = new System.Drawing.Size(128, 16);
            this.label46.TabIndex = 55;
            this.label46.Text = "DO 18";
            // 
            // pgDO1_16
            // 
            this.pgDO1_16.Controls.Add(this.tbDO16);
            this.pgDO1_16.Controls.Add(this.tbDO15);
            this.pgDO1_16.Controls.Add(this.tbDO14);
            this.pgDO1_16.Controls.Add(this.tbDO13);
            this.pgDO1_16.Controls.Add(this.tbDO12);
            this.pgDO1_16.Controls.Add(this.tbDO11);
            this.pgDO1_16.Controls.Add(this.tbDO10);
            this.pgDO1_16.Controls.Add(this.tbDO9);
            this.pgDO1_16.Controls.Add(this.label1);
            this.pgDO1_16.Controls.Add(this.label21);
            this.pgDO1_16.Controls.Add(this.label22);
            this.pgDO1_16.Controls.Add(this.label23);
            this.pgDO1_16.Controls.Add(this.label27);
            this.pgDO1_16.Controls.Add(this.label28);
            this.pgDO1_16.Controls.Add(this.label29);
            this.pgDO1_16.Controls.Add(this.label30);
            this.pgDO1_16.Controls.Add(this.writeLimitsDO_1_16);
            this.pgDO1_16.Controls.Add(this.tbDO8);
            this.pgDO1_16.Controls.Add(this.tbDO7);
            this.pgDO1_16.Controls.Add(this.tbDO6);
            this.pgDO1_16.Controls.Add(this.tbDO5);
            this.pgDO1_16.Controls.Add(this.tbDO4);
            this.pgDO1_16.Controls.Add(this.tbDO3);
            this.pgDO1_16.Controls.Add(this.tbDO2);
            this.pgDO1_16.Controls.Add(this.tbDO1);
            this.pgDO1_16.Controls.Add(this.lbIO5);
            this.pgDO1_16.Controls.Add(this.lbIO4);
            this.pgDO1_16.Controls.Add(this.lbIO6);
            this.pgDO1_16.Controls.Add(this.lbIO8);
            this.pgDO1_16.Controls.Add(this.lbIO7);
            this.pgDO1_16.Controls.Add(this.lbIO3);
            this.pgDO1_16.Controls.Add(this.lbIO1);
            this.pgDO1_16.Controls.Add(this.lbIO2);
            this.pgDO1_16.Location = new System.Drawing.Point(1, 21);
            this.pgDO1_16.Name = "pgDO1_16";
            this.pgDO1_16.Size = new System.Drawing.Size(723, 460);
            this.pgDO1_16.TabStop = true;
            this.pgDO1_16.Text = "DO 1-16";
            // 
            // writeLimitsDO_1_16
            // 
            this.writeLimitsDO_1_16.Location = new System.Drawing.Point(472, 10);
            this.writeLimitsDO_1_16.Name = "writeLimitsDO_1_16";
            this.writeLimitsDO_1_16.Size = new System.Drawing.Size(248, 443);
            this.writeLimitsDO_1_16.TabIndex = 16;
            this.writeLimitsDO_1_16.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Office2003;
            // 
            // pgDO17_32
            // 
            this.pgDO17_32.Controls.Add(this.tbDO32);
            this.pgDO17_32.Controls.Add(this.tbDO31);
            this.pgDO17_32.Controls.Add(this.tbDO30);
            this.pgDO17_32.Controls.Add(this.tbDO29);
            this.pgDO17_32.Controls.Add(this.tbDO28);
            this.pgDO17_32.Controls.Add(this.tbDO27);
            this.pgDO17_32.Controls.Add(this.tbDO26);
            this.pgDO17_32.Controls.Add(this.tbDO25);
            this.pgDO17_32.Controls.Add(this.label31);
            this.pgDO17_32.Controls.Add(this.label32);
            this.pgDO17_32.Controls.Add(this.label33);
            this.pgDO17_32.Controls.Add(this.label34);
            this.pgDO17_32.Controls.Add(this.label35);
            this.pgDO17_32.Controls.Add(this.label36);
            this.pgDO17_32.Controls.Add(this.label37);
            this.pgDO17_32.Controls.Add(this.label38);
            this.pgDO17_32.Controls.Add(this.writeLimitsDO_17_32);
            this.pgDO17_32.Controls.Add(this.tbDO24);
            this.pgDO17_32.Controls.Add(this.tbDO23);
            this.pgDO17_32.Controls.Add(this.tbDO22);
            this.pgDO17_32.Controls.Add(this.tbDO21);
            this.pgDO17_32.Controls.Add(this.tbDO20);
            this.pgDO17_32.Controls.Add(this.tbDO19);
            this.pgDO17_32.Controls.Add(this.tbDO18);
            this.pgDO17_32.Controls.Add(this.tbDO17);
            this.pgDO17_32.Controls.Add(this.label39);
            this.pgDO17_32.Controls.Add(this.label40);
            this.pgDO17_32.Controls.Add(this.label41);
            this.pgDO17_32.Controls.Add(this.label42);
            this.pgDO17_32.Controls.Add(this.label43);
            this.pgDO17_32.Controls.Add(this.label44);
            this.pgDO17_32.Controls.Add(this.label45);
            this.pgDO17_32.Controls.Add(this.label46);
            this.pgDO17_32.Location = new System.Drawing.Point(2, 22);
            this.pgDO17_32.Name = "pgDO17_32";
            this.pgDO17_32.Size = new System.Drawing.Size(723, 460);
            this.pgDO17_32.TabStop = true;
            this.pgDO17_32.Text = "DO 17-32";
            // 
            // writeLimitsDO_17_32
            // 
            this.writeLimitsDO_17_32.Location = new System.Drawing.Point(472, 10);
            this.writeLimitsDO_17_32.Name = "writeLimitsDO_17_32";
            this.writeLimitsDO_17_32.Size = new System.Drawing.Size(248, 443);
            this.writeLimitsDO_17_32.TabIndex = 16;
            this.writeLimitsDO_17_32.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Office2003;
            // 
            // R330BoxEditorForm
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(725, 548);
            this.Controls.Add(this.tbR330Module);
            this.Controls.Add(this.nmModuleAddress);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "R330BoxEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Caldelio R330";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.R330BoxEditorForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.tbR330Module)).EndInit();
            this.tbR330Module.ResumeLayout(false);
            this.pgDO1_16.ResumeLayout(false);
            this.pgDO1_16.PerformLayout();
            this.pgDO17_32.ResumeLayout(false);
            this.pgDO17_32.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows Form Designer generated code

        #region Constructor/destructor

        /// <summary>
        /// InitializeComponent must run first, because every later step reads controls that it
        /// creates.
        /// </summary>
        public R330BoxEditorForm(
          CommunicationVariable[] editedCommunicationVariables,
            HelperEditDelegates editDelegates)
        {

            InitializeComponent();

            // The static field starts at 0, so the first dialog opened in a process shows the DO
            // 1-16 page.
            tbR330Module.SelectedIndex = LastSelectedTabIndex;

            // Slot i holds the text box for output i+1. For example, slot 0 is DO 1 and slot 16 is
            // DO 17, the first box on the second page.
            m_DOTbs = new TextBox[32] { tbDO1, tbDO2, tbDO3, tbDO4, tbDO5, tbDO6, tbDO7, tbDO8, tbDO9, tbDO10, tbDO11, tbDO12, tbDO13, tbDO14, tbDO15, tbDO16,
                    tbDO17, tbDO18, tbDO19, tbDO20, tbDO21, tbDO22, tbDO23, tbDO24, tbDO25, tbDO26, tbDO27, tbDO28, tbDO29, tbDO30, tbDO31, tbDO32 };

            // Only the reference is kept. Code that indexes this field reads the caller's array
            // directly.
            m_EditedCommunicationVariables = editedCommunicationVariables;

            SetupWriteLimitsVisibility(editDelegates);
        }

        /// <summary>
        /// Removes the digital and analog transformation pages from both write-limits controls and
        /// shows 16 frequency check boxes and numeric fields on each. This requires both controls
        /// to expose at least 16 entries in each of those collections.
        /// </summary>
        void SetupWriteLimitsVisibility(HelperEditDelegates editDelegates)
        {
            writeLimitsDO_1_16.tbExtraProperties.TabPages.Remove(writeLimitsDO_1_16.pgDigitalTransformations);
            writeLimitsDO_1_16.tbExtraProperties.TabPages.Remove(writeLimitsDO_1_16.pgAnalogTransformations);

            for (int i = 0; i < 16; i++)
            {
                writeLimitsDO_1_16.m_chk_freq[i].Visible = true;
                writeLimitsDO_1_16.m_nm_frequencies[i].Visible = true;
            }

            writeLimitsDO_17_32.tbExtraProperties.TabPages.Remove(writeLimitsDO_17_32.pgDigitalTransformations);
            writeLimitsDO_17_32.tbExtraProperties.TabPages.Remove(writeLimitsDO_17_32.pgAnalogTransformations);

            for (int i = 0; i < 16; i++)
            {
                writeLimitsDO_17_32.m_chk_freq[i].Visible = true;
                writeLimitsDO_17_32.m_nm_frequencies[i].Visible = true;
            }
        }

        /// <summary>
        /// Returns a new array holding count consecutive entries, starting at index. For example,
        /// index 16 and count 16 yields entries 16 to 31. A count of 0 gives an empty array. A
        /// range past the end of the stored array throws IndexOutOfRangeException.
        /// </summary>
        CommunicationVariable[] GetAnalogVariables(int index, int count)
        {
            CommunicationVariable[] new_variables = new CommunicationVariable[count];
            for (int i = 0; i < count; i++)
            {
                new_variables[i] = m_EditedCommunicationVariables[i + index];
            }
            return new_variables;
        }

        #endregion Constructor/destructor

        /// <summary>
        /// Saves the open page so the next dialog reopens on it, whether the dialog was closed with
        /// OK or Cancel.
        /// </summary>
        private void R330BoxEditorForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            LastSelectedTabIndex = tbR330Module.SelectedIndex;
        }

        /// <summary>
        /// Static, so it is shared by every instance for the life of the process and is not saved
        /// anywhere else.
        /// </summary>
        internal static Int32 LastSelectedTabIndex;
        private CommunicationVariable[] m_EditedCommunicationVariables;
        /// <summary>
        /// The 32 output text boxes in output order, filled by the constructor.
        /// </summary>
        internal TextBox[] m_DOTbs;
    }
    #endregion Classes
}
