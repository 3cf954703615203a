/*
 * A modal Windows Forms dialog reads a controller's configuration table over an existing channel,
 * shows the detected variables in a grid, and exports the checked ones to an XML variables file.
 * Clicking Read table reopens the channel and reloads the variable definitions from an embedded
 * CSV into a dictionary keyed by controller id. It then walks the configuration objects, matching
 * each entry against that dictionary and filling in its comm id, length, category and address. The
 * CRC and firmware fields are read afterwards and are copied into every exported address. The grid
 * filter is rebuilt from the filter row and the checkbox whenever either changes.
 */
namespace RALROVO.AlvoTix.HW.Interface.Editors.FenteVoPX {

  using System;
  using System.Collections.Generic;
  using RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX;
  using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
  using static RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels;
  using Janus.Windows.GridEX;
  using System.Windows.Forms;

  public class FenteVoPXVariablnorvaTiaEditorForm : System.Windows.Forms.Form {

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button btExit;
    private System.Windows.Forms.NumericUpDown udAddress;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox tbFirmware;
    private System.Windows.Forms.TextBox tbConfigurationCRC;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button btReadTable;
    private System.Windows.Forms.Button btExport;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.GroupBox groupBox2;
    internal Janus.Windows.GridEX.GridEX dgConfigurationTable;
    private SaveFileDialog dgSave;
    private Button btAddressPrefix;
    private CheckBox chbShowValues;
    private FenteVoPXProtocolLayer m_FenteVoPXProtocolLayer;
    private ChannelInfo m_ChannelInfo;
    private IClientDataUpdateChannel m_Channel;
    /// <summary>
    /// Holds the last error text seen during a read. It is set by the channel error handler or by
    /// the read loop, and shown in a message box once the read ends.
    /// </summary>
    private string m_ChannelErrorDuringConfigurationTableReading;
    /// <summary>
    /// Definitions from the embedded CSV, keyed by controller id. The read loop changes these
    /// objects in place, so they are rebuilt before every read.
    /// </summary>
    private Dictionary<ushort, FenteVoPXVariableDefinition> m_VariableDictionary;
    /// <summary>
    /// Grid data source: only definitions found in the controller whose category is VALUE or
    /// VALUE_RW.
    /// </summary>
    private List<FenteVoPXVariableDefinition> m_DetectedVariables;
    /// <summary>
    /// Volatile flag set by Exit and checked by the read loop before each object. The loop can see
    /// the click because it pumps messages.
    /// </summary>
    private volatile bool m_CancelDetection;

    protected override void Dispose(bool disposing) {
      if (disposing && (this.components != null)) {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// The address spinner accepts 128 through 256 and starts at 128. Exit returns DialogResult.OK
    /// and is also the accept button. The grid layout string comes from the form's resources.
    /// </summary>
    private void InitializeComponent() {
      Janus.Windows.GridEX.GridEXLayout dgConfigurationTable_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FenteVoPXVariablnorvaTiaEditorForm));
      this.label1 = new System.Windows.Forms.Label();
      this.btExit = new System.Windows.Forms.Button();
      this.udAddress = new System.Windows.Forms.NumericUpDown();
      this.label2 = new System.Windows.Forms.Label();
      this.tbFirmware = new System.Windows.Forms.TextBox();
      this.tbConfigurationCRC = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.btReadTable = new System.Windows.Forms.Button();
      this.btExport = new System.Windows.Forms.Button();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.chbShowValues = new System.Windows.Forms.CheckBox();
      this.dgConfigurationTable = new Janus.Windows.GridEX.GridEX();
      this.dgSave = new System.Windows.Forms.SaveFileDialog();
      this.btAddressPrefix = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.udAddress)).BeginInit();
      this.groupBox1.SuspendLayout();
      this.groupBox2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dgConfigurationTable)).BeginInit();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(20, 21);
      this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(45, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Address";
      // 
      // btExit
      // 
      this.btExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btExit.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btExit.Location = new System.Drawing.Point(737, 492);
      this.btExit.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
      this.btExit.Name = "btExit";
      this.btExit.Size = new System.Drawing.Size(75, 23);
      this.btExit.TabIndex = 6;
      this.btExit.Tag = "9";
      this.btExit.Text = "Exit";
      this.btExit.UseVisualStyleBackColor = true;
      this.btExit.Click += new System.EventHandler(this.btExit_Click);
      // 
      // udAddress
      // 
      this.udAddress.Location = new System.Drawing.Point(70, 19);
      this.udAddress.Maximum = new decimal(new int[] {
            256,
            0,
            0,
            0});
      this.udAddress.Minimum = new decimal(new int[] {
            128,
            0,
            0,
            0});
      this.udAddress.Name = "udAddress";
      this.udAddress.Size = new System.Drawing.Size(80, 20);
      this.udAddress.TabIndex = 1;
      this.udAddress.Tag = "1";
      this.udAddress.Value = new decimal(new int[] {
            128,
            0,
            0,
            0});
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(17, 52);
      this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(49, 13);
      this.label2.TabIndex = 11;
      this.label2.Text = "Firmware";
      // 
      // tbFirmware
      // 
      this.tbFirmware.Enabled = false;
      this.tbFirmware.Location = new System.Drawing.Point(70, 49);
      this.tbFirmware.Name = "tbFirmware";
      this.tbFirmware.Size = new System.Drawing.Size(80, 20);
      this.tbFirmware.TabIndex = 12;
      this.tbFirmware.TabStop = false;
      this.tbFirmware.Tag = "2";
      // 
      // tbConfigurationCRC
      // 
      this.tbConfigurationCRC.Enabled = false;
      this.tbConfigurationCRC.Location = new System.Drawing.Point(259, 49);
      this.tbConfigurationCRC.Name = "tbConfigurationCRC";
      this.tbConfigurationCRC.Size = new System.Drawing.Size(78, 20);
      this.tbConfigurationCRC.TabIndex = 14;
      this.tbConfigurationCRC.TabStop = false;
      this.tbConfigurationCRC.Tag = "3";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(160, 52);
      this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(94, 13);
      this.label3.TabIndex = 13;
      this.label3.Text = "Configuration CRC";
      // 
      // btReadTable
      // 
      this.btReadTable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btReadTable.Location = new System.Drawing.Point(9, 492);
      this.btReadTable.Name = "btReadTable";
      this.btReadTable.Size = new System.Drawing.Size(96, 23);
      this.btReadTable.TabIndex = 3;
      this.btReadTable.Tag = "6";
      this.btReadTable.Text = "Read table";
      this.btReadTable.UseVisualStyleBackColor = true;
      this.btReadTable.Click += new System.EventHandler(this.btReadTable_Click);
      // 
      // btExport
      // 
      this.btExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.btExport.Location = new System.Drawing.Point(227, 492);
      this.btExport.Name = "btExport";
      this.btExport.Size = new System.Drawing.Size(96, 23);
      this.btExport.TabIndex = 5;
      this.btExport.Tag = "8";
      this.btExport.Text = "Export to hwvar";
      this.btExport.UseVisualStyleBackColor = true;
      this.btExport.Click += new System.EventHandler(this.btExport_Click);
      // 
      // groupBox1
      // 
      this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBox1.Controls.Add(this.udAddress);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Controls.Add(this.label2);
      this.groupBox1.Controls.Add(this.tbFirmware);
      this.groupBox1.Controls.Add(this.tbConfigurationCRC);
      this.groupBox1.Controls.Add(this.label3);
      this.groupBox1.Location = new System.Drawing.Point(9, 12);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(802, 80);
      this.groupBox1.TabIndex = 19;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Comtroller parameters";
      // 
      // groupBox2
      // 
      this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.groupBox2.Controls.Add(this.chbShowValues);
      this.groupBox2.Controls.Add(this.dgConfigurationTable);
      this.groupBox2.Location = new System.Drawing.Point(9, 95);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(802, 382);
      this.groupBox2.TabIndex = 20;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "Configuration table";
      // 
      // chbShowValues
      // 
      this.chbShowValues.AutoSize = true;
      this.chbShowValues.Checked = true;
      this.chbShowValues.CheckState = System.Windows.Forms.CheckState.Checked;
      this.chbShowValues.Location = new System.Drawing.Point(6, 359);
      this.chbShowValues.Name = "chbShowValues";
      this.chbShowValues.Size = new System.Drawing.Size(149, 17);
      this.chbShowValues.TabIndex = 2;
      this.chbShowValues.Tag = "5";
      this.chbShowValues.Text = "Show most used variables";
      this.chbShowValues.UseVisualStyleBackColor = true;
      this.chbShowValues.CheckedChanged += new System.EventHandler(this.chbShowValues_CheckedChanged);
      // 
      // dgConfigurationTable
      // 
      this.dgConfigurationTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.dgConfigurationTable.ColumnAutoResize = true;
      dgConfigurationTable_DesignTimeLayout.LayoutString = resources.GetString("dgConfigurationTable_DesignTimeLayout.LayoutString");
      this.dgConfigurationTable.DesignTimeLayout = dgConfigurationTable_DesignTimeLayout;
      this.dgConfigurationTable.FilterMode = Janus.Windows.GridEX.FilterMode.Automatic;
      this.dgConfigurationTable.GroupByBoxVisible = false;
      this.dgConfigurationTable.Location = new System.Drawing.Point(3, 16);
      this.dgConfigurationTable.Name = "dgConfigurationTable";
      this.dgConfigurationTable.Size = new System.Drawing.Size(796, 335);
      this.dgConfigurationTable.TabIndex = 9;
      this.dgConfigurationTable.TabStop = false;
      this.dgConfigurationTable.Tag = "4";
      this.dgConfigurationTable.ApplyingFilter += new System.ComponentModel.CancelEventHandler(this.dgConfigurationTable_ApplyingFilter);
      // 
      // btAddressPrefix
      // 
      this.btAddressPrefix.Location = new System.Drawing.Point(111, 492);
      this.btAddressPrefix.Name = "btAddressPrefix";
      this.btAddressPrefix.Size = new System.Drawing.Size(110, 23);
      this.btAddressPrefix.TabIndex = 4;
      this.btAddressPrefix.Tag = "7";
      this.btAddressPrefix.Text = "Add address prefix";
      this.btAddressPrefix.UseVisualStyleBackColor = true;
      this.btAddressPrefix.Click += new System.EventHandler(this.btAddressPrefix_Click);
      // 
      // FenteVoPXVariablnorvaTiaEditorForm
      // 
      this.AcceptButton = this.btExit;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(820, 527);
      this.Controls.Add(this.btAddressPrefix);
      this.Controls.Add(this.groupBox2);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.btExport);
      this.Controls.Add(this.btReadTable);
      this.Controls.Add(this.btExit);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FenteVoPXVariablnorvaTiaEditorForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Fentevo PX controller editor";
      ((System.ComponentModel.ISupportInitialize)(this.udAddress)).EndInit();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.groupBox2.ResumeLayout(false);
      this.groupBox2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dgConfigurationTable)).EndInit();
      this.ResumeLayout(false);
    }

    /// <summary>
    /// The dictionary must exist before LoadVariableList, which clears and fills it. The grid stays
    /// empty until the first read.
    /// </summary>
    public FenteVoPXVariablnorvaTiaEditorForm(ChannelInfo channelInfo) {
      this.InitializeComponent();
      this.m_ChannelInfo = channelInfo;
      this.m_VariableDictionary = new Dictionary<ushort, FenteVoPXVariableDefinition>();
      this.LoadVariableList();
      this.m_DetectedVariables = new List<FenteVoPXVariableDefinition>();
    }

    /// <summary>
    /// The buttons stay disabled for the whole read, so export or prefixing can't act on a
    /// half-built list. The variable list is reloaded so values written into definitions by an
    /// earlier read don't carry over.
    /// </summary>
    void btReadTable_Click(object sender, System.EventArgs e) {
      btReadTable.Enabled = false;
      btAddressPrefix.Enabled = false;
      btExport.Enabled = false;
      m_CancelDetection = false;
      PrepareFenteVoPXCommunicationLayer();
      LoadVariableList();
      ReadConfigurationTable();
      ApplyFilters();
      btReadTable.Enabled = true;
      btAddressPrefix.Enabled = true;
      btExport.Enabled = true;
    }

    /// <summary>
    /// Acts only when a channel info with an IClientDataUpdateChannel is present. Closing first and
    /// then reopening gives the read a fresh connection. Any open or close exception is swallowed,
    /// so the read attempt itself reports the failure.
    /// </summary>
    private void PrepareFenteVoPXCommunicationLayer() {
      if (m_ChannelInfo != null) {
        m_Channel = m_ChannelInfo.Channel as IClientDataUpdateChannel;
        var driverParameters = m_ChannelInfo.Driver.DriverParameters as FenteVoPXDriverParameters;
        if (m_Channel != null) {
          m_Channel.Host = HostType.Client;
          m_ChannelErrorDuringConfigurationTableReading = null;
          // Paired with the unsubscribe in the finally block of ReadConfigurationTable, so each
          // read adds one handler and removes one.
          m_Channel.OnError += new ErrorDelegate(Channel_OnError);
          try {
            m_Channel.Close();
            if (!m_Channel.Opened)
              m_Channel.Open();
          }
          catch {
          }
          m_FenteVoPXProtocolLayer = new FenteVoPXProtocolLayer(m_Channel, driverParameters);
        }
      }
    }

    /// <summary>
    /// Only the latest message is kept. The read loop clears it before each object, so a stale
    /// error doesn't get wrapped into a later failure message.
    /// </summary>
    private void Channel_OnError(IDataUpdateChannel channel, System.Exception exception) {
      m_ChannelErrorDuringConfigurationTableReading = exception.Message;
    }

    /// <summary>
    /// Walks the table object by object until transferStatus reaches 3, pumping UI messages between
    /// objects so the progress form's Cancel and Exit can stop it. A cancel clears the detected
    /// list and returns before the grid is rebound. Register addresses of entries with dbfId 0 are
    /// collected along the way and used at the end to replace each detected variable's WriteCommand
    /// id.
    /// </summary>
    private void ReadConfigurationTable() {
      try {
        m_DetectedVariables.Clear();
        Dictionary<ushort, ushort> registerAddressDictionary = new Dictionary<ushort, ushort>();
        ushort communicationId = 0;
        ushort registerAddress = 0;
        int objectCount = 0;
        ushort transferStatus = 0;
        using (ProgressDetectionForm progressForm = new ProgressDetectionForm()) {
          progressForm.Show();
          if (m_FenteVoPXProtocolLayer.GetFirstConfigurationObject((int)udAddress.Value, out objectCount, out transferStatus)) {
            do {
              Application.DoEvents();
              if ((progressForm.DialogResult == DialogResult.Cancel) || m_CancelDetection) {
                m_DetectedVariables.Clear();
                return;
              }
              m_ChannelErrorDuringConfigurationTableReading = null;
              int variableCountInObject = 0;
              if (m_FenteVoPXProtocolLayer.GetConfigurationObject((int)udAddress.Value, ref transferStatus, out variableCountInObject)) {
                progressForm.lbConfigurationObject.Text = transferStatus.ToString();
                for (int i = 0; i < variableCountInObject; i++) {
                  // Entries sit at positions spaced four apart starting at 10, so entry 0 is
                  // parsed at 10 and entry 2 at 18.
                  int communicationObjectOffset = 10 + (i * 4);
                  ushort controllerId;
                  int dbfId, length;
                  PXVariableCategory category = PXVariableCategory.VALUE;
                  m_FenteVoPXProtocolLayer.ParseCommunicationObject(communicationObjectOffset, out controllerId, out dbfId, out length, out category);
                  // Controller id 65535 with dbfId 0 moves the register counter ahead by length.
                  // For example, register 5 with length 3 gives 8 for the next register entry.
                  if ((controllerId == 65535) && (dbfId == 0)) {
                    registerAddress += (ushort)length;
                  } else if ((controllerId == 65535) && (dbfId != 0)) {
                    communicationId += (ushort)dbfId;
                  } else if (dbfId == 0) {
                    if (!registerAddressDictionary.ContainsKey(controllerId))
                      registerAddressDictionary.Add(controllerId, registerAddress);
                    registerAddress++;
                  } else {
                    FenteVoPXVariableDefinition varDef = null;
                    if (this.m_VariableDictionary.TryGetValue(controllerId, out varDef)) {
                      varDef.CommId = communicationId++;
                      varDef.Length = dbfId;
                      varDef.Category = category;
                      varDef.Address = (int)udAddress.Value;
                      progressForm.lbLastObject.Text = string.Format("{0}", varDef.Description);
                      progressForm.lbObjectCount.Text = m_DetectedVariables.Count.ToString();
                      // Every matched definition gets its comm data, but only VALUE and VALUE_RW
                      // ones reach the grid.
                      if ((category == PXVariableCategory.VALUE) || (category == PXVariableCategory.VALUE_RW))
                        m_DetectedVariables.Add(varDef);
                    } else {
                      communicationId++;
                    }
                  }
                }
              } else {
                // A failed object read ends the loop and wraps any channel message with the
                // object's transfer status. The partial list is still bound to the grid, and the
                // CRC is still read.
                m_ChannelErrorDuringConfigurationTableReading = string.Format(
                  "Error when reading configuration object {0}. {1}.",
                  transferStatus,
                  m_ChannelErrorDuringConfigurationTableReading);
                break;
              }
            } while (transferStatus != 3);
            dgConfigurationTable.DataSource = m_DetectedVariables;
            dgConfigurationTable.Refetch();
            GetCrcAndVersion();
          } else {
            // When even the first object fails, nothing is bound and the grid keeps its previous
            // data source.
            m_ChannelErrorDuringConfigurationTableReading = string.Format(
              "Response timeout. Check connection and communication speed (4800 bps).");
          }
          progressForm.Close();
        }
        if (m_ChannelErrorDuringConfigurationTableReading != null) {
          MessageBox.Show(m_ChannelErrorDuringConfigurationTableReading, "Communication error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        // Replaces each WriteCommand controller id with the register address recorded above; ids
        // never seen become 65535 (ushort.MaxValue). This is skipped on cancel, because the early
        // return leaves before this loop.
        foreach (FenteVoPXVariableDefinition varDef in m_DetectedVariables) {
          if (varDef.WriteCommand != 0) {
            ushort writeRegisterAddress = 0;
            if (registerAddressDictionary.TryGetValue(varDef.WriteCommand, out writeRegisterAddress)) {
              varDef.WriteCommand = writeRegisterAddress;
            } else {
              varDef.WriteCommand = 65535;
            }
          }
        }
      } finally {
        // Runs on every exit path, including cancel, so the channel is closed and the handler
        // removed after each read.
        if (m_Channel.Opened) {
          m_Channel.Close();
        }
        m_Channel.OnError -= new ErrorDelegate(this.Channel_OnError);
      }
    }

    /// <summary>
    /// Reads comm object 6 as the configuration CRC and shows it as four hex digits, so 0x1A2B
    /// appears as 1A2B. Firmware is read at definition 852's CommId, only when that CommId isn't
    /// 65535. Either field stays Unknown on failure.
    /// </summary>
    private void GetCrcAndVersion() {
      tbConfigurationCRC.Text = "Unknown";
      ushort crc = 0;
      if (m_FenteVoPXProtocolLayer.ReadUInt16CommObject((int)udAddress.Value, 6, out crc)) {
        tbConfigurationCRC.Text = crc.ToString("X4");
      }
      tbFirmware.Text = "Unknown";
      if (m_VariableDictionary.ContainsKey(852) &&
          (m_VariableDictionary[852].CommId != 65535)) {
        crc = 0;
        if (m_FenteVoPXProtocolLayer.ReadUInt16CommObject((int)udAddress.Value, m_VariableDictionary[852].CommId, out crc)) {
          tbFirmware.Text = crc.ToString();
        }
      }
    }

    /// <summary>
    /// PXVarList.csv is looked up under this type's namespace plus .Resources, and its first line
    /// is skipped as a header. Each row is split on semicolons into nine fields. A row that fails
    /// to parse, or repeats an id already added, throws and is skipped, so the first row for an id
    /// wins.
    /// </summary>
    private void LoadVariableList() {
      m_VariableDictionary.Clear();
      System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
      using (System.IO.Stream stream = assembly.GetManifestResourceStream(string.Format("{0}.Resources.{1}",
         this.GetType().Namespace, "PXVarList.csv"))) {
        System.IO.StreamReader reader = new System.IO.StreamReader(stream, System.Text.Encoding.Default);
        string text = reader.ReadLine();
        while ((text = reader.ReadLine()) != null) {
          string[] items = text.Split(';');
          try {
            ushort varId = ushort.Parse(items[0]);
            FenteVoPXVariableDefinition varDef = new FenteVoPXVariableDefinition(
              varId,
              items[1],
              items[2],
              items[3],
              (FenteVoCommObjectDataType)System.Enum.Parse(typeof(FenteVoCommObjectDataType), items[4]),
              double.Parse(items[5]),
              int.Parse(items[6]),
              int.Parse(items[7]),
              ushort.Parse(items[8]));
            m_VariableDictionary.Add(varId, varDef);
          }
          catch {
          }
        }
      }
    }

    /// <summary>
    /// Builds one communication variable per checked grid row. Rows whose data type has no mapping
    /// are dropped.
    /// </summary>
    private List<JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable> CreateCommunicationVariableList() {
      List<JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable> commVars =
        new List<JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable>();
      foreach (GridEXRow gridRow in dgConfigurationTable.GetCheckedRows()) {
        FenteVoPXVariableDefinition varDef = gridRow.DataRow as FenteVoPXVariableDefinition;
        JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable commVar = this.CreateCommunicationVariableFromVarDefinition(varDef);
        if (commVar != null)
          commVars.Add(commVar);
      }
      return commVars;
    }

    /// <summary>
    /// Integer, float and fixed-point types become double variables carrying the definition's K as
    /// KTransform. Timestamp and date become DateTime variables, text becomes a string variable,
    /// and any other type returns null. Each variable gets a new Guid, so exporting twice yields
    /// different ids.
    /// </summary>
    public JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable CreateCommunicationVariableFromVarDefinition(FenteVoPXVariableDefinition varDef) {
      JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable commVar = null;
      switch (varDef.DataType) {
        case FenteVoCommObjectDataType.INT8S:
        case FenteVoCommObjectDataType.INT16S:
        case FenteVoCommObjectDataType.INT32S:
        case FenteVoCommObjectDataType.INT8U:
        case FenteVoCommObjectDataType.INT16U:
        case FenteVoCommObjectDataType.INT32U:
        case FenteVoCommObjectDataType.FLOAT:
        case FenteVoCommObjectDataType.FIXED_POINT_16:
        case FenteVoCommObjectDataType.FIXED_POINT_32:
          commVar = new JalmeDor.SCADA.Runtime.Shared.Data.DoubleCommunicationVariable(varDef.Name, varDef.Unit, JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.ReadWrite, 0.0, Guid.NewGuid());
          commVar.KTransform = varDef.K;
          break;
        case FenteVoCommObjectDataType.TIMESTAMP:
        case FenteVoCommObjectDataType.DATE:
          commVar = new JalmeDor.SCADA.Runtime.Shared.Data.DateTimeCommunicationVariable(varDef.Name, varDef.Unit, JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.ReadWrite, DateTime.MinValue, Guid.NewGuid());
          break;
        case FenteVoCommObjectDataType.TEXT:
          commVar = new JalmeDor.SCADA.Runtime.Shared.Data.StringCommunicationVariable(varDef.Name, varDef.Unit, JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.ReadWrite, string.Empty, Guid.NewGuid());
          break;
      }
      if (commVar != null) {
        commVar.CommunicationParameters = CreateVariableAddress(varDef);
      }
      return commVar;
    }

    /// <summary>
    /// Combines the definition with the current spinner address and the CRC and firmware text
    /// fields, so all of these should come from the same read. Text that doesn't parse, such as
    /// Unknown, becomes 65535. The CRC is parsed as hex, so 1A2B becomes 6699. Id 852 must be in
    /// the dictionary, or the indexer throws.
    /// </summary>
    public FenteVoPXHWAddress CreateVariableAddress(FenteVoPXVariableDefinition variableDefinition) {
      FenteVoPXHWAddress hwAddress = new FenteVoPXHWAddress();
      hwAddress.Address = (int)udAddress.Value;
      hwAddress.CommId = variableDefinition.CommId;
      hwAddress.CommObjectDataType = variableDefinition.DataType;
      hwAddress.DBF_Id = variableDefinition.DBF_Id;
      hwAddress.DecimalPlaces = variableDefinition.DecimalPlaces;
      hwAddress.Length = variableDefinition.Length;
      hwAddress.WriteCommandCommId = variableDefinition.WriteCommand;
      hwAddress.VariableCategory = variableDefinition.Category;
      hwAddress.VersionCommId = m_VariableDictionary[852].CommId;
      try {
        hwAddress.FirmwareVersion = System.Convert.ToUInt16(tbFirmware.Text);
      } catch {
        hwAddress.FirmwareVersion = 65535;
      }
      try {
        hwAddress.ConfigurationCrc = System.Convert.ToUInt16(tbConfigurationCRC.Text, 16);
      } catch {
        hwAddress.ConfigurationCrc = 65535;
      }
      return hwAddress;
    }

    /// <summary>
    /// Writes only when the user confirms the save dialog; cancelling discards the list.
    /// </summary>
    private void ExportVariables(
      List<JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable> comm_vars) {
      dgSave.DefaultExt = "hwvar";
      dgSave.Filter = "HW variable files (*.hwvar)|*.hwvar|All files (*.*)|*.*";
      dgSave.Title = "AlvoTix Variables export";
      if (dgSave.ShowDialog() == DialogResult.OK) {
        SaveToFile(dgSave.FileName, comm_vars);
      }
    }
    /// <summary>
    /// The UTF-8, indented writer wraps the serialized variables in Variables, HW and CommVars
    /// elements and closes them in reverse order. The using block closes the file even if
    /// serialization throws.
    /// </summary>
    private static void SaveToFile(
        string file_name,
      List<JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable> comm_vars) {
      using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(file_name, System.Text.Encoding.UTF8)) {
        writer.Formatting = System.Xml.Formatting.Indented;
        writer.WriteStartDocument();
        writer.WriteStartElement("Variables");
        writer.WriteStartElement("HW");
        writer.WriteStartElement("CommVars");
        Engine.Shared.Configuration.CommDataList.SaveVariablesArray(
          writer,
          null,
          new System.Collections.ArrayList(comm_vars));
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
    }

    /// <summary>
    /// Export needs at least one checked row; otherwise an error box is shown and no save dialog
    /// appears.
    /// </summary>
    private void btExport_Click(object sender, EventArgs e) {
      if (dgConfigurationTable.GetCheckedRows().Length == 0) {
        MessageBox.Show("No selected variables.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      } else {
        ExportVariables(CreateCommunicationVariableList());
      }
    }

    /// <summary>
    /// A filter-row cell with a value adds a Contains condition for its column and echoes the value
    /// as text. A cell without a value has its text cleared.
    /// </summary>
    private void SetFilter(GridEXFilterCondition condition, GridEXCell filter_cell, GridEXColumn gridEXColumn) {
      if ((filter_cell != null) && (filter_cell.Value != null)) {
        filter_cell.Text = filter_cell.Value.ToString();
        condition.AddCondition(new GridEXFilterCondition(gridEXColumn, ConditionOperator.Contains, filter_cell.Value.ToString()));
      } else {
        filter_cell.Text = "";
      }
    }

    /// <summary>
    /// Prefixes each detected name with the spinner address and an underscore, so address 130 and
    /// Temp give 130_Temp. Each click adds another prefix. The grid is refetched because the names
    /// changed on the bound objects.
    /// </summary>
    private void btAddressPrefix_Click(object sender, System.EventArgs e) {
      for (int i = 0; i < m_DetectedVariables.Count; i++) {
        m_DetectedVariables[i].Name = string.Format("{0:D3}_{1}", udAddress.Value.ToString(), m_DetectedVariables[i].Name);
      }
      dgConfigurationTable.Refetch();
      this.ApplyFilters();
    }

    /// <summary>
    /// Rebuilds the whole filter from scratch: Priority equal to 1 when the checkbox is on, plus a
    /// Contains condition for each filled filter-row cell among Name, Description, Controller Id,
    /// DBF Id and Category.
    /// </summary>
    private void ApplyFilters() {
      var filter_condition = new Janus.Windows.GridEX.GridEXFilterCondition();
      if (chbShowValues.Checked) {
        filter_condition.AddCondition(new GridEXFilterCondition(dgConfigurationTable.RootTable.Columns["Priority"], ConditionOperator.Equal, "1"));
      }
      GridEXCell filter_cell = dgConfigurationTable.FilterRow.Cells["Name"];
      this.SetFilter(filter_condition, filter_cell, dgConfigurationTable.RootTable.Columns["Name"]);
      filter_cell = dgConfigurationTable.FilterRow.Cells["Description"];
      this.SetFilter(filter_condition, filter_cell, dgConfigurationTable.RootTable.Columns["Description"]);
      filter_cell = dgConfigurationTable.FilterRow.Cells["Controller Id"];
      this.SetFilter(filter_condition, filter_cell, dgConfigurationTable.RootTable.Columns["Controller Id"]);
      filter_cell = dgConfigurationTable.FilterRow.Cells["DBF Id"];
      this.SetFilter(filter_condition, filter_cell, dgConfigurationTable.RootTable.Columns["DBF Id"]);
      filter_cell = dgConfigurationTable.FilterRow.Cells["Category"];
      this.SetFilter(filter_condition, filter_cell, dgConfigurationTable.RootTable.Columns["Category"]);

      // With no conditions, the filter is removed rather than set to an empty condition.
      if (filter_condition.Conditions.Count > 0)
        dgConfigurationTable.RootTable.FilterCondition = filter_condition;
      else
        dgConfigurationTable.RootTable.FilterCondition = null;
      // Scrolls back to the top row; any exception from this is ignored.
      try {
        dgConfigurationTable.FirstRow = 0;
      } catch {
      }
    }

    private void chbShowValues_CheckedChanged(object sender, EventArgs e) {
      this.ApplyFilters();
    }

    private void dgConfigurationTable_ApplyingFilter(object sender, System.ComponentModel.CancelEventArgs e) {
      ApplyFilters();
    }

    /// <summary>
    /// Besides closing the dialog through DialogResult.OK, sets the cancel flag so a read still
    /// pumping messages stops at its next object.
    /// </summary>
    private void btExit_Click(object sender, System.EventArgs e) {
      m_CancelDetection = true;
    }
  }
}
