/*
 * Modal dialog that edits a BACNet driver parameter object in place. The constructor copies the
 * parameters into the controls and binds the device grid directly to the parameters' device list.
 * The OK handler writes the scalar settings back. Adding, editing, deleting and importing devices
 * change that list immediately, so those changes stand whether the dialog ends with OK or Cancel.
 * The cancel-priority variable is picked from the variables of an evaluation. Each variable is
 * wrapped in a ComboItem, so the list shows its name and keeps the variable object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.Engine.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;
using System.IO;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Editor
{
    public partial class fmBacnetDriverEditor : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.ComboBox cmbVariables;
        private System.Windows.Forms.Label label1;
        private Janus.Windows.GridEX.GridEX gdDevices;
        private System.Windows.Forms.Button btAddDevice;
        private System.Windows.Forms.Button btDeleteDevice;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btImport;
        private System.Windows.Forms.Button btEdit;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown udVariableCount;
        private System.Windows.Forms.CheckBox cbAckFault;
        private System.Windows.Forms.CheckBox cbQuickUpdate;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown udCOVTime;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown udSleep;
        private Evaluation m_Evaluation;
        private BACNetDriverParameters m_Parameters;

        /// <summary>
        /// Disposes the designer's component container only when called from Dispose, not from the
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fmBacnetDriverEditor));
            Janus.Windows.GridEX.GridEXLayout gdDevices_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.cmbVariables = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.gdDevices = new Janus.Windows.GridEX.GridEX();
            this.btAddDevice = new System.Windows.Forms.Button();
            this.btDeleteDevice = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btImport = new System.Windows.Forms.Button();
            this.btEdit = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.udVariableCount = new System.Windows.Forms.NumericUpDown();
            this.cbAckFault = new System.Windows.Forms.CheckBox();
            this.cbQuickUpdate = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.udCOVTime = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.udSleep = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.gdDevices)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udVariableCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udCOVTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udSleep)).BeginInit();
            this.SuspendLayout();
            // 
            // btCancel
            // 
            resources.ApplyResources(this.btCancel, "btCancel");
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Name = "btCancel";
            // 
            // btOK
            // 
            resources.ApplyResources(this.btOK, "btOK");
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Name = "btOK";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // cmbVariables
            // 
            this.cmbVariables.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbVariables.FormattingEnabled = true;
            resources.ApplyResources(this.cmbVariables, "cmbVariables");
            this.cmbVariables.Name = "cmbVariables";
            this.cmbVariables.Sorted = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // gdDevices
            // 
            resources.ApplyResources(gdDevices_DesignTimeLayout, "gdDevices_DesignTimeLayout");
            this.gdDevices.DesignTimeLayout = gdDevices_DesignTimeLayout;
            this.gdDevices.GroupByBoxVisible = false;
            resources.ApplyResources(this.gdDevices, "gdDevices");
            this.gdDevices.Name = "gdDevices";
            this.gdDevices.DoubleClick += new System.EventHandler(this.btAddDevice_Click);
            // 
            // btAddDevice
            // 
            resources.ApplyResources(this.btAddDevice, "btAddDevice");
            this.btAddDevice.Name = "btAddDevice";
            this.btAddDevice.UseVisualStyleBackColor = true;
            this.btAddDevice.Click += new System.EventHandler(this.btAddDevice_Click);
            // 
            // btDeleteDevice
            // 
            resources.ApplyResources(this.btDeleteDevice, "btDeleteDevice");
            this.btDeleteDevice.Name = "btDeleteDevice";
            this.btDeleteDevice.UseVisualStyleBackColor = true;
            this.btDeleteDevice.Click += new System.EventHandler(this.btDeleteDevice_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // btImport
            // 
            resources.ApplyResources(this.btImport, "btImport");
            this.btImport.Name = "btImport";
            this.btImport.UseVisualStyleBackColor = true;
            this.btImport.Click += new System.EventHandler(this.btImport_Click);
            // 
            // btEdit
            // 
            resources.ApplyResources(this.btEdit, "btEdit");
            this.btEdit.Name = "btEdit";
            this.btEdit.UseVisualStyleBackColor = true;
            this.btEdit.Click += new System.EventHandler(this.btAddDevice_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // udVariableCount
            // 
            resources.ApplyResources(this.udVariableCount, "udVariableCount");
            this.udVariableCount.Name = "udVariableCount";
            this.udVariableCount.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // cbAckFault
            // 
            resources.ApplyResources(this.cbAckFault, "cbAckFault");
            this.cbAckFault.Name = "cbAckFault";
            this.cbAckFault.UseVisualStyleBackColor = true;
            // 
            // cbQuickUpdate
            // 
            resources.ApplyResources(this.cbQuickUpdate, "cbQuickUpdate");
            this.cbQuickUpdate.Name = "cbQuickUpdate";
            this.cbQuickUpdate.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // udCOVTime
            // 
            resources.ApplyResources(this.udCOVTime, "udCOVTime");
            this.udCOVTime.Maximum = new decimal(new int[] {
            172800,
            0,
            0,
            0});
            this.udCOVTime.Minimum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.udCOVTime.Name = "udCOVTime";
            this.udCOVTime.Value = new decimal(new int[] {
            300,
            0,
            0,
            0});
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // udSleep
            // 
            resources.ApplyResources(this.udSleep, "udSleep");
            this.udSleep.Maximum = new decimal(new int[] {
            900,
            0,
            0,
            0});
            this.udSleep.Name = "udSleep";
            this.udSleep.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // fmBacnetDriverEditor
            // 
            this.AcceptButton = this.btOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.Controls.Add(this.cbQuickUpdate);
            this.Controls.Add(this.cbAckFault);
            this.Controls.Add(this.udSleep);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.udCOVTime);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.udVariableCount);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btEdit);
            this.Controls.Add(this.btImport);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btDeleteDevice);
            this.Controls.Add(this.btAddDevice);
            this.Controls.Add(this.gdDevices);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbVariables);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fmBacnetDriverEditor";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.fmBacnetDriverEditor_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gdDevices)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udVariableCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udCOVTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udSleep)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        /// <summary>
        /// Both arguments are kept for the dialog's lifetime. The parameters are read and written
        /// by the handlers, so they must not be null. A null evaluation only leaves the variable
        /// list empty.
        /// </summary>
        public fmBacnetDriverEditor(BACNetDriverParameters parameters, Evaluation evaluation)
        {
            InitializeComponent();
            m_Evaluation = evaluation;
            m_Parameters = parameters;
            if (m_Evaluation != null)
            {
                ComboItem selectedItem = null;
                cmbVariables.Items.Clear();
                // Every variable of the evaluation is listed. The one whose GUID equals the stored
                // CancelPriorityGuid is remembered so it can be preselected after the loop. If
                // none matches, nothing is selected and OK keeps the stored GUID.
                foreach (System.Collections.DictionaryEntry de in m_Evaluation.Variables)
                {
                    VariableItem var = (VariableItem)de.Value;
                    ComboItem item = new ComboItem(var.EngineVariable.Name, var.EngineVariable);
                    cmbVariables.Items.Add(item);
                    if (var.EngineVariable.GUID == parameters.CancelPriorityGuid)
                        selectedItem = item;
                }
                if (selectedItem != null)
                    cmbVariables.SelectedItem = selectedItem;
            }
            // A NumericUpDown throws when given a value outside its Minimum..Maximum, so stored
            // settings must fit these ranges. For example, a COV resubscribe interval below 300 or
            // above 172800 seconds fails here, and so does a sleep above 900 seconds.
            udVariableCount.Value = m_Parameters.VariablesCount;
            udCOVTime.Value = (decimal)m_Parameters.COVResubscribe.TotalSeconds;
            cbAckFault.Checked = m_Parameters.AcknowledgeFaultWithNormal;
            udSleep.Value = (decimal)m_Parameters.SleepBetweenRequests.TotalSeconds;
            cbQuickUpdate.Checked = m_Parameters.QuickUpdate;
            // Binding the list itself lets each Refetch show the edits that the device handlers
            // make to this same list.
            gdDevices.DataSource = m_Parameters.Devices;
        }

        /// <summary>
        /// Runs before the dialog closes with OK and copies the controls back into the parameter
        /// object. TimeSpans are rebuilt from seconds: a COV value of 600 becomes a 10-minute
        /// resubscribe period.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            // With no selection, the previous CancelPriorityGuid is kept.
            if(cmbVariables.SelectedItem != null)
                m_Parameters.CancelPriorityGuid = ((IVariable)((ComboItem)cmbVariables.SelectedItem).Tag).GUID;
            m_Parameters.AcknowledgeFaultWithNormal = cbAckFault.Checked;
            m_Parameters.COVResubscribe = TimeSpan.FromSeconds((double)udCOVTime.Value);
            m_Parameters.QuickUpdate = cbQuickUpdate.Checked;
            m_Parameters.SleepBetweenRequests = TimeSpan.FromSeconds((double)udSleep.Value);
            m_Parameters.VariablesCount = (int)udVariableCount.Value;
        }

        /// <summary>
        /// Shared by the Add button, the Edit button and a double-click on the grid, and the sender
        /// decides the mode. Add opens fmDeviceAdd with no device and appends a new BacnetDevice.
        /// Edit and double-click pass the device under the grid's current row and overwrite it in
        /// place. DeviceId packs the entered instance below the object type: instance 1234 gives
        /// 33554432 | 1234 = 33555666.
        /// </summary>
        private void btAddDevice_Click(object sender, EventArgs e)
        {
            BacnetDevice dev = null;
            if (sender == btEdit || sender == gdDevices)
            {
                // A current row outside the list, as when the grid is empty, ends the edit without
                // showing the dialog.
                if (gdDevices.Row >= 0 && gdDevices.Row < m_Parameters.Devices.Count)
                    dev = (BacnetDevice)m_Parameters.Devices[gdDevices.Row];
                else
                    return;
            }
            fmDeviceAdd form = new fmDeviceAdd(dev);
            if (form != null && form.ShowDialog() == DialogResult.OK)
            {
                BacnetDevice newDev = sender == btAddDevice ? new BacnetDevice() : dev;
                // The network address is always replaced with a fresh object, so on edit only the
                // fields set below come from the dialog.
                newDev.NetworkAddress = new BacnetNetworkAddress();
                newDev.NetworkAddress.AddressType = form.AddressType;
                newDev.NetworkAddress.Network = form.udNetwork.Value;
                newDev.NetworkAddress.LonAddress = form.udAddress.Value;
                // For Ethernet the MAC text is read as hexadecimal, so "0A1B" becomes 2587. Text
                // that fails to parse, including an empty box, stores 0. Other address types reuse
                // the numeric address as the MAC.
                if (form.AddressType == BacnetNetAddressType.Ethernet)
                {
                    try
                    {
                        newDev.NetworkAddress.MacAddress = long.Parse(form.tbMac.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception) { newDev.NetworkAddress.MacAddress = 0; }
                }
                else
                    newDev.NetworkAddress.MacAddress = form.udAddress.Value;
                // device object type (8) in the upper bits, instance number below
                newDev.DeviceId = (8 << 22) | form.udDeviceId.Value;
                newDev.Name = form.tbHost.Text;
                newDev.Description = "Manually added";
                newDev.Segmentation = form.Segmantation;
                newDev.SupportCOV = form.EnableCOV;
                // Maps the chosen size enum to its byte count. Any other enum value leaves
                // MaxApduSize as it was, which for a new device is whatever BacnetDevice starts
                // with.
                switch (form.MaxApduSize)
                {
                    case BacnetSegmentationMaxSize.bseg50:
                        newDev.MaxApduSize = 50;
                        break;
                    case BacnetSegmentationMaxSize.bseg128:
                        newDev.MaxApduSize = 128;
                        break;
                    case BacnetSegmentationMaxSize.bseg206:
                        newDev.MaxApduSize = 206;
                        break;
                    case BacnetSegmentationMaxSize.bseg480:
                        newDev.MaxApduSize = 480;
                        break;
                    case BacnetSegmentationMaxSize.bseg1024:
                        newDev.MaxApduSize = 1024;
                        break;
                    case BacnetSegmentationMaxSize.bseg1476:
                        newDev.MaxApduSize = 1476;
                        break;
                }
                // Edited devices are already in the list, so only a new one is appended. Refetch
                // then reloads the grid from the list.
                if (sender == btAddDevice)
                    m_Parameters.Devices.Add(newDev);
                gdDevices.Refetch();
            }
            // Disposed whether the dialog returned OK or not.
            form.Dispose();
        }

        /// <summary>
        /// Removes every selected row from the device list. Positions are sorted and deleted from
        /// the highest down, so each removal leaves the lower indices valid. With rows 1 and 3
        /// selected, 3 goes first, then 1.
        /// </summary>
        private void btDeleteDevice_Click(object sender, EventArgs e)
        {
            List<int> positions = new List<int>();
            for (int i = 0; i < gdDevices.SelectedItems.Count; i++)
                positions.Add(gdDevices.SelectedItems[i].Position);
            positions.Sort();
            for (int i = positions.Count - 1; i >= 0; i--)
                m_Parameters.Devices.RemoveAt(positions[i]);
            // Exceptions from clearing and reloading the grid are swallowed, so the removals
            // already made stand.
            try
            {
                gdDevices.SelectedItems.Clear();
                gdDevices.Refresh();
                gdDevices.Refetch();
            }
            catch { }
        }

        /// <summary>
        /// Appends devices from a chosen XML file without clearing the current list, so importing
        /// the same file twice duplicates its devices.
        /// </summary>
        private void btImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            fd.DefaultExt = ".xml";
            fd.Filter = "Xml files (*.xml)|*.xml";
            fd.CheckFileExists = true;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                using (TextReader tr = File.OpenText(fd.FileName))
                {
                    using (XmlTextReader reader = new XmlTextReader(tr))
                    {
                        // With no resolver, external DTDs and entities referenced by the file are
                        // not fetched.
                        reader.XmlResolver = null;
                        // Each non-empty Device element is handed, through the reader, to
                        // BacnetDevice.LoadFromXml. Self-closing Device elements are skipped.
                        // Reading stops at the first Devices end tag, so anything after it is
                        // ignored.
                        while (Shared.Auxiliary.ReadAndMoveToContent(reader))
                        {
                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                            {
                                switch (reader.LocalName)
                                {
                                    case "Device":
                                        BacnetDevice dev = new BacnetDevice();
                                        dev.LoadFromXml(reader);
                                        m_Parameters.Devices.Add(dev);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            if (reader.LocalName == "Devices" && reader.NodeType == XmlNodeType.EndElement)
                                break;
                        }
                    }
                    tr.Close();
                }
                gdDevices.Refetch();
            }
        }

        private void fmBacnetDriverEditor_Load(object sender, EventArgs e)
        {

        }
    }

    /// <summary>
    /// Pairs display text with an arbitrary object. ToString returns the text, which the ComboBox
    /// shows and, because the list is Sorted, orders by. Here Tag holds the variable whose GUID the
    /// OK handler reads back as an IVariable.
    /// </summary>
    public class ComboItem
    {
        public object Tag;
        public string Text;
        public ComboItem(string text, object tag)
        {
            Tag = tag;
            Text = text;
        }
        public override string ToString()
        {
            return Text;
        }
    }
}
