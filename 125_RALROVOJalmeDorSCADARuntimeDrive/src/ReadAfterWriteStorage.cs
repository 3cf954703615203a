using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer
{
    /// <summary>
    /// Stores writen communication parameters in queue until written variable needs to be read back
    /// </summary>
    class ReadAfterWriteStorage
    {
        /// <summary>
        /// Reference to the updater item
        /// </summary>
        UpdaterItem m_CurrentItem = null;

        /// <summary>
        /// Last variable that has been written
        /// </summary>
        object m_WrittenValue = null;

        /// <summary>
        /// Has waitforRead
        /// </summary>
        bool m_WaitForRead = false;


        /// <summary>
        /// Current item to write
        /// </summary>
        public UpdaterItem CurrentItem
        {
            get
            {
                return m_CurrentItem;
            }
            set
            {
                m_CurrentItem = value;
            }
        }

        /// <summary>
        /// Written value
        /// </summary>
        public object WrittenValue
        {
            get
            {
                return m_WrittenValue;
            }
            set
            {
                m_WrittenValue = value;
            }
        }

        /// <summary>
        /// Flag indicating wtihe the variable hast to be read back
        /// </summary>
        public bool WaitForRead
        {
            get
            {
                return m_WaitForRead;
            }

            set
            {
                m_WaitForRead = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ReadAfterWriteStorage(UpdaterItem updaterItem)
        {
            // A new entry starts unsent: no read back value, not waiting for read.
            m_CurrentItem = updaterItem;
            m_WrittenValue = null;
            m_WaitForRead = false;
        }
    }
}
