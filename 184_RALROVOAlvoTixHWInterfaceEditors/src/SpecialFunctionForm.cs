/*
 * Edits the BACnet addressing of a channel's communication variables in bulk, changing each
 * variable's BACNetHWAddress in place. The constructor keeps the channel and fills the priority
 * and cancel-variable lists. One button reads an hwvar XML file and copies object id, object name,
 * property id and property type into the project variables matched by name. Another button picks
 * variables by name pattern and data type and applies only the settings whose "Set" check box is
 * ticked. Log entries carry the variable they refer to, so double-clicking one opens the address
 * editor for it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using static RALROVO.AlvoTix.Engine.Shared.Configuration.AlvoTixChannels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Editor;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Text;
using RALROVO.AlvoTix.HW.Interface.Editors.Sbus; // its variable-list viewer (201)

namespace RALROVO.AlvoTix.HW.Interface.Editors.Bacnet
{
    public partial class SpecialFunctionForm : Form
    {
        /// <summary>
        /// Channel set once by the constructor; every button handler reads its DataList and driver
        /// parameters.
        /// </summary>
        ChannelInfo m_channel_info;



        /// <summary>
        /// Wraps an engine variable so the cancel-priority combo box shows the variable's name
        /// through ToString. A null Variable falls back to the struct's type name.
        /// </summary>
        struct VariableInfo
        {
            public IVariable Variable;
            public VariableInfo(IVariable variable)
            {
                Variable = variable;
            }

            public override string ToString()
            {
                if (Variable != null)
                    return Variable.Name.ToString();
                return base.ToString();
            }
        }


        /// <summary>
        /// Fills the priority combo with every BacnetPriorityLevel value and the cancel-variable
        /// combo with the channel's engine variables.
        /// </summary>
        public SpecialFunctionForm(ChannelInfo channel_info)
        {
            InitializeComponent();
            m_channel_info = channel_info;

            // btExecute casts SelectedItem back to BacnetPriorityLevel, so this list must hold
            // only values of that enum.
            cmbPriority.DataSource = Enum.GetValues(typeof(BacnetPriorityLevel));

            // With a null channel, DataList or Variables collection, the cancel-variable list
            // stays empty.
            if (channel_info != null && channel_info.DataList != null && channel_info.DataList.Variables != null)
            {
                VariableItem varItem;
                foreach (DictionaryEntry e in channel_info.DataList.Variables)
                {
                    varItem = e.Value as VariableItem;
                    cmbCancelPriorityVariable.Items.Add(new VariableInfo(varItem.EngineVariable));
                }
            }

            // Turning Sorted on after the items are added sorts them by ToString, which is the
            // variable name.
            cmbCancelPriorityVariable.Sorted = true;
        }

        /// <summary>
        /// Imports BACnet address data from an hwvar file into the matching project variables, then
        /// logs the names that could not be paired on either side.
        /// </summary>
        private void btUpdateObjectId_Click(object sender, EventArgs e)
        {
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.Filter = "AlvoTix hwvar|*.hwvar|All files (*.*)|*.*";
            openDlg.FilterIndex = 1;
            openDlg.CheckFileExists = true;
            lbLog.Items.Clear();
            if (openDlg.ShowDialog() == DialogResult.OK)
            {
                // "Yes" means match by variable name, so matchByObjectName is the negation of the
                // Yes answer.
                bool matchByObjectName = !(MessageBox.Show("Match variables by its name(=Yes) or by BACNet object name (=No) ?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);

                // Keyed by the chosen name. Each entry is removed when a file entry matches it, so
                // what remains at the end are project variables absent from the file.
                Dictionary<string, CommunicationVariable> variables = new Dictionary<string, CommunicationVariable>();
                #region Create Dictionary of current project

                foreach (CommunicationVariable item in m_channel_info.DataList)
                {
                    string name = "";
                    try
                    {
                        if (matchByObjectName == true)
                        {
                            BACNetHWAddress address = item.CommunicationParameters as BACNetHWAddress;
                            name = address.BacnetAddress.ObjectName;
                        }
                        else
                        {
                            name = item.Name;
                        }


                        // Add throws on a duplicate key. The exception is shown and the later
                        // variable is left out, so only the first variable with a given name can
                        // be updated.
                        variables.Add(name, item);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Failed to add '" + name + "'. Exception '" + ex.Message + "'");
                    }
                }

                #endregion

                using (XmlTextReader reader = new XmlTextReader(openDlg.FileName))
                {
                    // With no resolver, external resources referenced by the file are not fetched
                    // while it is read.
                    reader.XmlResolver = null;

                    #region Read variables from hwvar

                    // Only non-empty elements named "Variable" are processed. Any other element is
                    // passed over by the outer loop.
                    while (Auxiliary.ReadAndMoveToContent(reader))
                    {
                        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                        {
                            switch (reader.LocalName)
                            {
                                case "Variable":
                                    {
                                        #region

                                        // The Name attribute is read before the child loop moves
                                        // the reader off the Variable element.
                                        string variableName = "";
                                        // If reading the attribute throws, variableName stays empty and is
                                        // used only in the log text.
                                        try
                                        {
                                            reader.MoveToAttribute("Name");
                                            variableName = reader.Value;
                                        }
                                        catch { }


                                        string variableObjectId = "";
                                        string variableObjectName = "";
                                        string variablePropertyId = "";
                                        string variablePropertyType = "";

                                        // Reads the children of one Variable element. An empty
                                        // child element is skipped, so its field stays "" and the
                                        // matching address field is left unchanged below; for
                                        // example <ObjectId>12</ObjectId> yields "12".
                                        while (Auxiliary.ReadAndMoveToContent(reader))
                                        {
                                            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                                            {
                                                switch (reader.LocalName)
                                                {
                                                    case "ObjectId":
                                                        variableObjectId = reader.ReadString();
                                                        break;
                                                    case "ObjectName":
                                                        variableObjectName = reader.ReadString();
                                                        break;
                                                    case "PropertyId":
                                                        variablePropertyId = reader.ReadString();
                                                        break;
                                                    case "PropertyType":
                                                        variablePropertyType = reader.ReadString();
                                                        break;

                                                }
                                            }
                                            // Stops at </Variable>. Without this check, the fields
                                            // of the following Variable elements would overwrite
                                            // this one's fields.
                                            if (reader.LocalName == "Variable" && reader.NodeType == XmlNodeType.EndElement)
                                                break;
                                        }

                                        CommunicationVariable compare = null;
                                        // Because a matched entry is removed, a second Variable
                                        // with the same key in the file is logged as not found.
                                        string key = matchByObjectName ? variableObjectName : variableName;
                                        if (variables.ContainsKey(key) == true)
                                        {
                                            compare = variables[key];
                                            variables.Remove(key);
                                        }

                                        if (compare != null)
                                        {
                                            BACNetHWAddress _comm_param = compare.CommunicationParameters as BACNetHWAddress;

                                            // Each field is written only when the file supplied
                                            // it, so a partial entry updates just the values it
                                            // contains.
                                            if (variableObjectId != "")
                                                _comm_param.BacnetAddress.ObjectId = BACNetHWAddress.GetInt(variableObjectId, 0);
                                            if (variableObjectName != "")
                                                _comm_param.BacnetAddress.ObjectName = (variableObjectName);
                                            if (variablePropertyId != "")
                                                _comm_param.BacnetAddress.PropertyId = (BacnetProperty)BACNetHWAddress.GetInt(variablePropertyId, (int)BacnetProperty.PROP_PRESENT_VALUE);
                                            if (variablePropertyType != "")
                                                _comm_param.BacnetAddress.PropertyType = (BacnetValueType)BACNetHWAddress.GetInt(variablePropertyType, 0);


                                        }
                                        else
                                        {
                                            // Logged with a null variable, so double-clicking this
                                            // entry shows the "doesn't exist" message instead of
                                            // an editor.
                                            lbLog.Items.Add(new ListItem("Variable name: '" + variableName + "'/'" + variableObjectName + "' not found in project !", null));
                                        }

                                        #endregion
                                    }
                                    break;


                            }
                        }
                    }
                    #endregion
                }
                #region Log names of non matching CommunicationVariable
                // Leftovers are logged with their variable, so double-clicking one opens the
                // address editor for it.
                foreach (KeyValuePair<string, CommunicationVariable> kvp in variables)
                {
                    lbLog.Items.Add(new ListItem("Variable name: '" + kvp.Key + "' not found in hwvar !", kvp.Value));
                }
                #endregion
                MessageBox.Show("Complete", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void cbUseDevice_CheckedChanged(object sender, EventArgs e)
        { }

        private void cbSetDeviceName_CheckedChanged(object sender, EventArgs e)
        {
            pnDevice.Enabled = cbSetDeviceName.Checked;
        }

        private void cbSetUseDevice_CheckedChanged(object sender, EventArgs e)
        {
            cbUseDevice.Enabled = cbSetUseDevice.Checked;
        }

        private void cbSetUseName_CheckedChanged(object sender, EventArgs e)
        {
            cbUseName.Enabled = cbSetUseName.Checked;
        }

        private void cbSetCancel_CheckedChanged(object sender, EventArgs e)
        {
            pnCancel.Enabled = cbSetCancel.Checked;
        }


        /// <summary>
        /// Compares the data-type combo's text with the variable's UnderlyingType; "Double64" means
        /// Double. When nothing is selected, no case matches and false is returned, so no variable
        /// passes the filter.
        /// </summary>
        private bool MatchDataType(CommunicationVariable variable)
        {
            switch (((string)cmbDataType.SelectedItem))
            {
                case "All": return true;
                case "Double64": return variable.UnderlyingType == typeof(Double);
                case "Int64": return variable.UnderlyingType == typeof(Int64);
                case "Boolean": return variable.UnderlyingType == typeof(Boolean);
                case "String": return variable.UnderlyingType == typeof(String);

            }

            return false;
        }

        /// <summary>
        /// For each variable that passes the name and type filter, applies the action settings
        /// whose "Set" box is ticked; unticked settings leave the address unchanged.
        /// </summary>
        private void btExecute_Click(object sender, EventArgs e)
        {

            // Turns the simple pattern into a regex: dots are escaped and "*" becomes ".*". For
            // example "AHU.*" becomes "AHU[\.].*". The pattern is not anchored, so "Pump" also
            // matches "MainPump1". Other regex characters pass through, and an invalid pattern
            // makes the Regex constructor throw.
            string filter = tbFilter.Text;
            filter = filter.Replace(".", "[\\.]");
            filter = filter.Replace("*", ".*");

            lbLog.Items.Clear();

            System.Text.RegularExpressions.Regex regex =
                    new System.Text.RegularExpressions.Regex(filter, System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);


            foreach (CommunicationVariable commVar in m_channel_info.DataList)
            {
                if (regex.Match(commVar.Name).Success && MatchDataType(commVar))
                {
                    // Logging before the changes lets each processed variable be opened from the
                    // log by double-click.
                    lbLog.Items.Add(new ListItem("Processing variable '" + commVar.Name + "'", commVar));
                    BACNetHWAddress address = commVar.CommunicationParameters as BACNetHWAddress;

                    #region Device name
                    if (cbSetDeviceName.Checked == true)
                    {
                        if (rbAutomaticName.Checked == true)
                        {
                            // Automatic name from network and LON address; for example network 5
                            // and address 12 give "Device_5_12".
                            address.DeviceName = "Device_" + address.BacnetAddress.NetworkAddress.Network + "_" + address.BacnetAddress.NetworkAddress.LonAddress;
                        }

                        if (rbFixedName.Checked == true)
                        {
                            address.DeviceName = tbDeviceName.Text;
                        }


                        // The device lookup runs for both naming modes. Any exception from
                        // GetDeviceByName is taken to mean the device is missing, and the catch
                        // block creates it.
                        BACNetDriverParameters bacnet_parameters = m_channel_info.Driver.DriverParameters as BACNetDriverParameters;

                        if (bacnet_parameters != null)
                        {
                            BacnetDevice device = null;
                            try
                            {
                                device = bacnet_parameters.GetDeviceByName(address.DeviceName);
                            }
                            catch
                            {
                                //Device with given name doesn't exist, create new
                                device = new BacnetDevice();

                                if (device != null)
                                {
                                    device.Name = address.DeviceName;
                                    device.SupportCOV = false;
                                    device.DeviceId = 0;
                                    // A new device starts with fixed defaults: device id 0, no COV
                                    // support, no segmentation and an APDU size of 206.
                                    device.MaxApduSize = 206;
                                    device.Segmentation = BacnetSegmentation.NoSegmentation;

                                    // Network 0 with address 0 gives a broadcast device. Network 0
                                    // with any other address gives a local device. Any other
                                    // network gives a remote device.
                                    if (address.BacnetAddress.NetworkAddress.Network == 0)
                                    {//Local network
                                        if (address.BacnetAddress.NetworkAddress.LonAddress == 0)
                                        {//Broadcast
                                            device.NetworkAddress.AddressType = BacnetNetAddressType.BAC_BROADCAST;
                                        }
                                        else
                                        {//Local
                                            device.NetworkAddress.AddressType = BacnetNetAddressType.BAC_LOCAL_ADDR;
                                        }
                                    }
                                    else
                                    {// Remote network
                                        device.NetworkAddress.AddressType = BacnetNetAddressType.BAC_REMOTE_ADDR;
                                    }


                                    device.NetworkAddress.Network = address.BacnetAddress.NetworkAddress.Network;
                                    device.NetworkAddress.LonAddress = address.BacnetAddress.NetworkAddress.LonAddress;

                                    // Adding the device to the driver lets the next variable with
                                    // the same device name find it instead of creating another.
                                    bacnet_parameters.Devices.Add(device);
                                }
                            }
                        }
                    }
                    #endregion

                    if (cbSetUseDevice.Checked == true)
                    {
                        address.UseDevice = cbUseDevice.Checked;
                    }

                    if (cbSetUseName.Checked == true)
                    {
                        address.UseObjectName = cbUseName.Checked;
                    }
                    if (cbSetSubscribeCOV.Checked == true)
                    {

                        // COV subscription changes only for ReadProperty reads of the present
                        // value; other variables keep their current setting.
                        if (address.ReadAction == ReadAction.ReadProperty && address.BacnetAddress.PropertyId == BacnetProperty.PROP_PRESENT_VALUE)
                            address.SubscribeCOV = cbSubscribeCOV.Checked;
                    }
                    #region Cancel priority
                    // None clears both the cancel variable and the global flag. Global sets the
                    // flag and keeps any cancel variable. Local clears the global flag and stores
                    // the selected variable's GUID, or Guid.Empty when nothing is selected.
                    if (cbSetCancel.Checked == true)
                    {
                        if (rbNone.Checked == true)
                        {
                            address.CancelVariable = Guid.Empty;
                            address.UseGlobalCancel = false;
                        }

                        if (rbGlobal.Checked == true)
                        {
                            address.UseGlobalCancel = true;
                        }

                        if (rbLocal.Checked == true)
                        {
                            address.CancelVariable = Guid.Empty;
                            if (cmbCancelPriorityVariable.SelectedItem != null)
                            {
                                VariableInfo variableInfo = (VariableInfo)cmbCancelPriorityVariable.SelectedItem;
                                if (variableInfo.Variable != null)
                                {
                                    address.CancelVariable = variableInfo.Variable.GUID;
                                }
                                else
                                {
                                    address.CancelVariable = Guid.Empty;
                                }
                            }
                            address.UseGlobalCancel = false;
                        }
                    }
                    #endregion
                    #region Priority
                    // The combo's DataSource holds BacnetPriorityLevel values, which makes this
                    // unboxing cast valid.
                    if (cbSetPriority.Checked == true)
                    {
                        address.Priority = (BacnetPriorityLevel)cmbPriority.SelectedItem;
                    }
                    #endregion
                }
            }

        }

        /// <summary>
        /// Lists, one per line, the names that pass the same name and type filter as btExecute, in
        /// the variable-list dialog shown modally.
        /// </summary>
        private void btShowVars_Click(object sender, EventArgs e)
        {
            fmVariableList varList = new fmVariableList();

            if (varList != null)
            {
                varList.Owner = this;

                string names = "";

                string filter = tbFilter.Text;
                filter = filter.Replace(".", "[\\.]");
                filter = filter.Replace("*", ".*");

                System.Text.RegularExpressions.Regex regex =
                        new System.Text.RegularExpressions.Regex(filter, System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                // Names are joined with CRLF so that each one appears on its own line in the
                // dialog's text box.
                foreach (CommunicationVariable commVar in m_channel_info.DataList)
                {
                    if (regex.Match(commVar.Name).Success && MatchDataType(commVar))
                    {
                        names += commVar.Name + "\r\n";
                    }
                }

                varList.tbInfo.Text = names;
                varList.ShowDialog();
                // The dialog is disposed after ShowDialog returns, because a form shown modally is
                // not disposed when it closes.
                varList.Dispose();
            }
        }

        /// <summary>
        /// Opens the BACnet address editor for the variable behind the double-clicked log entry.
        /// </summary>
        private void lbLog_DoubleClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when no entry is selected, and then nothing happens.
            if (lbLog.SelectedIndex >= 0)
            {
                // Every log entry is added as a ListItem. CommVar is null for entries that exist
                // only in the hwvar file.
                CommunicationVariable commVar = ((ListItem)lbLog.Items[lbLog.SelectedIndex]).CommVar;

                if (commVar != null)
                {

                    BACNetHWAddress address = commVar.CommunicationParameters as BACNetHWAddress;

                    BACNetDriverParameters bacnet_parameters = m_channel_info.Driver.DriverParameters as BACNetDriverParameters;

                    // FillData runs before the dialog opens, and GetData runs only on OK, so
                    // cancelling leaves the address unchanged.
                    using (BACNetAddressEditor editor = new BACNetAddressEditor(commVar, address, bacnet_parameters))
                    {
                        editor.FillData();
                        if (editor.ShowDialog() == DialogResult.OK)
                        {
                            editor.GetData();
                        }
                    }

                }
                else
                {
                    MessageBox.Show("Variable doesn't exist !", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void cbSetSubscribeCOV_CheckedChanged(object sender, EventArgs e)
        {
            cbSubscribeCOV.Enabled = cbSetSubscribeCOV.Checked;
        }

        private void cbSetPriority_CheckedChanged(object sender, EventArgs e)
        {
            cmbPriority.Enabled = cbSetPriority.Checked;
        }

        /// <summary>
        /// Copies the text of every log entry to the clipboard, one per line.
        /// </summary>
        private void btCopyLog_Click(object sender, EventArgs e)
        {
            StringBuilder strings_to_copy = new StringBuilder();

            for (int i = 0; i < lbLog.Items.Count; i++)
            {
                strings_to_copy.AppendLine(lbLog.Items[i].ToString());

            }

            // Clipboard.SetText throws on an empty string, so an empty log copies nothing.
            if (strings_to_copy.Length > 0)
                Clipboard.SetText(strings_to_copy.ToString());
        }
    }
}
