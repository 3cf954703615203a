namespace RALROVO.AlvoTix.HW.Interface.Editors.Caldelio
{
  public partial class M430BoxEditorForm : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    internal Janus.Windows.GridEX.EditControls.IntegerUpDown nmModuleAddress;
    private System.Windows.Forms.Button btCancel;
    private System.Windows.Forms.Button btOK;
    private Janus.Windows.UI.Tab.UITab tbM430Module;
    private Janus.Windows.UI.Tab.UITabPage pgDI1_16;
    internal ModbusWriteLimitationsAndTransforms writeLimitsDI_1_16;
    private System.Windows.Forms.TextBox tbDI8;
    private System.Windows.Forms.TextBox tbDI7;
    private System.Windows.Forms.TextBox tbDI6;
    private System.Windows.Forms.TextBox tbDI5;
    private System.Windows.Forms.TextBox tbDI4;
    private System.Windows.Forms.TextBox tbDI3;
    private System.Windows.Forms.TextBox tbDI2;
    private System.Windows.Forms.TextBox tbDI1;
    private System.Windows.Forms.Label lbIO5;
    private System.Windows.Forms.Label lbIO4;
    private System.Windows.Forms.Label lbIO6;
    private System.Windows.Forms.Label lbIO8;
    private System.Windows.Forms.Label lbIO7;
    private System.Windows.Forms.Label lbIO3;
    private System.Windows.Forms.Label lbIO1;
    private System.Windows.Forms.Label lbIO2;
    private System.Windows.Forms.TextBox tbDI16;
    private System.Windows.Forms.TextBox tbDI15;
    private System.Windows.Forms.TextBox tbDI14;
    private System.Windows.Forms.TextBox tbDI13;
    private System.Windows.Forms.TextBox tbDI12;
    private System.Windows.Forms.TextBox tbDI11;
    private System.Windows.Forms.TextBox tbDI10;
    private System.Windows.Forms.TextBox tbDI9;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label21;
    private System.Windows.Forms.Label label22;
    private System.Windows.Forms.Label label23;
    private System.Windows.Forms.Label label27;
    private System.Windows.Forms.Label label28;
    private System.Windows.Forms.Label label29;
    private System.Windows.Forms.Label label30;
    private Janus.Windows.UI.Tab.UITabPage pgDI17_32;
    private System.Windows.Forms.TextBox tbDI32;
    private System.Windows.Forms.TextBox tbDI31;
    private System.Windows.Forms.TextBox tbDI30;
    private System.Windows.Forms.TextBox tbDI29;
    private System.Windows.Forms.TextBox tbDI28;
    private System.Windows.Forms.TextBox tbDI27;
    private System.Windows.Forms.TextBox tbDI26;
    private System.Windows.Forms.TextBox tbDI25;
    private System.Windows.Forms.Label label31;
    private System.Windows.Forms.Label label32;
    private System.Windows.Forms.Label label33;
    private System.Windows.Forms.Label label34;
    private System.Windows.Forms.Label label35;
    private System.Windows.Forms.Label label36;
    private System.Windows.Forms.Label label37;
    private System.Windows.Forms.Label label38;
    internal ModbusWriteLimitationsAndTransforms writeLimitsDI_17_32;
    private System.Windows.Forms.TextBox tbDI24;
    private System.Windows.Forms.TextBox tbDI23;
    private System.Windows.Forms.TextBox tbDI22;
    private System.Windows.Forms.TextBox tbDI21;
    private System.Windows.Forms.TextBox tbDI20;
    private System.Windows.Forms.TextBox tbDI19;
    private System.Windows.Forms.TextBox tbDI18;
    private System.Windows.Forms.TextBox tbDI17;
    private System.Windows.Forms.Label label39;
    private System.Windows.Forms.Label label40;
    private System.Windows.Forms.Label label41;
    private System.Windows.Forms.Label label42;
    private System.Windows.Forms.Label label43;
    private System.Windows.Forms.Label label44;
    private System.Windows.Forms.Label label45;
    private System.Windows.Forms.Label label46;
    private System.Windows.Forms.Label label8;

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.nmModuleAddress = new Janus.Windows.GridEX.EditControls.IntegerUpDown();
      this.label8 = new System.Windows.Forms.Label();
      this.btCancel = new System.Windows.Forms.Button();
      this.btOK = new System.Windows.Forms.Button();
      this.tbM430Module = new Janus.Windows.UI.Tab.UITab();
      this.pgDI1_16 = new Janus.Windows.UI.Tab.UITabPage();
      this.tbDI16 = new System.Windows.Forms.TextBox();
      this.tbDI15 = new System.Windows.Forms.TextBox();
      this.tbDI14 = new System.Windows.Forms.TextBox();
      this.tbDI13 = new System.Windows.Forms.TextBox();
      this.tbDI12 = new System.Windows.Forms.TextBox();
      this.tbDI11 = new System.Windows.Forms.TextBox();
      this.tbDI10 = new System.Windows.Forms.TextBox();
      this.tbDI9 = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label21 = new System.Windows.Forms.Label();
      this.label22 = new System.Windows.Forms.Label();
      this.label23 = new System.Windows.Forms.Label();
      this.label27 = new System.Windows.Forms.Label();
      this.label28 = new System.Windows.Forms.Label();
      this.label29 = new System.Windows.Forms.Label();
      this.label30 = new System.Windows.Forms.Label();
      this.writeLimitsDI_1_16 = new RALROVO.AlvoTix.HW.Interface.Editors.Caldelio.ModbusWriteLimitationsAndTransforms();
      this.tbDI8 = new System.Windows.Forms.TextBox();
      this.tbDI7 = new System.Windows.Forms.TextBox();
      this.tbDI6 = new System.Windows.Forms.TextBox();
      this.tbDI5 = new System.Windows.Forms.TextBox();
      this.tbDI4 = new System.Windows.Forms.TextBox();
      this.tbDI3 = new System.Windows.Forms.TextBox();
      this.tbDI2 = new System.Windows.Forms.TextBox();
      this.tbDI1 = new System.Windows.Forms.TextBox();
      this.lbIO5 = new System.Windows.Forms.Label();
      this.lbIO4 = new System.Windows.Forms.Label();
      this.lbIO6 = new System.Windows.Forms.Label();
      this.lbIO8 = new System.Windows.Forms.Label();
      this.lbIO7 = new System.Windows.Forms.Label();
      this.lbIO3 = new System.Windows.Forms.Label();
      this.lbIO1 = new System.Windows.Forms.Label();
      this.lbIO2 = new System.Windows.Forms.Label();
      this.pgDI17_32 = new Janus.Windows.UI.Tab.UITabPage();
      this.tbDI32 = new System.Windows.Forms.TextBox();
      this.tbDI31 = new System.Windows.Forms.TextBox();
      this.tbDI30 = new System.Windows.Forms.TextBox();
      this.tbDI29 = new System.Windows.Forms.TextBox();
      this.tbDI28 = new System.Windows.Forms.TextBox();
      this.tbDI27 = new System.Windows.Forms.TextBox();
      this.tbDI26 = new System.Windows.Forms.TextBox();
      this.tbDI25 = new System.Windows.Forms.TextBox();
      this.label31 = new System.Windows.Forms.Label();
      this.label32 = new System.Windows.Forms.Label();
      this.label33 = new System.Windows.Forms.Label();
      this.label34 = new System.Windows.Forms.Label();
      this.label35 = new System.Windows.Forms.Label();
      this.label36 = new System.Windows.Forms.Label();
      this.label37 = new System.Windows.Forms.Label();
      this.label38 = new System.Windows.Forms.Label();
      this.writeLimitsDI_17_32 = new RALROVO.AlvoTix.HW.Interface.Editors.Caldelio.ModbusWriteLimitationsAndTransforms();
      this.tbDI24 = new System.Windows.Forms.TextBox();
      this.tbDI23 = new System.Windows.Forms.TextBox();
      this.tbDI22 = new System.Windows.Forms.TextBox();
      this.tbDI21 = new System.Windows.Forms.TextBox();
      this.tbDI20 = new System.Windows.Forms.TextBox();
      this.tbDI19 = new System.Windows.Forms.TextBox();
      this.tbDI18 = new System.Windows.Forms.TextBox();
      this.tbDI17 = new System.Windows.Forms.TextBox();
      this.label39 = new System.Windows.Forms.Label();
      this.label40 = new System.Windows.Forms.Label();
      this.label41 = new System.Windows.Forms.Label();
      this.label42 = new System.Windows.Forms.Label();
      this.label43 = new System.Windows.Forms.Label();
      this.label44 = new System.Windows.Forms.Label();
      this.label45 = new System.Windows.Forms.Label();
      this.label46 = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.tbM430Module)).BeginInit();
      this.tbM430Module.SuspendLayout();
      this.pgDI1_16.SuspendLayout();
      this.pgDI17_32.SuspendLayout();
      this.SuspendLayout();
      // 
      // nmModuleAddress
      // 
      this.nmModuleAddress.Location = new System.Drawing.Point(107, 7);
      this.nmModuleAddress.Maximum = 255;
      this.nmModuleAddress.Name = "nmModuleAddress";
      this.nmModuleAddress.Size = new System.Drawing.Size(48, 20);
      this.nmModuleAddress.TabIndex = 0;
      this.nmModuleAddress.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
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
      this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btCancel.Location = new System.Drawing.Point(644, 522);
      this.btCancel.Name = "btCancel";
      this.btCancel.Size = new System.Drawing.Size(75, 23);
      this.btCancel.TabIndex = 101;
      this.btCancel.Text = "Cancel";
      // 
      // btOK
      // 
      this.btOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btOK.Location = new System.Drawing.Point(564, 522);
      this.btOK.Name = "btOK";
      this.btOK.Size = new System.Drawing.Size(75, 23);
      this.btOK.TabIndex = 100;
      this.btOK.Text = "OK";
      // 
      // tbM430Module
      // 
      this.tbM430Module.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right));
      this.tbM430Module.Location = new System.Drawing.Point(0, 32);
      this.tbM430Module.Name = "tbM430Module";
      this.tbM430Module.Size = new System.Drawing.Size(727, 484);
      this.tbM430Module.TabIndex = 2;
      this.tbM430Module.TabPages.AddRange(new Janus.Windows.UI.Tab.UITabPage[] {
            this.pgDI1_16,
            this.pgDI17_32});
      this.tbM430Module.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Office2003;
      // 
      // pgDI1_16
      // 
      this.pgDI1_16.Controls.Add(this.tbDI16);
      this.pgDI1_16.Controls.Add(this.tbDI15);
      this.pgDI1_16.Controls.Add(this.tbDI14);
      this.pgDI1_16.Controls.Add(this.tbDI13);
      this.pgDI1_16.Controls.Add(this.tbDI12);
      this.pgDI1_16.Controls.Add(this.tbDI11);
      this.pgDI1_16.Controls.Add(this.tbDI10);
      this.pgDI1_16.Controls.Add(this.tbDI9);
      this.pgDI1_16.Controls.Add(this.label1);
      this.pgDI1_16.Controls.Add(this.label21);
      this.pgDI1_16.Controls.Add(this.label22);
      this.pgDI1_16.Controls.Add(this.label23);
      this.pgDI1_16.Controls.Add(this.label27);
      this.pgDI1_16.Controls.Add(this.label28);
      this.pgDI1_16.Controls.Add(this.label29);
      this.pgDI1_16.Controls.Add(this.label30);
      this.pgDI1_16.Controls.Add(this.writeLimitsDI_1_16);
      this.pgDI1_16.Controls.Add(this.tbDI8);
      this.pgDI1_16.Controls.Add(this.tbDI7);
      this.pgDI1_16.Controls.Add(this.tbDI6);
      this.pgDI1_16.Controls.Add(this.tbDI5);
      this.pgDI1_16.Controls.Add(this.tbDI4);
      this.pgDI1_16.Controls.Add(this.tbDI3);
      this.pgDI1_16.Controls.Add(this.tbDI2);
      this.pgDI1_16.Controls.Add(this.tbDI1);
      this.pgDI1_16.Controls.Add(this.lbIO5);
      this.pgDI1_16.Controls.Add(this.lbIO4);
      this.pgDI1_16.Controls.Add(this.lbIO6);
      this.pgDI1_16.Controls.Add(this.lbIO8);
      this.pgDI1_16.Controls.Add(this.lbIO7);
      this.pgDI1_16.Controls.Add(this.lbIO3);
      this.pgDI1_16.Controls.Add(this.lbIO1);
      this.pgDI1_16.Controls.Add(this.lbIO2);
      this.pgDI1_16.Location = new System.Drawing.Point(2, 22);
      this.pgDI1_16.Name = "pgDI1_16";
      this.pgDI1_16.Size = new System.Drawing.Size(723, 460);
      this.pgDI1_16.TabStop = true;
      this.pgDI1_16.Text = "DI 1-16";
      // 
      // tbDI16
      // 
      this.tbDI16.Location = new System.Drawing.Point(104, 424);
      this.tbDI16.Name = "tbDI16";
      this.tbDI16.Size = new System.Drawing.Size(359, 20);
      this.tbDI16.TabIndex = 15;
      this.tbDI16.Text = "DI 16";
      // 
      // tbDI15
      // 
      this.tbDI15.Location = new System.Drawing.Point(104, 400);
      this.tbDI15.Name = "tbDI15";
      this.tbDI15.Size = new System.Drawing.Size(359, 20);
      this.tbDI15.TabIndex = 14;
      this.tbDI15.Text = "DI 15";
      // 
      // tbDI14
      // 
      this.tbDI14.Location = new System.Drawing.Point(104, 376);
      this.tbDI14.Name = "tbDI14";
      this.tbDI14.Size = new System.Drawing.Size(359, 20);
      this.tbDI14.TabIndex = 13;
      this.tbDI14.Text = "DI 14";
      // 
      // tbDI13
      // 
      this.tbDI13.Location = new System.Drawing.Point(104, 352);
      this.tbDI13.Name = "tbDI13";
      this.tbDI13.Size = new System.Drawing.Size(359, 20);
      this.tbDI13.TabIndex = 12;
      this.tbDI13.Text = "DI 13";
      // 
      // tbDI12
      // 
      this.tbDI12.Location = new System.Drawing.Point(104, 328);
      this.tbDI12.Name = "tbDI12";
      this.tbDI12.Size = new System.Drawing.Size(359, 20);
      this.tbDI12.TabIndex = 11;
      this.tbDI12.Text = "DI 12";
      // 
      // tbDI11
      // 
      this.tbDI11.Location = new System.Drawing.Point(104, 304);
      this.tbDI11.Name = "tbDI11";
      this.tbDI11.Size = new System.Drawing.Size(359, 20);
      this.tbDI11.TabIndex = 10;
      this.tbDI11.Text = "DI 11";
      // 
      // tbDI10
      // 
      this.tbDI10.Location = new System.Drawing.Point(104, 280);
      this.tbDI10.Name = "tbDI10";
      this.tbDI10.Size = new System.Drawing.Size(359, 20);
      this.tbDI10.TabIndex = 9;
      this.tbDI10.Text = "DI 10";
      // 
      // tbDI9
      // 
      this.tbDI9.Location = new System.Drawing.Point(104, 256);
      this.tbDI9.Name = "tbDI9";
      this.tbDI9.Size = new System.Drawing.Size(359, 20);
      this.tbDI9.TabIndex = 8;
      this.tbDI9.Text = "DI 9";
      // 
      // label1
      // 
      this.label1.BackColor = System.Drawing.Color.Transparent;
      this.label1.Location = new System.Drawing.Point(8, 352);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(128, 16);
      this.label1.TabIndex = 42;
      this.label1.Text = "DI 13";
      // 
      // label21
      // 
      this.label21.BackColor = System.Drawing.Color.Transparent;
      this.label21.Location = new System.Drawing.Point(8, 328);
      this.label21.Name = "label21";
      this.label21.Size = new System.Drawing.Size(128, 16);
      this.label21.TabIndex = 41;
      this.label21.Text = "DI 12";
      // 
      // label22
      // 
      this.label22.BackColor = System.Drawing.Color.Transparent;
      this.label22.Location = new System.Drawing.Point(8, 376);
      this.label22.Name = "label22";
      this.label22.Size = new System.Drawing.Size(128, 16);
      this.label22.TabIndex = 43;
      this.label22.Text = "DI 14";
      // 
      // label23
      // 
      this.label23.BackColor = System.Drawing.Color.Transparent;
      this.label23.Location = new System.Drawing.Point(8, 424);
      this.label23.Name = "label23";
      this.label23.Size = new System.Drawing.Size(128, 16);
      this.label23.TabIndex = 45;
      this.label23.Text = "DI 16";
      // 
      // label27
      // 
      this.label27.BackColor = System.Drawing.Color.Transparent;
      this.label27.Location = new System.Drawing.Point(8, 400);
      this.label27.Name = "label27";
      this.label27.Size = new System.Drawing.Size(128, 16);
      this.label27.TabIndex = 44;
      this.label27.Text = "DI 15";
      // 
      // label28
      // 
      this.label28.BackColor = System.Drawing.Color.Transparent;
      this.label28.Location = new System.Drawing.Point(8, 304);
      this.label28.Name = "label28";
      this.label28.Size = new System.Drawing.Size(128, 16);
      this.label28.TabIndex = 40;
      this.label28.Text = "DI 11";
      // 
      // label29
      // 
      this.label29.BackColor = System.Drawing.Color.Transparent;
      this.label29.Location = new System.Drawing.Point(8, 256);
      this.label29.Name = "label29";
      this.label29.Size = new System.Drawing.Size(128, 16);
      this.label29.TabIndex = 38;
      this.label29.Text = "DI 9";
      // 
      // label30
      // 
      this.label30.BackColor = System.Drawing.Color.Transparent;
      this.label30.Location = new System.Drawing.Point(8, 280);
      this.label30.Name = "label30";
      this.label30.Size = new System.Drawing.Size(128, 16);
      this.label30.TabIndex = 39;
      this.label30.Text = "DI 10";
      // 
      // writeLimitsDI_1_16
      // 
      this.writeLimitsDI_1_16.Location = new System.Drawing.Point(472, 10);
      this.writeLimitsDI_1_16.Name = "writeLimitsDI_1_16";
      this.writeLimitsDI_1_16.Size = new System.Drawing.Size(248, 443);
      this.writeLimitsDI_1_16.TabIndex = 16;
      this.writeLimitsDI_1_16.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Standard;
      // 
      // tbDI8
      // 
      this.tbDI8.Location = new System.Drawing.Point(104, 232);
      this.tbDI8.Name = "tbDI8";
      this.tbDI8.Size = new System.Drawing.Size(359, 20);
      this.tbDI8.TabIndex = 7;
      this.tbDI8.Text = "DI 8";
      // 
      // tbDI7
      // 
      this.tbDI7.Location = new System.Drawing.Point(104, 208);
      this.tbDI7.Name = "tbDI7";
      this.tbDI7.Size = new System.Drawing.Size(359, 20);
      this.tbDI7.TabIndex = 6;
      this.tbDI7.Text = "DI 7";
      // 
      // tbDI6
      // 
      this.tbDI6.Location = new System.Drawing.Point(104, 184);
      this.tbDI6.Name = "tbDI6";
      this.tbDI6.Size = new System.Drawing.Size(359, 20);
      this.tbDI6.TabIndex = 5;
      this.tbDI6.Text = "DI 6";
      // 
      // tbDI5
      // 
      this.tbDI5.Location = new System.Drawing.Point(104, 160);
      this.tbDI5.Name = "tbDI5";
      this.tbDI5.Size = new System.Drawing.Size(359, 20);
      this.tbDI5.TabIndex = 4;
      this.tbDI5.Text = "DI 5";
      // 
      // tbDI4
      // 
      this.tbDI4.Location = new System.Drawing.Point(104, 136);
      this.tbDI4.Name = "tbDI4";
      this.tbDI4.Size = new System.Drawing.Size(359, 20);
      this.tbDI4.TabIndex = 3;
      this.tbDI4.Text = "DI 4";
      // 
      // tbDI3
      // 
      this.tbDI3.Location = new System.Drawing.Point(104, 112);
      this.tbDI3.Name = "tbDI3";
      this.tbDI3.Size = new System.Drawing.Size(359, 20);
      this.tbDI3.TabIndex = 2;
      this.tbDI3.Text = "DI 3";
      // 
      // tbDI2
      // 
      this.tbDI2.Location = new System.Drawing.Point(104, 88);
      this.tbDI2.Name = "tbDI2";
      this.tbDI2.Size = new System.Drawing.Size(359, 20);
      this.tbDI2.TabIndex = 1;
      this.tbDI2.Text = "DI 2";
      // 
      // tbDI1
      // 
      this.tbDI1.Location = new System.Drawing.Point(104, 64);
      this.tbDI1.Name = "tbDI1";
      this.tbDI1.Size = new System.Drawing.Size(359, 20);
      this.tbDI1.TabIndex = 0;
      this.tbDI1.Text = "DI 1";
      // 
      // lbIO5
      // 
      this.lbIO5.BackColor = System.Drawing.Color.Transparent;
      this.lbIO5.Location = new System.Drawing.Point(8, 160);
      this.lbIO5.Name = "lbIO5";
      this.lbIO5.Size = new System.Drawing.Size(128, 16);
      this.lbIO5.TabIndex = 25;
      this.lbIO5.Text = "DI 5";
      // 
      // lbIO4
      // 
      this.lbIO4.BackColor = System.Drawing.Color.Transparent;
      this.lbIO4.Location = new System.Drawing.Point(8, 136);
      this.lbIO4.Name = "lbIO4";
      this.lbIO4.Size = new System.Drawing.Size(128, 16);
      this.lbIO4.TabIndex = 24;
      this.lbIO4.Text = "DI 4";
      // 
      // lbIO6
      // 
      this.lbIO6.BackColor = System.Drawing.Color.Transparent;
      this.lbIO6.Location = new System.Drawing.Point(8, 184);
      this.lbIO6.Name = "lbIO6";
      this.lbIO6.Size = new System.Drawing.Size(128, 16);
      this.lbIO6.TabIndex = 26;
      this.lbIO6.Text = "DI 6";
      // 
      // lbIO8
      // 
      this.lbIO8.BackColor = System.Drawing.Color.Transparent;
      this.lbIO8.Location = new System.Drawing.Point(8, 232);
      this.lbIO8.Name = "lbIO8";
      this.lbIO8.Size = new System.Drawing.Size(128, 16);
      this.lbIO8.TabIndex = 28;
      this.lbIO8.Text = "DI 8";
      // 
      // lbIO7
      // 
      this.lbIO7.BackColor = System.Drawing.Color.Transparent;
      this.lbIO7.Location = new System.Drawing.Point(8, 208);
      this.lbIO7.Name = "lbIO7";
      this.lbIO7.Size = new System.Drawing.Size(128, 16);
      this.lbIO7.TabIndex = 27;
      this.lbIO7.Text = "DI 7";
      // 
      // lbIO3
      // 
      this.lbIO3.BackColor = System.Drawing.Color.Transparent;
      this.lbIO3.Location = new System.Drawing.Point(8, 112);
      this.lbIO3.Name = "lbIO3";
      this.lbIO3.Size = new System.Drawing.Size(128, 16);
      this.lbIO3.TabIndex = 21;
      this.lbIO3.Text = "DI 3";
      // 
      // lbIO1
      // 
      this.lbIO1.BackColor = System.Drawing.Color.Transparent;
      this.lbIO1.Location = new System.Drawing.Point(8, 64);
      this.lbIO1.Name = "lbIO1";
      this.lbIO1.Size = new System.Drawing.Size(128, 16);
      this.lbIO1.TabIndex = 17;
      this.lbIO1.Text = "DI 1";
      // 
      // lbIO2
      // 
      this.lbIO2.BackColor = System.Drawing.Color.Transparent;
      this.lbIO2.Location = new System.Drawing.Point(8, 88);
      this.lbIO2.Name = "lbIO2";
      this.lbIO2.Size = new System.Drawing.Size(128, 16);
      this.lbIO2.TabIndex = 19;
      this.lbIO2.Text = "DI 2";
      // 
      // pgDI17_32
      // 
      this.pgDI17_32.Controls.Add(this.tbDI32);
      this.pgDI17_32.Controls.Add(this.tbDI31);
      this.pgDI17_32.Controls.Add(this.tbDI30);
      this.pgDI17_32.Controls.Add(this.tbDI29);
      this.pgDI17_32.Controls.Add(this.tbDI28);
      this.pgDI17_32.Controls.Add(this.tbDI27);
      this.pgDI17_32.Controls.Add(this.tbDI26);
      this.pgDI17_32.Controls.Add(this.tbDI25);
      this.pgDI17_32.Controls.Add(this.label31);
      this.pgDI17_32.Controls.Add(this.label32);
      this.pgDI17_32.Controls.Add(this.label33);
      this.pgDI17_32.Controls.Add(this.label34);
      this.pgDI17_32.Controls.Add(this.label35);
      this.pgDI17_32.Controls.Add(this.label36);
      this.pgDI17_32.Controls.Add(this.label37);
      this.pgDI17_32.Controls.Add(this.label38);
      this.pgDI17_32.Controls.Add(this.writeLimitsDI_17_32);
      this.pgDI17_32.Controls.Add(this.tbDI24);
      this.pgDI17_32.Controls.Add(this.tbDI23);
      this.pgDI17_32.Controls.Add(this.tbDI22);
      this.pgDI17_32.Controls.Add(this.tbDI21);
      this.pgDI17_32.Controls.Add(this.tbDI20);
      this.pgDI17_32.Controls.Add(this.tbDI19);
      this.pgDI17_32.Controls.Add(this.tbDI18);
      this.pgDI17_32.Controls.Add(this.tbDI17);
      this.pgDI17_32.Controls.Add(this.label39);
      this.pgDI17_32.Controls.Add(this.label40);
      this.pgDI17_32.Controls.Add(this.label41);
      this.pgDI17_32.Controls.Add(this.label42);
      this.pgDI17_32.Controls.Add(this.label43);
      this.pgDI17_32.Controls.Add(this.label44);
      this.pgDI17_32.Controls.Add(this.label45);
      this.pgDI17_32.Controls.Add(this.label46);
      this.pgDI17_32.Location = new System.Drawing.Point(2, 22);
      this.pgDI17_32.Name = "pgDI17_32";
      this.pgDI17_32.Size = new System.Drawing.Size(723, 460);
      this.pgDI17_32.TabStop = true;
      this.pgDI17_32.Text = "DI 17-32";
      // 
      // tbDI32
      // 
      this.tbDI32.Location = new System.Drawing.Point(104, 424);
      this.tbDI32.Name = "tbDI32";
      this.tbDI32.Size = new System.Drawing.Size(359, 20);
      this.tbDI32.TabIndex = 15;
      this.tbDI32.Text = "DI 32";
      // 
      // tbDI31
      // 
      this.tbDI31.Location = new System.Drawing.Point(104, 400);
      this.tbDI31.Name = "tbDI31";
      this.tbDI31.Size = new System.Drawing.Size(359, 20);
      this.tbDI31.TabIndex = 14;
      this.tbDI31.Text = "DI 31";
      // 
      // tbDI30
      // 
      this.tbDI30.Location = new System.Drawing.Point(104, 376);
      this.tbDI30.Name = "tbDI30";
      this.tbDI30.Size = new System.Drawing.Size(359, 20);
      this.tbDI30.TabIndex = 13;
      this.tbDI30.Text = "DI 30";
      // 
      // tbDI29
      // 
      this.tbDI29.Location = new System.Drawing.Point(104, 352);
      this.tbDI29.Name = "tbDI29";
      this.tbDI29.Size = new System.Drawing.Size(359, 20);
      this.tbDI29.TabIndex = 12;
      this.tbDI29.Text = "DI 29";
      // 
      // tbDI28
      // 
      this.tbDI28.Location = new System.Drawing.Point(104, 328);
      this.tbDI28.Name = "tbDI28";
      this.tbDI28.Size = new System.Drawing.Size(359, 20);
      this.tbDI28.TabIndex = 11;
      this.tbDI28.Text = "DI 28";
      // 
      // tbDI27
      // 
      this.tbDI27.Location = new System.Drawing.Point(104, 304);
      this.tbDI27.Name = "tbDI27";
      this.tbDI27.Size = new System.Drawing.Size(359, 20);
      this.tbDI27.TabIndex = 10;
      this.tbDI27.Text = "DI 27";
      // 
      // tbDI26
      // 
      this.tbDI26.Location = new System.Drawing.Point(104, 280);
      this.tbDI26.Name = "tbDI26";
      this.tbDI26.Size = new System.Drawing.Size(359, 20);
      this.tbDI26.TabIndex = 9;
      this.tbDI26.Text = "DI 26";
      // 
      // tbDI25
      // 
      this.tbDI25.Location = new System.Drawing.Point(104, 256);
      this.tbDI25.Name = "tbDI25";
      this.tbDI25.Size = new System.Drawing.Size(359, 20);
      this.tbDI25.TabIndex = 8;
      this.tbDI25.Text = "DI 25";
      // 
      // label31
      // 
      this.label31.BackColor = System.Drawing.Color.Transparent;
      this.label31.Location = new System.Drawing.Point(8, 352);
      this.label31.Name = "label31";
      this.label31.Size = new System.Drawing.Size(128, 16);
      this.label31.TabIndex = 75;
      this.label31.Text = "DI 29";
      // 
      // label32
      // 
      this.label32.BackColor = System.Drawing.Color.Transparent;
      this.label32.Location = new System.Drawing.Point(8, 328);
      this.label32.Name = "label32";
      this.label32.Size = new System.Drawing.Size(128, 16);
      this.label32.TabIndex = 74;
      this.label32.Text = "DI 28";
      // 
      // label33
      // 
      this.label33.BackColor = System.Drawing.Color.Transparent;
      this.label33.Location = new System.Drawing.Point(8, 376);
      this.label33.Name = "label33";
      this.label33.Size = new System.Drawing.Size(128, 16);
      this.label33.TabIndex = 76;
      this.label33.Text = "DI 30";
      // 
      // label34
      // 
      this.label34.BackColor = System.Drawing.Color.Transparent;
      this.label34.Location = new System.Drawing.Point(8, 424);
      this.label34.Name = "label34";
      this.label34.Size = new System.Drawing.Size(128, 16);
      this.label34.TabIndex = 78;
      this.label34.Text = "DI 32";
      // 
      // label35
      // 
      this.label35.BackColor = System.Drawing.Color.Transparent;
      this.label35.Location = new System.Drawing.Point(8, 400);
      this.label35.Name = "label35";
      this.label35.Size = new System.Drawing.Size(128, 16);
      this.label35.TabIndex = 77;
      this.label35.Text = "DI 31";
      // 
      // label36
      // 
      this.label36.BackColor = System.Drawing.Color.Transparent;
      this.label36.Location = new System.Drawing.Point(8, 304);
      this.label36.Name = "label36";
      this.label36.Size = new System.Drawing.Size(128, 16);
      this.label36.TabIndex = 73;
      this.label36.Text = "DI 27";
      // 
      // label37
      // 
      this.label37.BackColor = System.Drawing.Color.Transparent;
      this.label37.Location = new System.Drawing.Point(8, 256);
      this.label37.Name = "label37";
      this.label37.Size = new System.Drawing.Size(128, 16);
      this.label37.TabIndex = 71;
      this.label37.Text = "DI 25";
      // 
      // label38
      // 
      this.label38.BackColor = System.Drawing.Color.Transparent;
      this.label38.Location = new System.Drawing.Point(8, 280);
      this.label38.Name = "label38";
      this.label38.Size = new System.Drawing.Size(128, 16);
      this.label38.TabIndex = 72;
      this.label38.Text = "DI 26";
      // 
      // writeLimitsDI_17_32
      // 
      this.writeLimitsDI_17_32.Location = new System.Drawing.Point(472, 10);
      this.writeLimitsDI_17_32.Name = "writeLimitsDI_17_32";
      this.writeLimitsDI_17_32.Size = new System.Drawing.Size(248, 443);
      this.writeLimitsDI_17_32.TabIndex = 16;
      this.writeLimitsDI_17_32.VisualStyle = Janus.Windows.UI.Tab.TabVisualStyle.Standard;
      // 
      // tbDI24
      // 
      this.tbDI24.Location = new System.Drawing.Point(104, 232);
      this.tbDI24.Name = "tbDI24";
      this.tbDI24.Size = new System.Drawing.Size(359, 20);
      this.tbDI24.TabIndex = 7;
      this.tbDI24.Text = "DI 24";
      // 
      // tbDI23
      // 
      this.tbDI23.Location = new System.Drawing.Point(104, 208);
      this.tbDI23.Name = "tbDI23";
      this.tbDI23.Size = new System.Drawing.Size(359, 20);
      this.tbDI23.TabIndex = 6;
      this.tbDI23.Text = "DI 23";
      // 
      // tbDI22
      // 
      this.tbDI22.Location = new System.Drawing.Point(104, 184);
      this.tbDI22.Name = "tbDI22";
      this.tbDI22.Size = new System.Drawing.Size(359, 20);
      this.tbDI22.TabIndex = 5;
      this.tbDI22.Text = "DI 22";
      // 
      // tbDI21
      // 
      this.tbDI21.Location = new System.Drawing.Point(104, 160);
      this.tbDI21.Name = "tbDI21";
      this.tbDI21.Size = new System.Drawing.Size(359, 20);
      this.tbDI21.TabIndex = 4;
      this.tbDI21.Text = "DI 21";
      // 
      // tbDI20
      // 
      this.tbDI20.Location = new System.Drawing.Point(104, 136);
      this.tbDI20.Name = "tbDI20";
      this.tbDI20.Size = new System.Drawing.Size(359, 20);
      this.tbDI20.TabIndex = 3;
      this.tbDI20.Text = "DI 20";
      // 
      // tbDI19
      // 
      this.tbDI19.Location = new System.Drawing.Point(104, 112);
      this.tbDI19.Name = "tbDI19";
      this.tbDI19.Size = new System.Drawing.Size(359, 20);
      this.tbDI19.TabIndex = 2;
      this.tbDI19.Text = "DI 19";
      // 
      // tbDI18
      // 
      this.tbDI18.Location = new System.Drawing.Point(104, 88);
      this.tbDI18.Name = "tbDI18";
      this.tbDI18.Size = new System.Drawing.Size(359, 20);
      this.tbDI18.TabIndex = 1;
      this.tbDI18.Text = "DI 18";
      // 
      // tbDI17
      // 
      this.tbDI17.Location = new System.Drawing.Point(104, 64);
      this.tbDI17.Name = "tbDI17";
      this.tbDI17.Size = new System.Drawing.Size(359, 20);
      this.tbDI17.TabIndex = 0;
      this.tbDI17.Text = "DI 17";
      // 
      // label39
      // 
      this.label39.BackColor = System.Drawing.Color.Transparent;
      this.label39.Location = new System.Drawing.Point(8, 160);
      this.label39.Name = "label39";
      this.label39.Size = new System.Drawing.Size(128, 16);
      this.label39.TabIndex = 58;
      this.label39.Text = "DI 21";
      // 
      // label40
      // 
      this.label40.BackColor = System.Drawing.Color.Transparent;
      this.label40.Location = new System.Drawing.Point(8, 136);
      this.label40.Name = "label40";
      this.label40.Size = new System.Drawing.Size(128, 16);
      this.label40.TabIndex = 57;
      this.label40.Text = "DI 20";
      // 
      // label41
      // 
      this.label41.BackColor = System.Drawing.Color.Transparent;
      this.label41.Location = new System.Drawing.Point(8, 184);
      this.label41.Name = "label41";
      this.label41.Size = new System.Drawing.Size(128, 16);
      this.label41.TabIndex = 59;
      this.label41.Text = "DI 22";
      // 
      // label42
      // 
      this.label42.BackColor = System.Drawing.Color.Transparent;
      this.label42.Location = new System.Drawing.Point(8, 232);
      this.label42.Name = "label42";
      this.label42.Size = new System.Drawing.Size(128, 16);
      this.label42.TabIndex = 61;
      this.label42.Text = "DI 24";
      // 
      // label43
      // 
      this.label43.BackColor = System.Drawing.Color.Transparent;
      this.label43.Location = new System.Drawing.Point(8, 208);
      this.label43.Name = "label43";
      this.label43.Size = new System.Drawing.Size(128, 16);
      this.label43.TabIndex = 60;
      this.label43.Text = "DI 23";
      // 
      // label44
      // 
      this.label44.BackColor = System.Drawing.Color.Transparent;
      this.label44.Location = new System.Drawing.Point(8, 112);
      this.label44.Name = "label44";
      this.label44.Size = new System.Drawing.Size(128, 16);
      this.label44.TabIndex = 56;
      this.label44.Text = "DI 19";
      // 
      // label45
      // 
      this.label45.BackColor = System.Drawing.Color.Transparent;
      this.label45.Location = new System.Drawing.Point(8, 64);
      this.label45.Name = "label45";
      this.label45.Size = new System.Drawing.Size(128, 16);
      this.label45.TabIndex = 54;
      this.label45.Text = "DI 17";
      // 
      // label46
      // 
      this.label46.BackColor = System.Drawing.Color.Transparent;
      this.label46.Location = new System.Drawing.Point(8, 88);
      this.label46.Name = "label46";
      this.label46.Size = new System.Drawing.Size(128, 16);
      this.label46.TabIndex = 55;
      this.label46.Text = "DI 18";
      // 
      // M430BoxEditorForm
      // 
      this.AcceptButton = this.btOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btCancel;
      this.ClientSize = new System.Drawing.Size(725, 548);
      this.Controls.Add(this.tbM430Module);
      this.Controls.Add(this.nmModuleAddress);
      this.Controls.Add(this.label8);
      this.Controls.Add(this.btCancel);
      this.Controls.Add(this.btOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "M430BoxEditorForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Caldelio M430/R430 module";
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.M430BoxEditorForm_FormClosed);
      ((System.ComponentModel.ISupportInitialize)(this.tbM430Module)).EndInit();
      this.tbM430Module.ResumeLayout(false);
      this.pgDI1_16.ResumeLayout(false);
      this.pgDI1_16.PerformLayout();
      this.pgDI17_32.ResumeLayout(false);
      this.pgDI17_32.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
