/*
 * Defines the three communication variables of one MPC device instance and lets the user change
 * that instance's identification. CreateVariables builds a start command, an exit code and a
 * running flag. Each carries an MPCHwAddress stamped with the current identification, and the set
 * is kept in m_Variables. Assigning AssociatedChannelTool links those addresses to the channel's
 * MPC driver, so Channels must be set and CreateVariables must have run before that assignment.
 * EditVariables edits the start address in a dialog and copies the new identification into every
 * address and variable name.
 */
using System;
using System.Collections.Generic;

using RALROVO.AlvoTix.HW.Interface.Editors;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC;
using Drv = RALROVO.JalmeDor.SCADA.Runtime.Drivers;

namespace RALROVO.AlvoTix.HW.Interface.Editors.MPC
{
    /// <summary>
    /// MPC Tool
    /// </summary>
    public class MPC : IDeviceTool {
        #region Static Fields

        /// <summary>
        /// Tool GUID
        /// </summary>
        public static readonly Guid MPCToolGUID = new Guid("AFB661DB-2EC8-4cd3-B1EA-DA6B6A2413DB");

        /// <summary>
        /// Return true if the driver GUID corresponds with the MPC type.
        /// </summary>
        /// <param name="driver_type_guid"></param>
        /// <returns></returns>
        static internal bool AcceptsDriver(Guid driver_type_guid) {
            // Only the single driver GUID of MPCDriverImplementation is accepted.
            if (driver_type_guid == MPCDriverImplementation.DriverGUID)
                return true;
            return false;
        }

        #endregion /Static Fields

        #region Protected Fields

        /// <summary>
        /// Set by the host through Channels and read only by the AssociatedChannelTool setter to
        /// find the driver of the associated channel.
        /// </summary>
        private AlvoTixChannels m_channels;
        /// <summary>
        /// Backing field of AssociatedChannelTool; it may be null when no channel is associated.
        /// </summary>
        public IChannelTool m_associated_channel_tool;
        /// <summary>
        /// Used as the prefix of variable names, as the Identification of each address and in both
        /// descriptions; it is "unknown" when the parameterless constructor is used.
        /// </summary>
        private string m_Identification;
        /// <summary>
        /// Array produced by the last CreateVariables call; it stays null until then.
        /// </summary>
        private RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] m_Variables;
        /// <summary>
        /// Order matters: CreateVariables takes index 0 for the start variable, 1 for the exit code
        /// and 2 for the running flag.
        /// </summary>
        internal static string[] m_module_descriptions = new String[]{"Task start", "Application exit code", "Is application running"};
        #endregion /Protected Fields

        #region Public members

        /// <summary>
        /// MPC constructor
        /// </summary>        
        public MPC()
            : this("unknown") {
        }

        /// <summary>
        /// The address is stored unchecked; a null value is formatted as an empty string by
        /// string.Format, giving "[] MPC" in Description.
        /// </summary>
        public MPC(string address) {
            m_Identification = address;
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Tool GUID
        /// </summary>
        public Guid ToolGUID {
            get { return MPCToolGUID; }
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// MPC description
        /// </summary>
        public string DeviceDescription {
            get { return "MPC definition view"; }
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Manufacturer name
        /// </summary>
        public string DeviceManufacturer {
            get { return "JalmeDor"; }
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Driver name
        /// </summary>
        public string DeviceName {
            get { return "MPC"; }
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Device description
        /// </summary>
        public string Description {
            get {
                // Example: identification "PC1" gives "[PC1] MPC".
                string tmp_description = string.Format("[{0}] {1}", m_Identification, DeviceName);
                return tmp_description;
            }
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Associated channel
        /// /!\ WARNING IMPORTANT : Store the associated channel but could be null !
        /// We verify before using it that this channel was not deleted
        /// </summary>
        public IChannelTool AssociatedChannelTool {
            get { return m_associated_channel_tool; }
            set {
                m_associated_channel_tool = value;

				// If the variables, the associated channel or Channels are still null, nothing is
				// linked, and CreateVariables does not link addresses itself; so this setter must
				// run again after variables exist.
				if (m_Variables != null && m_associated_channel_tool != null && Channels != null) {
					foreach (RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable var in m_Variables) {
						MPCHwAddress addr = var.CommunicationParameters as MPCHwAddress;
						// The channel is looked up by ChannelInstanceGUID on each check. An
						// address is linked only when that channel exists and its driver is an
						// MPCDriverImplementation; otherwise its ParentDriver is left unchanged.
						if (addr != null && Channels[m_associated_channel_tool.ChannelInstanceGUID] != null && Channels[m_associated_channel_tool.ChannelInstanceGUID].Driver is MPCDriverImplementation) {
							addr.ParentDriver = Channels[m_associated_channel_tool.ChannelInstanceGUID].Driver as MPCDriverImplementation;
						}
					}
				}
            }
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Channel List where our driver is included
        /// </summary>
        public AlvoTixChannels Channels {
            get { return m_channels; }
            set { m_channels = value; }
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Driver editors management
        /// /!\ NOT IMPLEMENTED YET !
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager {
            // Always null, and assignments are discarded.
            get { return null; }
            set { }    
        }

        /// <summary>
        /// Not used
        /// </summary>
        public ISpecialTool SpecialTool {
            get { return null; }
        }

        /// <summary>
        /// The tool holds variables
        /// </summary>
        public bool HoldsVariables {
            // Always true, telling the host that this tool exposes variables.
            get { return true; }
        }

        /// <summary>
        /// Return if tool is compatible with inputed driver GUID
        /// </summary>
        /// <param name="driver_type_guid"></param>
        /// <returns></returns>
        public bool SupportsDriver(Guid driver_type_guid) {
            // Delegates to the static check so instance and static callers agree.
            return AcceptsDriver(driver_type_guid);
        }

        /// <summary>
        /// Get MPC description
        /// </summary>
        /// <param name="variables"></param>
        /// <returns></returns>
        public string GetDescription(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] variables) {
            // The variables argument is ignored; the format has no brackets, so "PC1" gives "PC1
            // MPC".
            return string.Format("{0} {1}", m_Identification, DeviceName);
        }

        private string CreateVariableName(string name) {
            // Example: identification "PC1" and name "Task start" give "PC1.Task start".
            return string.Format("{0}.{1}", m_Identification, name);
        }

        /// <summary>
        /// Create the variables list for this instance 
        /// </summary>
        /// <param name="helperEditMethods"></param>
        /// <returns></returns>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods) {
            // The start variable is a read-write bool starting at false, the exit code is a
            // read-only Int64 starting at 0, and the running flag is a read-only bool. Each call
            // makes new GUIDs, so repeated calls yield distinct variables and replace m_Variables.
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.BoolCommunicationVariable var_task_start = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.BoolCommunicationVariable(CreateVariableName(m_module_descriptions[0]), "", RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.ReadWrite, false, Guid.NewGuid());
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.Int64CommunicationVariable var_exit_code = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.Int64CommunicationVariable(CreateVariableName(m_module_descriptions[1]), "", RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.Read, 0, Guid.NewGuid());
            RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.BoolCommunicationVariable var_running = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.BoolCommunicationVariable(CreateVariableName(m_module_descriptions[2]), "", RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess.Read, false, Guid.NewGuid());

            // Each address is created and then stamped with the tool's identification, which
            // EditVariables later relies on to find and rename the instance.
            var_task_start.CommunicationParameters = new MPCHwAddress(MPCHwAddress.MPCHwAddressType.ApplicatonStart, null);
            (var_task_start.CommunicationParameters as MPCHwAddress).Identification = this.m_Identification;

            var_exit_code.CommunicationParameters = new MPCHwAddress(MPCHwAddress.MPCHwAddressType.ExitCode, null);
            (var_exit_code.CommunicationParameters as MPCHwAddress).Identification = this.m_Identification;

            var_running.CommunicationParameters = new MPCHwAddress(MPCHwAddress.MPCHwAddressType.IsApplicationRunning, null);
            (var_running.CommunicationParameters as MPCHwAddress).Identification = this.m_Identification;

            // Stored so GetVariables and the AssociatedChannelTool setter work on the same array
            // that is returned.
            this.m_Variables = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[]
            {
                var_task_start,
                var_exit_code,
                var_running
            };

            return this.m_Variables;
        }

        /// <summary>
        /// Edit MPC variables
        /// </summary>
        /// <param name="variables"></param>
        /// <param name="helperEditMethods"></param>
        public void EditVariables(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] variables, HelperEditDelegates helperEditMethods) {
            // Only the first variable's parameters are tested for null, although the search below
            // scans every variable.
            if (variables != null && variables.Length > 0 && variables[0].CommunicationParameters != null) {
                int i;
                MPCHwAddress foundAddress = null;
                // The loop stops at the first ApplicatonStart address; any later start addresses
                // are not edited.
                for (i = 0; i < variables.Length && foundAddress == null; i++) {
                    MPCHwAddress addr = variables[i].CommunicationParameters as MPCHwAddress;
                    if (addr != null && addr.Type == MPCHwAddress.MPCHwAddressType.ApplicatonStart) {
                        foundAddress = addr;
                    }
                }

                if (foundAddress != null) {
                    // Captured before the dialog can change it, because the renaming below needs
                    // the old value.
                    string old_identification = foundAddress.Identification;

                    MPCHwAddressEditor editor = new MPCHwAddressEditor(foundAddress);
                    if (editor.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                        // Changes are applied only when the dialog returns OK. The identification
                        // read from foundAddress after GetData is taken as the new one.
                        editor.GetData();

                        // Updating the tool's own identification makes later CreateVariables,
                        // Description and VirtualClone calls use the new value.
                        this.m_Identification = foundAddress.Identification;
                        foreach (RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable var in variables) {
                            MPCHwAddress addr = var.CommunicationParameters as MPCHwAddress;
                            if (addr != null) {
                                addr.Identification = foundAddress.Identification;
                            }
                            // string.Replace throws on an empty old value, so renaming is skipped
                            // when there was no old identification. Each occurrence is replaced;
                            // for example, "PC1.Task start" with "PC1" changed to "PC2" becomes
                            // "PC2.Task start".
                            if (!string.IsNullOrEmpty(old_identification))
                                var.Name = var.Name.Replace(old_identification, foundAddress.Identification);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets tool variables
        /// </summary>
        /// <returns></returns>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] GetVariables() {
            // Returns the stored array itself, or null before CreateVariables has run.
            return m_Variables;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Virtual clone the tool
        /// </summary>
        /// <returns></returns>
        public IDeviceTool VirtualClone() {            
            // Only the identification is copied; the clone has no variables, channel list or
            // associated channel until the host sets them.
            MPC virtualClone = new MPC(this.m_Identification);
            return virtualClone;
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Is device obsolete
        /// </summary>
        public bool Obsolete {
            // Always false.
            get { return false; }
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Create dynamic tools.
        /// As our tool is not dynamic, it return null
        /// </summary>
        /// <returns></returns>
        // Replaces nothing: the host keeps the variables it has (as the other device tools).
        public System.Collections.Generic.List<RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable> ReplaceVariables(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable[] own_variables, RALROVO.AlvoTix.Engine.Shared.Configuration.CommDataList data_list) {
            return null;
        }
        /// <summary>
        /// Returns null because this tool produces no additional tools.
        /// </summary>
        public IDeviceTool[] CreateDynamicTools() {
            return null;
        }
        #endregion /Public members
    }
}
