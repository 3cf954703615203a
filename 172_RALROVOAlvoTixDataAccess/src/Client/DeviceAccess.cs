/*
 * Bundles the three remote accessors for one device and exposes them through the IAlvoTixDevice
 * interface. The constructor only wraps the given SocketClient in configuration, data storage and
 * statistics accessors, so all three share one connection. It does not open or set up that
 * connection.
 */
namespace RALROVO.AlvoTix.DataAccess.Client
{
    using RALROVO.AlvoTix.DataAccess.RemoteAccess;

    /// <summary>
    /// Device access for AlvoTix using sockets (remote access).
    /// </summary>
    public class DeviceAccess : IAlvoTixDevice
    {
        private SocketClient m_socket_client;
        private ConfigurationDeviceAccess m_configuration_device_access;
        private DataStorageDeviceAccess m_data_storage_device_access;
        private StatisticsDeviceAccess m_statistics_device_access;
        
		/// <summary>
		/// You don't wan't to use this one, case the constructor doesn't do any interesting job (i.e. doesn't initialize TCP), but
		/// only instanciates already constructed member variables.
		/// </summary>
		public DeviceAccess(SocketClient socket_client)
        {
            m_socket_client = socket_client;
            m_configuration_device_access = new ConfigurationDeviceAccess(m_socket_client);
            m_data_storage_device_access = new DataStorageDeviceAccess(m_socket_client);
            m_statistics_device_access = new StatisticsDeviceAccess(m_socket_client);
        }

        /// <summary>
        /// Places values in the data storage backlog, which is flushed before that accessor's next
        /// read or write.
        /// </summary>
        public void StoreUnsettableVariables(VariableImageList varImages)
        {
            m_data_storage_device_access.StoreUnsettableVariables(varImages);
        }
        #region IAlvoTix Members

        public IAlvoTixDeviceConfiguration AlvoTixDeviceConfiguration
        {
            get { return m_configuration_device_access; }
        }

        public IAlvoTixDataStorage AlvoTixDataStorage
        {
            get { return m_data_storage_device_access; }
        }

		public IAlvoTixStatistics AlvoTixStatistics
		{
			get { return m_statistics_device_access; }
		}
		#endregion
	}
}
