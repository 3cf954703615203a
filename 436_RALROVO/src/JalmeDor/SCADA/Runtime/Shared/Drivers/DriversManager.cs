/*
 * Loads every *.dll in a directory and registers each concrete IDataUpdatingDriver type whose
 * public DriverGUID field holds a Guid, keyed by that Guid. Registration creates one shared
 * factory instance per type. CreateDriverInstance later builds a fresh driver of the registered
 * type and attaches the given update channel to it. The table is filled only in the constructor.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;


namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers {
	/// <summary>
    /// An entity of this class provides support for instantiation of updating drivers 
    /// obtained from a given directory by searching the assemblies with a fixed extension
    /// searching for classes that implement the IDataUpdatingDriver interface and having
    /// a static field DriverGUID.
	/// </summary>
    public class DriversManager : IEnumerable  {

		// ***** Inner class 

		public class DriverInfo {
			public Type DriverType;
			public Guid GUID;
			public IDataUpdatingDriver FactoryInstance;
			}

		// ***** Non - brec
        private string m_dll_path;
		private Hashtable m_drivers;

		// ***** Methods
		public DriversManager (string dll_path) {
            m_drivers = new Hashtable();

            m_dll_path = dll_path;
            PluginAssemblyInfo[] drivers = Plugins.Plugins.LoadTypesImplementingTypes(typeof(IDataUpdatingDriver), m_dll_path, "*.dll");

            foreach (PluginAssemblyInfo pinfo in drivers) {
                Type type = pinfo.ImplementingType;
                // Types without a Guid-valued DriverGUID field are skipped without error.
                object guid = Plugins.Plugins.InvokeStaticFieldMember(type, "DriverGUID");

                if ((guid != null) && (guid.GetType() == typeof(Guid))) {
                    DriverInfo info = new DriverInfo();
                    info.GUID = (Guid)guid;
                    info.DriverType = type;
                    // Created once; GetFactoryInstance hands this same object to every caller, and
                    // no channel is attached to it here.
                    info.FactoryInstance = Activator.CreateInstance(type) as IDataUpdatingDriver;

                    // Duplicate DriverGUID values make Hashtable.Add throw ArgumentException out
                    // of the constructor.
                    m_drivers.Add(info.GUID, info);
                }
            }
        }

        private DriverInfo GetDriverInfo (Guid driver_guid) {
            if (m_drivers.Contains(driver_guid)) {
                return (DriverInfo)m_drivers[driver_guid];
			}
			return null;
		}

        /// <summary>
        /// Returns a new driver on each call with AssociatedChannel set to update_channel, which is
        /// not checked for null; an unknown driver_guid yields null.
        /// </summary>
        public IDataUpdatingDriver CreateDriverInstance(Guid driver_guid,IDataUpdateChannel update_channel) {
            DriverInfo info = GetDriverInfo(driver_guid);
			
			if (info != null) {
				IDataUpdatingDriver instance = null;
				
				instance = Activator.CreateInstance(info.DriverType) as IDataUpdatingDriver;
                
                if (instance != null)
				    instance.AssociatedChannel = update_channel;
				return instance;
			}
			return null;
		}

        public IDataUpdatingDriver GetFactoryInstance(Guid guid) {
			if (m_drivers.Contains(guid))
				return (m_drivers[guid] as DriverInfo).FactoryInstance;
			return null;
		}

		/// <summary>
		/// Yields DictionaryEntry pairs of Guid and DriverInfo in Hashtable order.
		/// </summary>
		public IEnumerator GetEnumerator() {
			return m_drivers.GetEnumerator();
    		}
        }
    }
