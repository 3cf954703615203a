/*
 * Plugs a data-import tool into the hardware editor. The tool holds no variables of its own and
 * only offers a special tool for a single fixed driver GUID. When launched, SpecialTool shows a
 * selection dialog and turns each checked DataDefinition row into a typed CommunicationVariable.
 * Each variable gets a hardware address built from the definition's GUID and name and is added to
 * the chosen channel's data list. DataDefinition wraps a VariableDescription so the grid rows can
 * expose its GUID, name, unit and type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.AlvoTix;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using Janus.Windows.GridEX;

namespace RALROVO.AlvoTix.HW.Interface.Editors.AlvoTixNative
{
    public class AlvoTixNativeSpecialTool : IDeviceTool
    {
        /// <summary>
        /// Returned by ToolGUID; this fixed GUID is how the editor identifies this tool.
        /// </summary>
        public static readonly Guid SpecialFunctionsToolGUID = new Guid("A3BD253C-D807-4cce-AFC0-79B26DD0700B");

        SpecialTool m_special_tool;

        public AlvoTixNativeSpecialTool()
        {
            // The inner SpecialTool keeps a back-reference to this instance, so both objects are
            // created together and live for the same span.
            m_special_tool = new SpecialTool(this);
        }

        #region IDeviceTool Members

        public Guid ToolGUID
        {
            get { return SpecialFunctionsToolGUID; }
        }

        public DriverEditorsManager DriverEditorsManager
        {
            // The getter always returns null and the setter discards the value, so no manager is
            // ever stored here.
            get { return null; }
            set { }
        }

        public string DeviceDescription
        {
            get { return "AlvoTix data import"; }
        }

        /// <summary>
        /// Returns null rather than an empty list.
        /// </summary>
        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }

        private AlvoTixChannels m_alvotix_channels;
        public AlvoTixChannels Channels
        {
            get
            {
                return m_alvotix_channels;
            }
            set
            {
                m_alvotix_channels = value;
            }
        }

        public ISpecialTool SpecialTool
        {
            get
            {
                return m_special_tool;
            }
        }

        public string DeviceName
        {
            get { return "Special tool for AlvoTix Native driver."; }
        }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            // A new Guid is built on each call and compared by value, so exactly one driver type
            // is supported.
            return driver_type_guid == new Guid("4C0D0305-0AFB-4fd1-BA99-52C4B885723A");
        }

        public bool HoldsVariables
        {
            get { return false; }
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        private IChannelTool m_associated_channel_tool;
        public IChannelTool AssociatedChannelTool
        {
            get
            {
                return m_associated_channel_tool;
            }
            set
            {
                m_associated_channel_tool = value;
            }
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            return null;
        }

        /// <summary>
        /// The clone is a fresh instance, so Channels and AssociatedChannelTool start out null on
        /// it rather than being copied.
        /// </summary>
        public IDeviceTool VirtualClone()
        {
            AlvoTixNativeSpecialTool tool = new AlvoTixNativeSpecialTool();
            return tool;
        }

        public string DeviceManufacturer
        {
            get { return "JalmeDor"; }
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
        }

        public string GetDescription(CommunicationVariable[] variables)
        {
            return DeviceName;
        }

        public bool Obsolete
        {
            get { return false; }
        }

        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }

        #endregion IDeviceTool Members
    }

    // Questo tool permette di richiamare delle funzioni "speciali" non direttamente collegate a variabili,
    // ma a comandi dell'interfaccia.
    internal class SpecialTool : ISpecialTool
    {
        AlvoTixNativeSpecialTool m_special_tool;

        public SpecialTool(AlvoTixNativeSpecialTool special_tool)
        {
            m_special_tool = special_tool;
        }

        /// <summary>
        /// Maps the definition's VariableType to a .NET type's full name, for example DOUBLE to
        /// "System.Double" or ARRAY to ByteArrayValue's name. Any other type gives an empty name,
        /// and the method then returns null, which callers must skip. When useSameGuid is true the
        /// variable reuses the definition's GUID; otherwise it gets a new random one.
        /// </summary>
        private CommunicationVariable CreateVariable(DataDefinition definition, bool useSameGuid)
        {
            string variable_type = "";
            switch (definition.VarType)
            {
                case VariableType.BOOL:
                    variable_type = typeof(bool).FullName;
                    break;
                case VariableType.DOUBLE:
                    variable_type = typeof(double).FullName;
                    break;
                case VariableType.LONGINT:
                    variable_type = typeof(long).FullName;
                    break;
                case VariableType.STRING:
                    variable_type = typeof(string).FullName;
                    break;
                case VariableType.DATETIME:
                    variable_type = typeof(DateTime).FullName;
                    break;
                case VariableType.ARRAY:
                    variable_type = typeof(ByteArrayValue).FullName;
                    break;
                case VariableType.TPG:
                    variable_type = typeof(TPGValue).FullName;
                    break;
                default:
                    variable_type = "";
                    break;
            }
            if (variable_type != "")
            {
                return CommunicationVariable.CreateVariable(variable_type, definition.Name, definition.Unit, useSameGuid ? definition.GUID : Guid.NewGuid());
            }

            return null;
        }

        /// <summary>
        /// Work happens only when the dialog closes with OK. Each checked row becomes at most one
        /// new variable in channel_info.DataList, and rows that cannot be converted are skipped
        /// without notice.
        /// </summary>
        public void LaunchSpecialTool(IHWEditorAutomation editor_automation, AlvoTixChannels.ChannelInfo channel_info)
        {
            using (SpecialFunctionsForm frmAlvoTixSpecialFunctions = new SpecialFunctionsForm())
            {
                if (frmAlvoTixSpecialFunctions.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    GridEXRow[] checkedRows = frmAlvoTixSpecialFunctions.dgAvailableData.GetCheckedRows();
                    // If OK is pressed with nothing checked, a message box is shown and nothing is
                    // added.
                    if (((checkedRows != null) && (checkedRows.Length > 0)))
                    {
                        for (int count = 0; count < checkedRows.Length; count++)
                        {
                            // Rows whose bound object is not a DataDefinition give null here and
                            // are ignored.
                            DataDefinition definition = checkedRows[count].DataRow as DataDefinition;
                            if (definition != null)
                            {
                                CommunicationVariable newVariable = CreateVariable(definition, frmAlvoTixSpecialFunctions.cbUseSameGuids.Checked);
                                if (newVariable != null)
                                {
                                    AlvoTixHWAddress newAddress = new AlvoTixHWAddress();
                                    // The address always carries the definition's GUID, even when
                                    // the variable itself received a new GUID, so the address
                                    // still points back to the source data.
                                    newAddress.GUID = definition.GUID;
                                    newAddress.Name = definition.Name;

                                    newVariable.CommunicationParameters = newAddress;

                                    // If this box is unchecked, access is left at whatever
                                    // CommunicationVariable.CreateVariable set.
                                    if (frmAlvoTixSpecialFunctions.cbAddSelectedAsReadOnly.Checked)
                                    {
                                        newVariable.Access = ValueAccess.ReadOnly;
                                    }

                                    // Each variable is registered with a blocking definition named
                                    // after the variable, an empty GUID and NowAndGood attributes.
                                    channel_info.DataList.Add(newVariable, new BlockingVariableDefinition(newVariable.Name, Guid.Empty, RuntimeValueAttributes.NowAndGood));
                                }
                            }
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("No devices have been selected. Use the check row to select the devices that should be added.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Classe usata per tenere le definizioni delle informazioni delle varibili della piattaforma AlvoTix
    /// </summary>
    class DataDefinition
    {
        /// <summary>
        /// Every property below reads through this field on each access. A null description
        /// therefore throws on the first property read, not in the constructor.
        /// </summary>
        VariableDescription m_description;

        public Guid GUID
        {
            get { return m_description.GUID; }
        }

        public string Name
        {
            // Uses CompleteName, which is also the name given to the created variable and to its
            // address.
            get { return m_description.CompleteName; }
        }

        public string Unit
        {
            get { return m_description.Unit; }
        }

        public VariableType VarType
        {
            get { return m_description.VariableType; }
        }

        public DataDefinition(VariableDescription description)
        {
            m_description = description;
        }
    }
}
