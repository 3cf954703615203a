/*
 * Describes an M-Bus module to a device-editing host through IDeviceTool. It reports fixed
 * identity strings, accepts only the M-Bus driver's GUID, and builds communication variables whose
 * parameters are MBusHWAddress objects. The station number given to the constructor is kept as the
 * module address and appears in Description and in clones. CreateVariables yields one variable,
 * while EditVariables reports changes by filling the helper's added and removed collections rather
 * than changing the array it receives. Several members return null, so callers must handle null
 * results.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.AlvoTix.HW.Interface.Editors;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus;

namespace RALROVO.AlvoTix.HW.Interface.Editors.MBus
{
    public class MBusGeneralTool : IDeviceTool
    {
        /// <summary>
        /// Fixed GUID returned by ToolGUID, identifying this tool type.
        /// </summary>
        public static readonly System.Guid MBusToolGUID = new System.Guid("A35F1554-00CF-440a-9F7D-B1D4426468D5");

        private AlvoTixChannels m_Channels;
        /// <summary>
        /// Station number from the constructor; read only by Description and copied by
        /// VirtualClone.
        /// </summary>
        int m_ModuleAddress;
        public IChannelTool m_AssociatedChannelTool;

        #region Driver support

        /// <summary>
        /// Static so driver matching can happen without an instance; SupportsDriver forwards here.
        /// It is true only for exact equality with MBusDriverImplementation.DriverGUID.
        /// </summary>
        internal static bool AcceptsDriver(System.Guid driver_type_guid)
        {
            return driver_type_guid == MBusDriverImplementation.DriverGUID;
        }

        #endregion Driver support

/// <summary>
/// The parameterless constructor defaults the station number to 1.
/// </summary>
public MBusGeneralTool()
        : this(1) { }

        public MBusGeneralTool(int stationNumber)
        {
            m_ModuleAddress = stationNumber;
        }

        public Guid ToolGUID
        {
            get { return MBusToolGUID; }
        }

        public string DeviceDescription
        {
            get { return "General M-Bus module"; }
        }

        public string DeviceManufacturer
        {
            get { return "AlvoTix"; }
        }

        public string DeviceName
        {
            get { return "General M-Bus module"; }
        }

        public string Description
        {
            get
            {
                // For example, address 5 gives "[5] General M-Bus module".
                return string.Format("[{0}] {1}", m_ModuleAddress.ToString(), DeviceName);
            }
        }

        public IChannelTool AssociatedChannelTool
        {
            get { return m_AssociatedChannelTool; }
            set { m_AssociatedChannelTool = value; }
        }

        public AlvoTixChannels Channels
        {
            get
            {
                return m_Channels;
            }
            set
            {
                m_Channels = value;
            }
        }

        /// <summary>
        /// The getter always returns null and the setter discards the value.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers.DriverEditorsManager DriverEditorsManager
        {
            get => null;
            set { }
        }
        public ISpecialTool SpecialTool { get => null; }

        /// <summary>
        /// Indicates whether tool holds any variables
        /// </summary>
        public bool HoldsVariables { get => true; }

        public bool SupportsDriver(Guid driver_type_guid)
        {
            return AcceptsDriver(driver_type_guid);
        }

        /// <summary>
        /// Returns null for any input.
        /// </summary>
        public List<CommunicationVariable> ReplaceVariables(CommunicationVariable[] own_variables, CommDataList data_list)
        {
            return null;
        }
        /// <summary>
        /// Returns human-readable device's configuration gathered from its comm variables
        /// </summary>
        public string GetDescription(CommunicationVariable[] variables)
        {
            // If the array is null or empty, or the first variable's parameters are not an
            // MBusHWAddress (so the as cast yields null), the exception is caught and "?" is
            // returned.
            try
            {
                MBusHWAddress hw_address = variables[0].CommunicationParameters as MBusHWAddress;
                // Uses the station number stored with the variable, not m_ModuleAddress, so the
                // result can differ from Description.
                return string.Format("[{0}] {1}", hw_address.StationNumber, DeviceName);
            }
            catch
            {
                return "?";
            }
        }

        public CommunicationVariable[] CreateVariables(HelperEditDelegates helperEditMethods)
        {
            // Builds a single read-write double variable with initial value 0.0 and a fresh GUID,
            // so each call gives a distinct identity.
            CommunicationVariable[] cvars = new CommunicationVariable[]
            {
            new DoubleCommunicationVariable(
                "test", string.Empty, ValueAccess.ReadWrite, 0.0d,
                Guid.NewGuid()
            )
            };
            // Attaches a default MBusHWAddress, which GetDescription later reads StationNumber
            // from.
            cvars[0].CommunicationParameters = new MBusHWAddress();
            return cvars;
        }

        public void EditVariables(CommunicationVariable[] variables, HelperEditDelegates helperEditMethods)
        {
            // use the helperEditMethods.AddedVariables and helperEditMethods.RemovedVariables here to add/remove variables

            DoubleCommunicationVariable cvar_add = new DoubleCommunicationVariable(
            "added 0", string.Empty, ValueAccess.ReadWrite, 0.0d,
            Guid.NewGuid()
            );

            cvar_add.CommunicationParameters = new MBusHWAddress();
            // The host applies these additions; the variables array itself is not changed.
            helperEditMethods.AddedVariables.Add(cvar_add);

            cvar_add = new DoubleCommunicationVariable(
                "added 1", string.Empty, ValueAccess.ReadWrite, 0.0d,
                Guid.NewGuid()
            );
            cvar_add.CommunicationParameters = new MBusHWAddress();
            helperEditMethods.AddedVariables.Add(cvar_add);

            // Marks the first incoming variable for removal; an empty or null array throws here
            // before the message box appears.
            helperEditMethods.RemovedVariables.Add(variables[0]);

            // A modal message box is shown after the collections are filled and blocks until
            // dismissed.
            MessageBox.Show("Tady dochazi k editovani promennych.\r\n\r\n" +
                "Pridane a ubrane promenne je treba pridat do kolekci, jak je popsano vyse v komentari a ukazano v kodu.\r\n\r\n" +
                "S editovanymi promennymi (jmeno, kom parametry,...) se nedela nic specialniho.");
        }

        public CommunicationVariable[] GetVariables()
        {
            return null;
        }

        public IDeviceTool VirtualClone()
        {
            // Copies only the module address; Channels and AssociatedChannelTool are not carried
            // to the clone.
            MBusGeneralTool clone = new MBusGeneralTool(m_ModuleAddress);

            return clone;
        }

        public bool Obsolete { get => false; }

        /// <summary>
        /// Returns null.
        /// </summary>
        public IDeviceTool[] CreateDynamicTools()
        {
            return null;
        }
    }
}
