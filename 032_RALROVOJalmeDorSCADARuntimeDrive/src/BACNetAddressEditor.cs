/*
 * A modal dialog for editing one BACnet hardware address. The constructor fills the combo boxes
 * from enums, lists device names from the driver parameters, and lists the sibling variables of
 * the communication variable as cancel-priority candidates. It then calls FillData to copy the
 * address into the controls. GetData writes the controls back into the same address object. The
 * CheckedChanged and SelectedIndexChanged handlers keep each input enabled or disabled to match
 * the current radio and combo choices.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using Janus.Windows.GridEX;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.EvaluationEngine.FBD.Variables;
using System.Drawing;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Editor
{
    public partial class BACNetAddressEditor : Form
    {
        private CommunicationVariable m_CommVar;
        /// <summary>
        /// The address being edited: FillData reads from it and GetData writes back into it.
        /// </summary>
        BACNetHWAddress m_hw_address;
        BACNetDriverParameters m_Parameters;

        public BACNetAddressEditor(CommunicationVariable commVar, BACNetHWAddress address, BACNetDriverParameters driverParameters)
        {
            InitializeComponent();
            m_CommVar = commVar;
            m_Parameters = driverParameters;
            cmbObjType.DataSource = Enum.GetValues(typeof(BacnetObject));
            cmbPropId.DataSource = Enum.GetValues(typeof(BacnetProperty));
            cmbReadAction.DataSource = Enum.GetValues(typeof(ReadAction));
            cmbPropType.DataSource = Enum.GetValues(typeof(BacnetValueType));
            cmbPriority.DataSource = Enum.GetValues(typeof(BacnetPriorityLevel));
            m_hw_address = address;
            // These defaults hold only until FillData runs; there, IndexOf returning -1 for an
            // unknown stored value clears the selection instead of keeping them.
            cmbObjType.SelectedIndex = cmbObjType.Items.IndexOf(BacnetObject.AnalogIn);
            cmbPropId.SelectedIndex = cmbPropId.Items.IndexOf(BacnetProperty.PresentValue);
            cmbPropType.SelectedIndex = cmbPropType.Items.IndexOf(BacnetValueType.BACNET_APPLICATION_TAG_REAL);
            cmbPriority.SelectedIndex = cmbPriority.Items.IndexOf(BacnetPriorityLevel.None);

            if (m_Parameters != null)
            {                
                cmbDevice.Items.Clear();
                // Items are added in the same order as Devices, and a null name is shown as
                // "<unnamed>". GetData stores the selected text, so picking that entry saves
                // "<unnamed>" as the device name.
                for (int i = 0; i < m_Parameters.Devices.Count; i++)
                {
                    if(m_Parameters.Devices[i].Name != null)
                        cmbDevice.Items.Add(m_Parameters.Devices[i].Name);
                    else
                        cmbDevice.Items.Add("<unnamed>");
                }
                
            }
            cmbCancelVariable.Items.Clear();
            if (m_CommVar != null)
            {
                // An explicit cast, so a parent that is not a CommDataList throws rather than
                // giving null.
                CommDataList list = (CommDataList)m_CommVar.ParentStructure;
                if (list != null)
                {
                    // k is the drop-down width in pixels, with 200 as the minimum. With names
                    // measuring 150 and 320 pixels, the loop leaves k at 320, so the widest name
                    // fits.
                    int k = 200;
                    // This Graphics object is only used to measure text in the combo's font and is
                    // disposed once the loop ends.
                    Graphics g = Graphics.FromHwnd(cmbCancelVariable.Handle);
                    foreach (System.Collections.DictionaryEntry var in list.Variables)
                    {
                        VariableItem varItem = (VariableItem)var.Value;
                        String item = varItem.EngineVariable.Name;
                        ComboItem ci = new ComboItem(item, varItem.EngineVariable);
                        cmbCancelVariable.Items.Add(ci);
                        SizeF size = g.MeasureString(item, cmbCancelVariable.Font);                        
                        //enlarge dorpdown width
                        if (k < size.Width) k = (int)size.Width;
                    }
                    cmbCancelVariable.DropDownWidth = k;
                    g.Dispose();
                }
            }
            // FillData must run after every combo box has its items, because it selects entries by
            // value.
            FillData();
        }

        /// <summary>
        /// Setting rbObjectName and rbDevice to true raises rbDevice_CheckedChanged, which enables
        /// the matching inputs. When both stay false, the designer defaults already match the
        /// Address and ID choices.
        /// </summary>
        public void FillData()
        {
            edDNet.Text = XmlConvert.ToString(m_hw_address.BacnetAddress.NetworkAddress.Network);
            edDAddr.Text = XmlConvert.ToString(m_hw_address.BacnetAddress.NetworkAddress.LonAddress);
            tbObjName.Text = m_hw_address.BacnetAddress.ObjectName;
            udObjId.Value = m_hw_address.BacnetAddress.ObjectInstance;
            cmbObjType.SelectedIndex = cmbObjType.Items.IndexOf(m_hw_address.BacnetAddress.ObjectType);
            cmbReadAction.SelectedItem = m_hw_address.ReadAction;
            cbSubscribeCOV.Checked = m_hw_address.SubscribeCOV;
            cmbPropId.SelectedIndex = cmbPropId.Items.IndexOf(m_hw_address.BacnetAddress.PropertyId);
            cmbPropType.SelectedIndex = cmbPropType.Items.IndexOf(m_hw_address.BacnetAddress.PropertyType);
            cmbPriority.SelectedIndex = cmbPriority.Items.IndexOf(m_hw_address.Priority);
            rbObjectName.Checked = m_hw_address.UseObjectName;
            rbDevice.Checked = m_hw_address.UseDevice;
            try
            {
                // Any exception while selecting the stored device name is swallowed, so loading
                // continues.
                cmbDevice.SelectedItem = m_hw_address.DeviceName;
            }
            catch
            {
            }
            // The order matters. For an empty GUID with UseGlobalCancel true, rbNone is checked
            // first and then unchecked by rbGlobalCancel, so Global wins.
            rbNone.Checked = (m_hw_address.CancelVariable == Guid.Empty);
            rbGlobalCancel.Checked = m_hw_address.UseGlobalCancel;
            rbSelectedCancel.Checked = (!rbGlobalCancel.Checked) && (m_hw_address.CancelVariable != Guid.Empty);
            if (!m_hw_address.UseGlobalCancel)
            {
                // This is a linear search for the variable whose GUID equals the stored one; if
                // none matches, the combo's selection is left unchanged.
                for (int i = 0; i < cmbCancelVariable.Items.Count; i++)
                {
                    ComboItem item = (ComboItem)cmbCancelVariable.Items[i];
                    IVariable v = (IVariable)item.Tag;
                    if (v.GUID == m_hw_address.CancelVariable)
                    {
                        cmbCancelVariable.SelectedItem = item;
                        break;
                    }
                }
            }
            // COV subscription is offered only for PresentValue, the same rule
            // cmbPropId_SelectedIndexChanged_1 applies.
            if (cmbPropId.SelectedItem != null)
                cbSubscribeCOV.Enabled = (((BacnetProperty)cmbPropId.SelectedItem) == BacnetProperty.PresentValue);
            
        }

        public void GetData()
        {
            m_hw_address.BacnetAddress.NetworkAddress.Network = BACNetHWAddress.GetInt(edDNet.Text, 1);
            m_hw_address.BacnetAddress.NetworkAddress.LonAddress = BACNetHWAddress.GetInt(edDAddr.Text, 257);
            // Network -1 together with address 0 marks a local address; anything else, such as
            // network 1 with address 257, is stored as remote.
            if ((m_hw_address.BacnetAddress.NetworkAddress.Network == -1) &&
                (m_hw_address.BacnetAddress.NetworkAddress.LonAddress == 0))
                m_hw_address.BacnetAddress.NetworkAddress.AddressType = BacnetNetAddressType.BAC_LOCAL_ADDR;
            else
                m_hw_address.BacnetAddress.NetworkAddress.AddressType = BacnetNetAddressType.BAC_REMOTE_ADDR;
            m_hw_address.BacnetAddress.ObjectName = tbObjName.Text;
            m_hw_address.BacnetAddress.ObjectInstance = (int)udObjId.Value;
            m_hw_address.BacnetAddress.ObjectType = (BacnetObject)cmbObjType.SelectedValue;
            m_hw_address.ReadAction = (ReadAction)cmbReadAction.SelectedItem;
            m_hw_address.SubscribeCOV = cbSubscribeCOV.Checked;
            m_hw_address.BacnetAddress.PropertyId = (BacnetProperty)cmbPropId.SelectedValue;
            m_hw_address.BacnetAddress.PropertyType = (BacnetValueType)cmbPropType.SelectedValue;
            m_hw_address.Priority = (BacnetPriorityLevel)cmbPriority.SelectedValue;
            m_hw_address.UseObjectName = rbObjectName.Checked;
            // No selected device is saved as an empty name, whatever UseDevice is.
            if (cmbDevice.SelectedItem != null)
                m_hw_address.DeviceName = cmbDevice.SelectedItem.ToString();
            else
                m_hw_address.DeviceName = "";
            m_hw_address.UseDevice = rbDevice.Checked;
            m_hw_address.UseGlobalCancel = rbGlobalCancel.Checked;
            // If a cancel option other than None is chosen but no variable is selected,
            // CancelVariable keeps its previous value.
            if (!rbNone.Checked)
            {
                if (cmbCancelVariable.SelectedItem != null)
                {
                    ComboItem item = (ComboItem)cmbCancelVariable.SelectedItem;
                    IVariable v = (IVariable)item.Tag;
                    m_hw_address.CancelVariable = v.GUID;
                }
            }
            else
                m_hw_address.CancelVariable = Guid.Empty;
        }

        /// <summary>
        /// This handler is shared by both radio pairs and reads all four radios each time, so a
        /// change in either group re-syncs every dependent input.
        /// </summary>
        private void rbDevice_CheckedChanged(object sender, EventArgs e)
        {
            cmbDevice.Enabled = rbDevice.Checked;
            edDNet.Enabled = edDAddr.Enabled = !rbDevice.Checked;
            tbObjName.Enabled = rbObjectName.Checked;
            udObjId.Enabled = cmbObjType.Enabled = !rbObjectName.Checked;
        }

        /// <summary>
        /// This handler is shared by the None, Global and selected-variable radios; only the last
        /// enables the variable list.
        /// </summary>
        private void rbGlobalCancel_CheckedChanged(object sender, EventArgs e)
        {
            cmbCancelVariable.Enabled = rbSelectedCancel.Checked;
        }

        private void cmbReadAction_SelectedIndexChanged(object sender, EventArgs e)
        {            
            // Only ReadProperty lets the user choose the property id and type.
            cmbPropId.Enabled = ((ReadAction)cmbReadAction.SelectedItem == ReadAction.ReadProperty);            
            // Disabling these combos keeps their current selections, and GetData still saves them.
            cmbPropType.Enabled = ((ReadAction)cmbReadAction.SelectedItem == ReadAction.ReadProperty);             
        }

        private void cmbPropId_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            // This guard covers the moment the combo has no selection, for example while its
            // DataSource is being bound.
            if (cmbPropId.SelectedItem != null)
                cbSubscribeCOV.Enabled = (((BacnetProperty)cmbPropId.SelectedItem) == BacnetProperty.PresentValue);
        }
    }
}
